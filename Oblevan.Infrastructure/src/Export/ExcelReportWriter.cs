/*
 * Builds an xlsx report in memory from a TimeReport and returns it as bytes. Erzeugen fills the
 * summary sheet first and the entries sheet second, so they appear in that order, then saves the
 * workbook to a memory stream. Every duration cell goes through Dauer, which writes fractional
 * hours with a unit format, or a dash when there is no value. Both sheets share the same layout: a
 * bold grey header row, an autofilter, a frozen header and columns fitted to their content.
 */
using Oblevan.Core.Export;
using ClosedXML.Excel;

namespace Oblevan.Infrastructure.Export;

/// <summary>
/// Schreibt die Zeitkonten und Einträge als xlsx. Zwei Blätter:
/// <c>Zusammenfassung</c> und <c>Einträge</c>, genau diese Namen.
/// </summary>
public static class ExcelReportWriter
{
    public const string SummarySheet = "Zusammenfassung";
    public const string EntrySheet = "Einträge";

    // Die Dauern stehen als gebrochene Stunden in der Zelle, also mit Einheit.
    private const string StundenFormat = "0.00\" h\"";
    private const string TageFormat = "0.0\" Tage\"";

    public static byte[] Erzeugen(TimeReport report)
    {
        ArgumentNullException.ThrowIfNull(report);

        using var buch = new XLWorkbook();
        Zusammenfassung(buch, report);
        Eintraege(buch, report);

        // SaveAs must run before ToArray. Both using declarations dispose only when the method
        // ends, which is after the bytes have been copied out.
        using var stream = new MemoryStream();
        buch.SaveAs(stream);
        return stream.ToArray();
    }

    private static void Zusammenfassung(XLWorkbook buch, TimeReport report)
    {
        IXLWorksheet blatt = buch.Worksheets.Add(SummarySheet);

        // Kopf: Betrieb, Zeitraum, Erstellung.
        blatt.Cell("A1").Value = "Zeiten";
        blatt.Cell("A1").Style.Font.Bold = true;
        blatt.Cell("A1").Style.Font.FontSize = 16;
        blatt.Cell("A2").Value = report.Company;
        blatt.Cell("A3").Value = "Zeitraum: " + report.Period;
        blatt.Cell("A4").Value = "Erstellt: " + Erstellt(report);

        // The title block fills rows 1 to 4, row 5 stays blank, and data starts in row 7.
        const int Kopfzeile = 6;
        string[] spalten =
        {
            "Mitarbeiter", "Wochenstunden", "Soll", "Brutto",
            "Pause", "Netto", "Saldo", "Urlaub"
        };
        for (var i = 0; i < spalten.Length; i++)
        {
            var zelle = blatt.Cell(Kopfzeile, i + 1);
            zelle.Value = spalten[i];
            zelle.Style.Font.Bold = true;
            zelle.Style.Fill.BackgroundColor = XLColor.FromArgb(0xEE, 0xEE, 0xEE);
        }

        var zeile = Kopfzeile + 1;
        foreach (TimeReportEmployee zeilenkonto in report.Employees)
        {
            blatt.Cell(zeile, 1).Value = zeilenkonto.Name;
            // Weekly hours are rounded to two decimals before they are stored, so 38.333 becomes
            // 38.33.
            blatt.Cell(zeile, 2).Value = Math.Round(zeilenkonto.WeeklyHours, 2);
            blatt.Cell(zeile, 2).Style.NumberFormat.Format = StundenFormat;
            Dauer(blatt.Cell(zeile, 3), zeilenkonto.Target);
            Dauer(blatt.Cell(zeile, 4), zeilenkonto.Gross);
            Dauer(blatt.Cell(zeile, 5), zeilenkonto.Break);
            Dauer(blatt.Cell(zeile, 6), zeilenkonto.Net);
            Dauer(blatt.Cell(zeile, 7), zeilenkonto.Balance);
            blatt.Cell(zeile, 8).Value = Math.Round(zeilenkonto.VacationDays, 2);
            blatt.Cell(zeile, 8).Style.NumberFormat.Format = TageFormat;
            zeile++;
        }

        // Die Summenzeile am Ende der Mitarbeiterliste.
        blatt.Cell(zeile, 1).Value = "Summe";
        blatt.Cell(zeile, 1).Style.Font.Bold = true;
        Dauer(blatt.Cell(zeile, 3), report.TotalTarget, fett: true);
        Dauer(blatt.Cell(zeile, 4), report.Total.Gross, fett: true);
        Dauer(blatt.Cell(zeile, 5), report.Total.Break, fett: true);
        Dauer(blatt.Cell(zeile, 6), report.Total.Net, fett: true);
        Dauer(blatt.Cell(zeile, 7), report.TotalBalance, fett: true);

        // Filter und fixierte Kopfzeile, damit die Datei sofort sortierfähig ist. Die Summenzeile
        // steht unter dem Filter und wird nicht mitsortiert.
        blatt.Range(Kopfzeile, 1, zeile - 1, spalten.Length).SetAutoFilter();
        // Freezing six rows keeps the title block and the header visible together while scrolling.
        blatt.SheetView.FreezeRows(Kopfzeile);
        blatt.Columns(1, spalten.Length).AdjustToContents();
    }

