using System.Text;

namespace Oblevan.Core.Export;

/// <summary>
/// Das erzeugte Export-Erzeugnis eines Formats:
/// Inhalt, passender MIME-Typ, sinnvoller Dateiname und die Anzahl der
/// Datenzeilen für die Erfolgsrückmeldung.
/// </summary>
public sealed record TimeExportFile(
    string FileName,
    string ContentType,
    ReadOnlyMemory<byte> Content,
    int RecordCount)
{
    /// <summary>Das Erzeugnis als UTF-8-Text.</summary>
    public string Text => Encoding.UTF8.GetString(Content.Span);

    /// <summary>
    /// Encoding.UTF8.GetBytes writes no byte order mark, so Content is plain UTF-8 and Text decodes
    /// it back unchanged.
    /// </summary>
    public static TimeExportFile FromText(
        string fileName, string contentType, string text, int recordCount) =>
        new(fileName, contentType, Encoding.UTF8.GetBytes(text), recordCount);
}
