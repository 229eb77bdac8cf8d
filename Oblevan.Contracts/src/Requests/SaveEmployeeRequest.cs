namespace Oblevan.Contracts.Requests;

/// <summary>Anlage/Aktualisierung eines Mitarbeiters.</summary>
public sealed record SaveEmployeeRequest(
    string Name,
    string Email,
    string? Role,
    decimal? WeeklyHours = null,
    decimal? VacationDays = null);
