namespace Oblevan.Contracts.Requests;

/// <param name="FirstDay">First day of absence (inclusive).</param>
/// <param name="LastDay">Last day of absence (inclusive).</param>
public sealed record AbsenceRequest(
    string Kind,
    DateOnly FirstDay,
    DateOnly? LastDay = null,
    Guid? EmployeeId = null,
    string? Note = null);
