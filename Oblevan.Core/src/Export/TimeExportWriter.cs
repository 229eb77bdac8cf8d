using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using Oblevan.Core.Exceptions;

namespace Oblevan.Core.Export;

/// <summary>
/// Schreibt die Zeilen des Zeitexports als CSV- oder JSON-Datei.
/// </summary>
public static class TimeExportWriter
{
    /// <summary>
    /// Spalten der CSV-Datei in der vereinbarten Reihenfolge. Datum und
    /// Uhrzeit stehen einzeln, damit Excel sie als Zeit erkennt.
    /// </summary>
    public static readonly IReadOnlyList<string> CsvColumns =
    [
        "Datum",
        "Uhrzeit",
        "Mitarbeiter",
        "Projekt",
        "Art",
        "Herkunft",
        "Notiz",
        "Abgleich"
    ];

    /// <summary>Trenner der Spalten. Semikolon ist in Excel des
    /// deutschen Marktes voreingestellt.</summary>
    public const char CsvSeparator = ';';

    /// <summary>Zeilenende der CSV-Datei.</summary>
    public const string CsvNewLine = "\r\n";

    /// <summary>Byte-Order-Mark: macht das UTF-8 fuer Excel lesbar.</summary>
    public const char CsvByteOrderMark = '\uFEFF';

    /// <summary>Kennung des JSON-Formats.</summary>
    public const string JsonFormat = "oblevan-times";

    /// <summary>Version des JSON-Formats fuer spaetere Aenderungen.</summary>
    public const int JsonFormatVersion = 1;

    /// <summary>
    /// Schliesst eine bereits gebildete Zeilenliste als Datei ab. Die Art
    /// folgt dem Namen (<c>Csv</c> oder <c>Json</c>).
    /// </summary>
    /// <param name="rows">Die gueltige Zeilenliste.</param>
    /// <param name="format">CSV oder JSON.</param>
    /// <param name="context">Firma, Zeitraum und Zeitzone.</param>
    public static TimeExportFile Write(
        IReadOnlyList<TimeExportRow> rows, string format, TimeExportContext context)
    {
        ArgumentNullException.ThrowIfNull(rows);
        ArgumentNullException.ThrowIfNull(context);
        // Format names match case-sensitively, so "csv" falls through to the last arm. Excel, Pdf
        // and Datev get their own message because they are built from the report, not from these
        // rows.
        return format switch
        {
            "Csv" => TimeExportFile.FromText(
                FileName(context, "csv"), "text/csv; charset=utf-8",
                Csv(rows, context), rows.Count),
            "Json" => TimeExportFile.FromText(
                FileName(context, "json"), "application/json; charset=utf-8",
                Json(rows, context), rows.Count),
            "Excel" or "Pdf" or "Datev" => throw new ValidationException(
                "format", $"Das Format '{format}' wird nicht aus den Zeilen gebildet, sondern aus dem Bericht."),
            _ => throw new ValidationException(
                "format", $"Das Format '{format}' ist für Zeiten nicht vorgesehen.")
        };
    }

