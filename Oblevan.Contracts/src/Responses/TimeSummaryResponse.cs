/*
 * An employee's gross, break and net time for a range, as spans and decimal hours.
 */
namespace Oblevan.Contracts.Responses;

public sealed record TimeSummaryResponse(
    Guid EmployeeId,
    DateTimeOffset From,
    DateTimeOffset To,
    TimeSpan Gross,
    TimeSpan Break,
    TimeSpan Net,
    decimal GrossHours,
    decimal BreakHours,
    decimal NetHours);