    private static void Eintraege(XLWorkbook buch, TimeReport report)
    {
        IXLWorksheet blatt = buch.Worksheets.Add(EntrySheet);

        string[] spalten =
            { "Tag", "Zeit", "Mitarbeiter", "Projekt", "Art", "Herkunft", "Notiz" };
        for (var i = 0; i < spalten.Length; i++)
        {
            var zelle = blatt.Cell(1, i + 1);
            zelle.Value = spalten[i];
            zelle.Style.Font.Bold = true;
            zelle.Style.Fill.BackgroundColor = XLColor.FromArgb(0xEE, 0xEE, 0xEE);
        }

        var zeile = 2;
        foreach (TimeReportRow eintrag in report.Rows)
        {
            blatt.Cell(zeile, 1).Value = eintrag.Day;
            blatt.Cell(zeile, 2).Value = eintrag.Time;
            blatt.Cell(zeile, 3).Value = eintrag.Employee;
            blatt.Cell(zeile, 4).Value = eintrag.Project;
            blatt.Cell(zeile, 5).Value = eintrag.Kind;
            blatt.Cell(zeile, 6).Value = eintrag.Source;
            blatt.Cell(zeile, 7).Value = eintrag.Note;
            zeile++;
        }

        // Without entries, zeile stays at 2 and no filter is set, but the header is still frozen.
        if (report.Rows.Count > 0)
        {
            blatt.Range(1, 1, zeile - 1, spalten.Length).SetAutoFilter();
        }
        blatt.SheetView.FreezeRows(1);
        blatt.Columns(1, spalten.Length).AdjustToContents();
    }

    /// <summary>
    /// Writes hours rounded to two decimals, so 7 h 45 min becomes 7.75. A null value becomes an en
    /// dash as text, with no number format. Bold applies in both cases.
    /// </summary>
    private static void Dauer(IXLCell zelle, TimeSpan? wert, bool fett = false)
    {
        if (wert is { } dauer)
        {
            // Negative durations stay negative, so a balance of −1 h 30 min becomes −1.5.
            zelle.Value = Math.Round(dauer.TotalHours, 2);
            zelle.Style.NumberFormat.Format = StundenFormat;
        }
        else
        {
            // Kein Soll hängt am Mitarbeiter, also gibt es auch keinen Saldo.
            zelle.Value = "–";
        }
        if (fett)
        {
            zelle.Style.Font.Bold = true;
        }
    }

    private static string Erstellt(TimeReport report)
    {
        // Converts the time to the local zone, then formats it with the invariant culture so the
        // fixed dd.MM.yyyy HH:mm pattern is not changed by culture settings.
        return report.GeneratedAt.ToLocalTime()
            .ToString("dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
    }
}
