/*
 * Turns an already prepared TimeReport into the bytes of an A4 PDF using QuestPDF. Erzeugen
 * defines one page template: Kopf fills the header, Inhalt fills the content, and a footer shows
 * the page numbers. QuestPDF repeats that template as the content flows onto more pages. Inhalt
 * always draws the per-employee totals table from Summe, then either a note that there are no
 * entries or the raw rows table from Eintraege. Both tables add cells through KopfText and Wert,
 * which fill a table left to right, so every row must supply exactly as many cells as its table
 * defines columns.
 */
using System.Globalization;
using Oblevan.Core.Export;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace Oblevan.Infrastructure.Export;

/// <summary>
/// Schreibt den vorbereiteten <see cref="TimeReport"/> als druckfertiges PDF.
/// Der Text selbst entsteht im Core und wird hier nur ausgerichtet.
/// </summary>
public static class PdfReportWriter
{
    /// <summary>
    /// Header background, cell rule lines and the muted footer text all read these three shared
    /// colors.
    /// </summary>
    private static readonly Color FarbeKopf = Color.FromHex("#EEEEEE");
    private static readonly Color FarbeLinie = Color.FromHex("#CCCCCC");
    private static readonly Color FarbeTextHell = Color.FromHex("#666666");

    /// <summary>
    /// QuestPDF needs a license type before it can generate a document, and this static constructor
    /// sets it once before Erzeugen first runs.
    /// </summary>
    static PdfReportWriter()
    {
        QuestPDF.Settings.License = LicenseType.Community;
    }

