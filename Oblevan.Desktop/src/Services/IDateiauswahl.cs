namespace Oblevan.Desktop.Services;

/// <summary>
/// Plattformeigener Datei-Dialog (Lesen/Speichern).
/// UI-Schicht des Desktops -> kein Core-Interface.
/// </summary>
public interface IDateiauswahl
{
    /// <summary>Oeffnen-Dialog; null bei Abbruch.</summary>
    Task<string?> LesenAsync();

    /// <summary>
    /// Speichern-Dialog mit Textinhalt; false bei Abbruch.
    /// </summary>
    Task<bool> SchreibenAsync(string vorschlag, string inhalt);

    /// <summary>
    /// Speichern-Dialog mit Binaerinhalt (z. B. PDF-Export); false bei Abbruch.
    /// </summary>
    Task<bool> SchreibenAsync(string vorschlag, ReadOnlyMemory<byte> inhalt);
}
