namespace Oblevan.Core.Export;

/// <summary>
///     <b>Endungen und Inhaltstypen der Auswertungen als Excel und PDF.</b>
/// </summary>
public static class TimeReportFormats
{
    /// <summary>Excel – die Endung.</summary>
    public const string ExcelExtension = "xlsx";

    /// <summary>Excel – der Inhaltstyp.</summary>
    public const string ExcelContentType =
        "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

    /// <summary>PDF – die Endung.</summary>
    public const string PdfExtension = "pdf";

    /// <summary>PDF – der Inhaltstyp.</summary>
    public const string PdfContentType = "application/pdf";
}
