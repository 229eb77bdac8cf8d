// Stand-in for QuestPDF (not served by the package registry): the fluent calls PdfReportWriter makes.
// They build a small tree of boxes that PdfRenderer lays out with MigraDocCore.
namespace QuestPDF.Fluent;

using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

/// <summary>
/// One container with its decoration (padding, background, bottom border, alignment) and at most one
/// content: a text, a column or a table. Decorations on the same chain add up on this one box.
/// </summary>
internal sealed class Box : IContainer
{
    public float PadTop { get; set; }
    public float PadBottom { get; set; }
    public float PadLeft { get; set; }
    public float PadRight { get; set; }
    public Color? Background { get; set; }
    public float BorderBottom { get; set; }
    public Color? BorderColor { get; set; }
    public bool AlignRight { get; set; }
    public object? Content { get; set; }
}

public sealed class Document
{
    internal List<PageDescriptor> Pages { get; } = [];

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var document = new Document();
        handler(new Container(document));
        return document;
    }

    private sealed class Container(Document document) : IDocumentContainer
    {
        public void Page(Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            document.Pages.Add(page);
        }
    }
}

public static class GenerateExtensions
{
    /// <summary>Lays the document out and returns the bytes of the PDF.</summary>
    public static byte[] GeneratePdf(this Document document) => PdfRenderer.Render(document);
}

public sealed class PageDescriptor
{
    internal PageSize PageSize { get; private set; } = PageSizes.A4;
    /// <summary>
    /// Margin sets this value but ignores its Unit argument and always converts from centimetres.
    /// In this stub, Margin(20, Unit.Point) gives about 567 points, whereas QuestPDF converts by
    /// the unit it is given.
    /// </summary>
    internal float MarginPoints { get; private set; }
    internal TextStyle TextStyle { get; private set; } = TextStyle.Default;
    internal Box HeaderBox { get; } = new();
    internal Box ContentBox { get; } = new();
    internal Box FooterBox { get; } = new();

    public void Size(PageSize size) => PageSize = size;

    /// <summary>The margin on all four sides; a centimetre is 72 / 2.54 points.</summary>
    public void Margin(float value, Unit unit) => MarginPoints = value * 72f / 2.54f;

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => TextStyle = handler(TextStyle);

    public IContainer Header() => HeaderBox;

    public IContainer Content() => ContentBox;

    public IContainer Footer() => FooterBox;
}

public static class TextStyleExtensions
{
    public static TextStyle FontSize(this TextStyle style, float value) => style with { Size = value };

    public static TextStyle FontColor(this TextStyle style, Color color) => style with { Colour = color };
}

public static class ElementExtensions
{
    private static Box Box(IContainer container) => (Box)container;

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    public static IContainer AlignRight(this IContainer container)
    {
        Box(container).AlignRight = true;
        return container;
    }

    public static IContainer PaddingTop(this IContainer container, float value)
    {
        Box(container).PadTop += value;
        return container;
    }

    public static IContainer PaddingBottom(this IContainer container, float value)
    {
        Box(container).PadBottom += value;
        return container;
    }

    public static IContainer PaddingVertical(this IContainer container, float value) =>
        container.PaddingTop(value).PaddingBottom(value);

    public static IContainer PaddingHorizontal(this IContainer container, float value)
    {
        Box(container).PadLeft += value;
        Box(container).PadRight += value;
        return container;
    }

    public static IContainer Background(this IContainer container, Color color)
    {
        Box(container).Background = color;
        return container;
    }

    public static IContainer BorderBottom(this IContainer container, float value)
    {
        Box(container).BorderBottom = value;
        return container;
    }

    public static IContainer BorderColor(this IContainer container, Color color)
    {
        Box(container).BorderColor = color;
        return container;
    }

    public static TextBlockDescriptor Text(this IContainer container, string text)
    {
        var descriptor = new TextDescriptor();
        descriptor.Span(text);
        // A second Text, Column or Table call on the same container silently replaces the earlier
        // content in this stub. QuestPDF instead throws when a second child is placed in a
        // single-child container.
        Box(container).Content = descriptor;
        return new TextBlockDescriptor(descriptor);
    }

    public static void Text(this IContainer container, Action<TextDescriptor> handler)
    {
        var descriptor = new TextDescriptor();
        handler(descriptor);
        Box(container).Content = descriptor;
    }

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var column = new ColumnDescriptor();
        handler(column);
        Box(container).Content = column;
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var table = new TableDescriptor();
        handler(table);
        Box(container).Content = table;
    }
}

/// <summary>A paragraph made of plain spans and page-number fields.</summary>
public sealed class TextDescriptor
{
    internal enum Kind { Text, PageNumber, TotalPages }

    internal List<(Kind Kind, string Text)> Spans { get; } = [];
    internal TextStyle Style { get; set; } = TextStyle.Default;

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Style = handler(Style);

    public void Span(string text) => Spans.Add((Kind.Text, text));

    public void CurrentPageNumber() => Spans.Add((Kind.PageNumber, string.Empty));

    public void TotalPages() => Spans.Add((Kind.TotalPages, string.Empty));
}

public sealed class TextBlockDescriptor
{
    private readonly TextDescriptor _text;

    internal TextBlockDescriptor(TextDescriptor text) => _text = text;

    public TextBlockDescriptor FontSize(float value)
    {
        _text.Style = _text.Style.FontSize(value);
        return this;
    }

    public TextBlockDescriptor SemiBold()
    {
        _text.Style = _text.Style with { Bold = true };
        return this;
    }
}

public sealed class ColumnDescriptor
{
    internal List<Box> Items { get; } = [];
    internal float Gap { get; private set; }

    public void Spacing(float value) => Gap = value;

    public IContainer Item()
    {
        var item = new Box();
        Items.Add(item);
        return item;
    }
}

public sealed class TableDescriptor
{
    internal List<(bool Relative, float Size)> Columns { get; } = [];
    internal List<Box> HeaderCells { get; } = [];
    internal List<Box> Cells { get; } = [];

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) =>
        handler(new TableColumnsDefinitionDescriptor(Columns));

    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(HeaderCells));

    public IContainer Cell()
    {
        var cell = new Box();
        Cells.Add(cell);
        return cell;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly List<(bool Relative, float Size)> _columns;

    internal TableColumnsDefinitionDescriptor(List<(bool Relative, float Size)> columns) => _columns = columns;

    public void RelativeColumn(float size) => _columns.Add((true, size));

    public void ConstantColumn(float size) => _columns.Add((false, size));
}

public sealed class TableCellDescriptor
{
    private readonly List<Box> _cells;

    internal TableCellDescriptor(List<Box> cells) => _cells = cells;

    public IContainer Cell()
    {
        var cell = new Box();
        _cells.Add(cell);
        return cell;
    }
}
