namespace Oblevan.Contracts.Requests;

/// <summary>Request to clock an employee in.</summary>
public sealed record ClockInRequest(
    Guid EmployeeId,
    Guid? ProjectId,
    string? Note);

/// <summary>Request to clock an employee out.</summary>
public sealed record ClockOutRequest(
    Guid EmployeeId,
    string? Note);

/// <summary>Request to start a break.</summary>
public sealed record BreakRequest(
    Guid EmployeeId);