    /// <summary>
    /// Renders the whole document into memory and returns it as a byte array; a null report throws
    /// before any layout work.
    /// </summary>
    public static byte[] Erzeugen(TimeReport report)
    {
        ArgumentNullException.ThrowIfNull(report);
        return Document.Create(seite =>
        {
            seite.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(1.5f, Unit.Centimetre);
                page.DefaultTextStyle(stil => stil.FontSize(9));

                page.Header().Element(rahmen => Kopf(rahmen, report));
                page.Content().Element(rahmen => Inhalt(rahmen, report));
                // QuestPDF fills in the current and total page numbers during layout, so the
                // footer reads "Seite 2 von 3" without counting pages here.
                page.Footer().AlignRight().Text(text =>
                {
                    text.DefaultTextStyle(stil => stil.FontSize(8).FontColor(FarbeTextHell));
                    text.Span("Seite ");
                    text.CurrentPageNumber();
                    text.Span(" von ");
                    text.TotalPages();
                });
            });
        }).GeneratePdf();
    }

    private static void Kopf(IContainer rahmen, TimeReport report)
    {
        rahmen.PaddingBottom(10).Column(spalte =>
        {
            spalte.Item().Text("Zeiten").FontSize(18).SemiBold();
            spalte.Item().Text(report.Company).FontSize(11);
            spalte.Item().Text($"Zeitraum: {report.Period}");
            spalte.Item().Text($"Erstellt: {Erstellt(report)}");
        });
    }

    private static void Inhalt(IContainer rahmen, TimeReport report)
    {
        rahmen.Column(spalte =>
        {
            spalte.Spacing(12);
            spalte.Item().Text("Summe je Mitarbeiter").SemiBold();
            spalte.Item().Element(container => Summe(container, report));

            // The totals table above is drawn even for an empty period; the early return swaps the
            // entries heading and table for a single note.
            if (report.Rows.Count == 0)
            {
                spalte.Item().PaddingTop(6).Text("Keine Einträge im gewählten Zeitraum.");
                return;
            }

            spalte.Item().Text($"Einträge ({report.Rows.Count})").SemiBold();
            spalte.Item().Element(container => Eintraege(container, report));
        });
    }

    /// <summary>Je Mitarbeiter Brutto, Pause, Netto und Saldo im Zeitraum.</summary>
    private static void Summe(IContainer rahmen, TimeReport report)
    {
        // Eight columns: the name column takes whatever width the seven fixed columns leave over.
        rahmen.Table(tabelle =>
        {
            tabelle.ColumnsDefinition(spalten =>
            {
                spalten.RelativeColumn(2.4f);
                spalten.ConstantColumn(48); // Soll
                spalten.ConstantColumn(46); // Brutto
                spalten.ConstantColumn(46); // Pause
                spalten.ConstantColumn(46); // Netto
                spalten.ConstantColumn(46); // Saldo
                spalten.ConstantColumn(46); // Urlaub
                spalten.ConstantColumn(44); // Woche
            });

            // Only the five value columns from Brutto onward are right-aligned; Mitarbeiter and
            // Soll stay left, and the value cells follow the same split.
            tabelle.Header(kopf =>
            {
                KopfText(kopf, "Mitarbeiter");
                KopfText(kopf, "Soll");
                KopfText(kopf, "Brutto", rechts: true);
                KopfText(kopf, "Pause", rechts: true);
                KopfText(kopf, "Netto", rechts: true);
                KopfText(kopf, "Saldo", rechts: true);
                KopfText(kopf, "Urlaub", rechts: true);
                KopfText(kopf, "Woche", rechts: true);
            });

            // Each employee adds exactly eight cells in column order, so adding or removing a
            // column means changing the definition, the header and both row blocks together.
            foreach (TimeReportEmployee zeile in report.Employees)
            {
                Wert(tabelle, zeile.Name);
                Wert(tabelle, zeile.TargetText);
                Wert(tabelle, zeile.GrossText, rechts: true);
                Wert(tabelle, zeile.BreakText, rechts: true);
                Wert(tabelle, zeile.NetText, rechts: true);
                Wert(tabelle, zeile.BalanceText, rechts: true);
                Wert(tabelle, zeile.VacationText, rechts: true);
                Wert(tabelle, Wochen(zeile.WeeklyHours), rechts: true);
            }

            // The closing totals row also needs eight cells; Urlaub and Woche have no total, so
            // two empty cells keep the grid aligned.
            Wert(tabelle, "Summe", fett: true);
            Wert(tabelle, Text(report.TotalTarget), fett: true);
            Wert(tabelle, Text(report.Total.Gross), rechts: true, fett: true);
            Wert(tabelle, Text(report.Total.Break), rechts: true, fett: true);
            Wert(tabelle, Text(report.Total.Net), rechts: true, fett: true);
            Wert(tabelle, Text(report.TotalBalance), rechts: true, fett: true);
            Wert(tabelle, string.Empty);
            Wert(tabelle, string.Empty);
        });
    }

    /// <summary>Die Rohzeilen zum Zeitraum, damit sich die Summen nachrechnen.</summary>
    private static void Eintraege(IContainer rahmen, TimeReport report)
    {
        // Seven columns; every value arrives from the core already formatted as text and is
        // printed as is.
        rahmen.Table(tabelle =>
        {
            tabelle.ColumnsDefinition(spalten =>
            {
                spalten.ConstantColumn(58); // Tag
                spalten.ConstantColumn(34); // Zeit
                spalten.RelativeColumn(1.6f); // Mitarbeiter
                spalten.RelativeColumn(1.6f); // Projekt
                spalten.ConstantColumn(72); // Art
                spalten.ConstantColumn(52); // Herkunft
                spalten.RelativeColumn(2f); // Notiz
            });

            tabelle.Header(kopf =>
            {
                KopfText(kopf, "Tag");
                KopfText(kopf, "Zeit");
                KopfText(kopf, "Mitarbeiter");
                KopfText(kopf, "Projekt");
                KopfText(kopf, "Art");
                KopfText(kopf, "Herkunft");
                KopfText(kopf, "Notiz");
            });

            foreach (TimeReportRow zeile in report.Rows)
            {
                Wert(tabelle, zeile.Day);
                Wert(tabelle, zeile.Time);
                Wert(tabelle, zeile.Employee);
                Wert(tabelle, zeile.Project);
                Wert(tabelle, zeile.Kind);
                Wert(tabelle, zeile.Source);
                Wert(tabelle, zeile.Note);
            }
        });
    }

    /// <summary>
    /// Adds the next header cell with shaded background, bottom rule and semi-bold text, optionally
    /// right-aligned.
    /// </summary>
    private static void KopfText(TableCellDescriptor zeile, string text, bool rechts = false)
    {
        zeile.Cell().Element(zelle => Kopfzelle(zelle, rechts)).Text(text).SemiBold();
    }

    /// <summary>
    /// Adds the next body cell; semi-bold is applied to the text block after it is created, and
    /// only when fett is set.
    /// </summary>
    private static void Wert(TableDescriptor tabelle, string text, bool rechts = false, bool fett = false)
    {
        TextBlockDescriptor block = tabelle.Cell().Element(zelle => Zellrahmen(zelle, rechts)).Text(text);
        if (fett)
            block.SemiBold();
    }

    /// <summary>
    /// Alignment is applied last, after the padding, so it positions the text inside the padded
    /// area.
    /// </summary>
    private static IContainer Kopfzelle(IContainer zelle, bool rechts)
    {
        IContainer rahmen = zelle.Background(FarbeKopf)
            .BorderBottom(1).BorderColor(FarbeLinie)
            .PaddingVertical(3).PaddingHorizontal(4);
        return rechts ? rahmen.AlignRight() : rahmen;
    }

    private static IContainer Zellrahmen(IContainer zelle, bool rechts)
    {
        IContainer rahmen = zelle.BorderBottom(0.5f).BorderColor(FarbeLinie)
            .PaddingVertical(2).PaddingHorizontal(4);
        return rechts ? rahmen.AlignRight() : rahmen;
    }

    /// <summary>
    /// The sign is written separately because the hours are cast to int after Math.Abs. For -30
    /// minutes, a cast without Abs would give 0 and lose the minus, while this gives "-0:30". For
    /// 26 h 5 min, TotalHours is about 26.08, which gives "26:05". A null value prints an en dash.
    /// </summary>
    private static string Text(TimeSpan? wert) => wert is { } zeit
        ? string.Create(CultureInfo.InvariantCulture, $"{(zeit < TimeSpan.Zero ? "-" : string.Empty)}{(int)Math.Abs(zeit.TotalHours)}:{Math.Abs(zeit.Minutes):00}")
        : "–";

    /// <summary>
    /// Converts to the server process's local time before formatting as day.month.year with 24-hour
    /// time.
    /// </summary>
    private static string Erstellt(TimeReport report)
    {
        return report.GeneratedAt.ToLocalTime().ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Prints at most one decimal, for example 40 as "40", 38.5 as "38.5" and 37.83 as "37.8".
    /// </summary>
    private static string Wochen(decimal stunden) => stunden.ToString("0.#", CultureInfo.InvariantCulture);
}
