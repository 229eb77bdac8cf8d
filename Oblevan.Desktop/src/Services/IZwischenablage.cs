namespace Oblevan.Desktop.Services;

/// <summary>
/// Plattformeigene Zwischenablage ("In Zwischenablage kopieren").
/// </summary>
public interface IZwischenablage
{
    /// <summary>
    /// Unlike the file dialogs, this reports no success or cancel result.
    /// </summary>
    Task KopiereAsync(string text);
}
