// Stand-in for QuestPDF (not served by the package registry): the settings PdfReportWriter sets.
namespace QuestPDF;

using QuestPDF.Infrastructure;

/// <summary>Global settings. The licence type is kept and has no other effect here.</summary>
public static class Settings
{
    public static LicenseType? License { get; set; }
}
