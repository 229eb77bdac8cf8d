using Avalonia.Controls;
using Avalonia.Platform.Storage;
using System.Text;

namespace Oblevan.Desktop.Services;

/// <summary>
/// <see cref="IDateiauswahl"/> ueber den StorageProvider des Fensters. Gelesen und
/// geschrieben wird ueber den lokalen Pfad der gewaehlten Datei.
/// </summary>
public sealed class AvaloniaDateiauswahl : IDateiauswahl
{
    /// <summary>
    /// Accepts *.oblevan and *.json. TypFuer also uses this type as the fallback for any extension
    /// it does not list.
    /// </summary>
    private static readonly FilePickerFileType Austauschdatei = new("Oblevan-Austauschdatei")
    {
        Patterns = ["*.oblevan", "*.json"],
        MimeTypes = ["application/json"],
    };

    private Window _fenster;

    public AvaloniaDateiauswahl(Window fenster) => _fenster = fenster;

    public async Task<string?> LesenAsync()
    {
        var ausgabe = await _fenster.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Austauschdatei waehlen",
            AllowMultiple = false,
            FileTypeFilter = [Austauschdatei],
        });

        // An empty result means the user cancelled; null tells the caller that nothing was read.
        if (ausgabe.Count == 0)
        {
            return null;
        }

        // Only the first file is used. The whole file is read as text; a byte order mark is
        // honoured, otherwise UTF-8 is assumed.
        return await File.ReadAllTextAsync(ausgabe[0].Path.LocalPath);
    }

    public async Task<bool> SchreibenAsync(string vorschlag, string inhalt)
    {
        // Encoding.UTF8.GetBytes writes no byte order mark, so text files are saved as UTF-8
        // without a BOM.
        return await SchreibenAsync(vorschlag, Encoding.UTF8.GetBytes(inhalt));
    }

    public async Task<bool> SchreibenAsync(string vorschlag, ReadOnlyMemory<byte> inhalt)
    {
        ArgumentNullException.ThrowIfNull(vorschlag);

        // Die Dateityp-Auswahl spiegelt die Endung: ein JSON soll nicht nach .csv aussehen.
        var typ = TypFuer(vorschlag);

        var ziel = await _fenster.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = typ.Name + " speichern",
            SuggestedFileName = vorschlag,
            DefaultExtension = Path.GetExtension(vorschlag).TrimStart('.'),
            FileTypeChoices = [typ],
            ShowOverwritePrompt = true,
        });

        // Null means the dialog was cancelled; false tells the caller that nothing was written.
        if (ziel is null)
        {
            return false;
        }

        // Overwriting was already confirmed in the dialog, so an existing file is replaced
        // completely.
        await File.WriteAllBytesAsync(ziel.Path.LocalPath, inhalt.ToArray());
        return true;
    }

    /// <summary>
    /// The match ignores case: "Export.CSV" gets the CSV type.
    /// </summary>
    private static FilePickerFileType TypFuer(string vorschlag) => Path.GetExtension(vorschlag).ToLowerInvariant() switch
    {
        ".csv" => new("Tabelle (CSV)") { Patterns = ["*.csv"], MimeTypes = ["text/csv"] },
        ".json" => new("Sicherung (JSON)") { Patterns = ["*.json"], MimeTypes = ["application/json"] },
        ".xlsx" => new("Arbeitsmappe (Excel)") { Patterns = ["*.xlsx"], MimeTypes = ["application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"] },
        ".pdf" => new("Bericht (PDF)") { Patterns = ["*.pdf"], MimeTypes = ["application/pdf"] },
        _ => Austauschdatei,
    };
}
