// Stand-in for QuestPDF (not served by the package registry): lays the box tree out with MigraDocCore
// (paragraphs, tables with a repeated header row, header and footer, page fields) and saves it with PdfSharpCore.
namespace QuestPDF.Fluent;

using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using QuestPDF.Infrastructure;
using MigraColor = MigraDocCore.DocumentObjectModel.Color;
using MigraUnit = MigraDocCore.DocumentObjectModel.Unit;
using Color = QuestPDF.Infrastructure.Color;

internal static class PdfRenderer
{
    /// <summary>The font the system's font folders provide (Debian's fonts-dejavu-core).</summary>
    private const string Schrift = "DejaVu Sans";

    /// <summary>Line height as a share of the font size, for the height of header and footer.</summary>
    private const float Zeilenhoehe = 1.25f;

    public static byte[] Render(Document document)
    {
        var pdf = new MigraDocCore.DocumentObjectModel.Document();
        pdf.Styles[StyleNames.Normal]!.Font.Name = Schrift;

        foreach (PageDescriptor page in document.Pages)
        {
            Section section = pdf.AddSection();
            float rand = page.MarginPoints;
            float kopf = Hoehe(page.HeaderBox, page.TextStyle);
            float fuss = Hoehe(page.FooterBox, page.TextStyle);
            PageSetup setup = section.PageSetup;
            setup.PageWidth = MigraUnit.FromPoint(page.PageSize.Width);
            setup.PageHeight = MigraUnit.FromPoint(page.PageSize.Height);
            setup.LeftMargin = setup.RightMargin = MigraUnit.FromPoint(rand);
            // Header and footer sit inside the margin, the content between them, as in QuestPDF.
            setup.HeaderDistance = MigraUnit.FromPoint(rand);
            setup.TopMargin = MigraUnit.FromPoint(rand + kopf);
            setup.FooterDistance = MigraUnit.FromPoint(rand);
            setup.BottomMargin = MigraUnit.FromPoint(rand + fuss);

            float breite = page.PageSize.Width - 2 * rand;
            Render(page.HeaderBox, section.Headers.Primary.Elements, page.TextStyle, breite, null);
            Render(page.ContentBox, section.Elements, page.TextStyle, breite, null);
            Render(page.FooterBox, section.Footers.Primary.Elements, page.TextStyle, breite, null);
        }

        var renderer = new PdfDocumentRenderer(unicode: true) { Document = pdf };
        renderer.RenderDocument();
        using var stream = new MemoryStream();
        renderer.PdfDocument.Save(stream, false);
        return stream.ToArray();
    }

    private static void Render(Box box, DocumentElements ziel, TextStyle stil, float breite, Cell? zelle)
    {
        if (zelle is not null)
        {
            // In a table the cell carries the background and the line below.
            Rahmen(box, zelle.Shading, zelle.Borders);
        }

        switch (box.Content)
        {
            case TextDescriptor text:
                Absatz(box, text, ziel, stil, zelle is null);
                break;
            case ColumnDescriptor spalte:
                Abstand(ziel, box.PadTop);
                for (var i = 0; i < spalte.Items.Count; i++)
                {
                    if (i > 0)
                        Abstand(ziel, spalte.Gap);
                    Render(spalte.Items[i], ziel, stil, breite - box.PadLeft - box.PadRight, null);
                }
                Abstand(ziel, box.PadBottom);
                break;
            case TableDescriptor tabelle:
                Abstand(ziel, box.PadTop);
                Tabelle(tabelle, ziel, stil, breite - box.PadLeft - box.PadRight);
                Abstand(ziel, box.PadBottom);
                break;
            default:
                // An empty cell still needs a paragraph, or the row collapses.
                if (zelle is not null)
                    ziel.AddParagraph();
                break;
        }
    }