    /// <summary>
    /// Schreibt die Zeilen als CSV. Text nur bei Bedarf in
    /// Anfuehrungszeichen, Zahlen so, wie Excel sie deutsch erwartet.
    /// </summary>
    public static string Csv(IReadOnlyList<TimeExportRow> rows, TimeExportContext context)
    {
        ArgumentNullException.ThrowIfNull(rows);
        ArgumentNullException.ThrowIfNull(context);
        var datei = new StringBuilder();
        // The byte-order mark has to be the very first character, before the header row.
        datei.Append(CsvByteOrderMark);
        datei.Append(string.Join(CsvSeparator, CsvColumns)).Append(CsvNewLine);
        foreach (var zeile in rows)
        {
            // CSV date and time are local to context.Zone, while JSON writes eventTimestamp in
            // UTC, so the two files show the same booking under different clock times.
            var zeitpunkt = TimeZoneInfo.ConvertTime(zeile.Timestamp, context.Zone);
            // Explicit patterns with InvariantCulture keep "." and ":" fixed whatever the server
            // culture is.
            datei.Append(Quoted(zeitpunkt.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture))).Append(CsvSeparator)
                .Append(Quoted(zeitpunkt.ToString("HH:mm:ss", CultureInfo.InvariantCulture))).Append(CsvSeparator)
                .Append(Quoted(zeile.Employee)).Append(CsvSeparator)
                .Append(Quoted(zeile.Project ?? string.Empty)).Append(CsvSeparator)
                .Append(Quoted(zeile.EventType)).Append(CsvSeparator)
                .Append(Quoted(zeile.TimeSource)).Append(CsvSeparator)
                .Append(Quoted(zeile.Note ?? string.Empty)).Append(CsvSeparator)
                .Append(Quoted(zeile.SyncStatus))
                .Append(CsvNewLine);
        }
        return datei.ToString();
    }

    /// <summary>
    /// Schreibt die Zeilen als JSON mit Kopf (Firma, Zeitraum) und der
    /// Versionsnummer des Formats.
    /// </summary>
    public static string Json(IReadOnlyList<TimeExportRow> rows, TimeExportContext context)
    {
        ArgumentNullException.ThrowIfNull(rows);
        ArgumentNullException.ThrowIfNull(context);
        using var speicher = new MemoryStream();
        // Disposing the writer at the end of this block flushes its buffer into speicher. Reading
        // speicher inside the block could miss the last bytes.
        using (var schreiber = new Utf8JsonWriter(speicher, new JsonWriterOptions { Indented = true }))
        {
            schreiber.WriteStartObject();
            schreiber.WriteString("format", JsonFormat);
            schreiber.WriteNumber("formatVersion", JsonFormatVersion);
            schreiber.WriteString("company", context.CompanyName);
            WriteZeitpunkt(schreiber, "from", context.Query.From);
            WriteZeitpunkt(schreiber, "to", context.Query.To);
            schreiber.WriteString("generatedAt",
                context.GeneratedAt.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture));
            // recordCount is written before the array and always equals its length.
            schreiber.WriteNumber("recordCount", rows.Count);
            schreiber.WriteStartArray("records");
            foreach (var zeile in rows)
            {
                schreiber.WriteStartObject();
                schreiber.WriteString("id", zeile.Id);
                schreiber.WriteString("employeeId", zeile.EmployeeId);
                schreiber.WriteString("employee", zeile.Employee);
                WriteKennung(schreiber, "projectId", zeile.ProjectId);
                WriteText(schreiber, "project", zeile.Project);
                schreiber.WriteString("eventType", zeile.EventType);
                schreiber.WriteString("eventTimestamp",
                    zeile.Timestamp.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture));
                schreiber.WriteString("timeSource", zeile.TimeSource);
                WriteText(schreiber, "note", zeile.Note);
                schreiber.WriteString("syncStatus", zeile.SyncStatus);
                schreiber.WriteNumber("version", zeile.Version);
                schreiber.WriteEndObject();
            }
            schreiber.WriteEndArray();
            schreiber.WriteEndObject();
        }
        // The returned text starts without a byte-order mark, unlike the CSV.
        return new UTF8Encoding(encoderShouldEmitUTF8Identifier: false).GetString(speicher.ToArray());
    }

    /// <summary>Setzt einen Wert in Anfuehrungszeichen, sobald er den
    /// Trenner, ein Anfuehrungszeichen oder ein Zeilenende enthaelt. Ein Wert,
    /// den eine Tabellenkalkulation als Formel liest, bekommt ein Hochkomma davor.</summary>
    private static string Quoted(string wert)
    {
        // Only the semicolon separator forces quoting, so commas stay bare. Inner quotes are
        // doubled, so Say "hi" becomes "Say ""hi""". A null value would throw here, which is why
        // Project and Note are passed in as empty strings. A leading =, +, -, @, tab or carriage
        // return would start a formula, so "=1+2" is written as '=1+2.
        if (wert.Length > 0 && "=+-@\t\r".Contains(wert[0]))
        {
            wert = "'" + wert;
        }
        if (!wert.Contains(CsvSeparator) && !wert.Contains('\"') && !wert.Contains('\r') && !wert.Contains('\n'))
        {
            return wert;
        }
        return '\"' + wert.Replace("\"", "\"\"") + '\"';
    }

    /// <summary>
    /// A missing value is written as JSON null, so "from", "to" and the optional record fields are
    /// always present.
    /// </summary>
    private static void WriteZeitpunkt(Utf8JsonWriter schreiber, string name, DateTimeOffset? wert)
    {
        if (wert is { } offen)
        {
            schreiber.WriteString(name, offen.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture));
            return;
        }
        schreiber.WriteNull(name);
    }

    private static void WriteKennung(Utf8JsonWriter schreiber, string name, Guid? wert)
    {
        if (wert is { } kennung)
        {
            schreiber.WriteString(name, kennung.ToString("D", CultureInfo.InvariantCulture));
            return;
        }
        schreiber.WriteNull(name);
    }

    private static void WriteText(Utf8JsonWriter schreiber, string name, string? wert)
    {
        if (wert is null)
        {
            schreiber.WriteNull(name);
            return;
        }
        schreiber.WriteString(name, wert);
    }

    /// <summary>
    /// Dateiname ohne Umlaute, sonst verstuemmelt er im Header je nach
    /// Browser und Betriebssystem.
    /// </summary>
    public static string FileName(TimeExportContext context, string endung)
    {
        ArgumentNullException.ThrowIfNull(context);
        var von = context.Query.From is { } anfang
            ? TimeZoneInfo.ConvertTime(anfang, context.Zone).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            : "offen";
        // To is taken as the exclusive end, so one day is subtracted to name the last included
        // day: a To at midnight on the first of a month names the last day of the month before.
        // Both dates are in context.Zone, as the rows are.
        var bis = context.Query.To is { } ende
            ? TimeZoneInfo.ConvertTime(ende, context.Zone).AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            : "offen";
        return $"oblevan-zeiten-{von}-{bis}.{endung}";
    }
}
