namespace Oblevan.Infrastructure.Persistence;

/// <summary>
/// Die erlaubten Anbieter: SQLite und SQL Server, in der Schreibweise der
/// Einstellungen.
/// </summary>
public static class DatabaseProviders
{
    /// <summary>
    /// Der Name fuer SQLite.
    /// </summary>
    public const string Sqlite = "sqlite";

    /// <summary>
    /// Der Name fuer SQL Server.
    /// </summary>
    public const string SqlServer = "mssql";

    /// <summary>
    /// The match is case-sensitive, so "SQLite" and "MSSQL" are unknown. Null gives false.
    /// </summary>
    public static bool IsKnown(string provider) =>
        provider is not null && All.Contains(provider, StringComparer.Ordinal);

    /// <summary>
    /// Alle erlaubten Anbieter.
    /// </summary>
    public static IReadOnlyList<string> All { get; } = [Sqlite, SqlServer];
}
