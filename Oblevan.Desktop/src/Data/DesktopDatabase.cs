using Oblevan.Infrastructure.Persistence;

namespace Oblevan.Desktop.Data;

/// <summary>
/// Wo die lokale Datenbank des Desktops liegt
/// </summary>
internal static class DesktopDatabase
{
    /// <summary>
    /// Both pass baseFolder unchanged to LocalDatabase; null selects its default.
    /// </summary>
    public static string Folder(string? baseFolder = null) => LocalDatabase.EnsureFolder(baseFolder);

    public static DatabaseOptions Options(string? baseFolder = null) => LocalDatabase.Options(baseFolder);
}
