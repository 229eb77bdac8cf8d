/*
 * Carries optional employee, project and date-range filters plus a format string for exports.
 */
namespace Oblevan.Contracts.Requests;

public sealed record ExportRequest(
    Guid? EmployeeId,
    Guid? ProjectId,
    DateTimeOffset? From,
    DateTimeOffset? To,
    string Format);