    private static void Absatz(Box box, TextDescriptor text, DocumentElements ziel, TextStyle geerbt, bool mitRahmen)
    {
        TextStyle stil = text.Style.Over(geerbt);
        Paragraph absatz = ziel.AddParagraph();
        ParagraphFormat format = absatz.Format;
        format.Font.Size = MigraUnit.FromPoint(stil.Size ?? 12);
        format.Font.Bold = stil.Bold ?? false;
        if (stil.Colour is { } farbe)
            format.Font.Color = Farbe(farbe);
        format.Alignment = box.AlignRight ? ParagraphAlignment.Right : ParagraphAlignment.Left;
        format.SpaceBefore = MigraUnit.FromPoint(box.PadTop);
        format.SpaceAfter = MigraUnit.FromPoint(box.PadBottom);
        format.LeftIndent = MigraUnit.FromPoint(box.PadLeft);
        format.RightIndent = MigraUnit.FromPoint(box.PadRight);
        if (mitRahmen)
        {
            Rahmen(box, format.Shading, format.Borders);
        }

        foreach ((TextDescriptor.Kind art, string inhalt) in text.Spans)
        {
            switch (art)
            {
                case TextDescriptor.Kind.PageNumber:
                    absatz.AddPageField();
                    break;
                case TextDescriptor.Kind.TotalPages:
                    absatz.AddNumPagesField();
                    break;
                default:
                    absatz.AddText(inhalt);
                    break;
            }
        }
    }

    private static void Tabelle(TableDescriptor tabelle, DocumentElements ziel, TextStyle stil, float breite)
    {
        Table table = ziel.AddTable();
        table.Borders.Width = 0;
        table.LeftPadding = table.RightPadding = table.TopPadding = table.BottomPadding = 0;

        // Constant columns take their points, relative ones share what is left by their weights.
        float fest = tabelle.Columns.Where(c => !c.Relative).Sum(c => c.Size);
        float gewichte = tabelle.Columns.Where(c => c.Relative).Sum(c => c.Size);
        float rest = Math.Max(0, breite - fest);
        foreach ((bool relativ, float groesse) in tabelle.Columns)
        {
            float punkte = relativ ? (gewichte > 0 ? rest * groesse / gewichte : 0) : groesse;
            table.AddColumn(MigraUnit.FromPoint(punkte));
        }

        int spalten = tabelle.Columns.Count;
        // Cells fill the table row by row; the header rows repeat on every page.
        Zeilen(table, tabelle.HeaderCells, spalten, stil, kopf: true);
        Zeilen(table, tabelle.Cells, spalten, stil, kopf: false);
    }

    private static void Zeilen(Table table, List<Box> zellen, int spalten, TextStyle stil, bool kopf)
    {
        Row? zeile = null;
        for (var i = 0; i < zellen.Count; i++)
        {
            if (i % spalten == 0)
            {
                zeile = table.AddRow();
                zeile.HeadingFormat = kopf;
            }

            Cell zelle = zeile!.Cells[i % spalten];
            Render(zellen[i], zelle.Elements, stil, (float)table.Columns[i % spalten].Width.Point, zelle);
        }
    }

    /// <summary>The box's background and the line below it, on a cell or a paragraph.</summary>
    private static void Rahmen(Box box, Shading grund, Borders linien)
    {
        if (box.Background is { } farbe)
            grund.Color = Farbe(farbe);
        if (box.BorderBottom > 0)
        {
            linien.Bottom.Width = MigraUnit.FromPoint(box.BorderBottom);
            linien.Bottom.Color = Farbe(box.BorderColor ?? new Color(0, 0, 0));
        }
    }

    /// <summary>A paragraph exactly as high as the gap.</summary>
    private static void Abstand(DocumentElements ziel, float punkte)
    {
        if (punkte <= 0)
            return;
        Paragraph abstand = ziel.AddParagraph();
        abstand.Format.Font.Size = 1;
        abstand.Format.LineSpacingRule = LineSpacingRule.Exactly;
        abstand.Format.LineSpacing = MigraUnit.FromPoint(punkte);
    }

    /// <summary>The height a header or footer takes, one line per text.</summary>
    private static float Hoehe(Box box, TextStyle geerbt) => box.PadTop + box.PadBottom + box.Content switch
    {
        TextDescriptor text => (text.Style.Over(geerbt).Size ?? 12) * Zeilenhoehe,
        ColumnDescriptor spalte => spalte.Items.Sum(item => Hoehe(item, geerbt)) + spalte.Gap * Math.Max(0, spalte.Items.Count - 1),
        _ => 0,
    };

    private static MigraColor Farbe(Color farbe) => new(farbe.Red, farbe.Green, farbe.Blue);
}
