// Stand-in for QuestPDF (not served by the package registry): the page sizes PdfReportWriter uses.
namespace QuestPDF.Helpers;

/// <summary>A page size in points.</summary>
public sealed record PageSize(float Width, float Height);

public static class PageSizes
{
    public static PageSize A4 { get; } = new(595.4f, 842f);
}
