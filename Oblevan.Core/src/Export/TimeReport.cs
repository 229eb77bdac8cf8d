using Oblevan.Core.Services;

namespace Oblevan.Core.Export;

/// <summary>
/// Der aufgefächerte Zeitverlauf – eine Zeile je Buchung – und die
/// Auswertung darunter.
/// </summary>
public sealed record TimeReport(
    string Company,
    string Period,
    DateTimeOffset GeneratedAt,
    IReadOnlyList<TimeReportEmployee> Employees,
    IReadOnlyList<TimeReportRow> Rows,
    WorkTimeSummary Total,
    TimeSpan? TotalTarget,
    TimeSpan? TotalBalance);
