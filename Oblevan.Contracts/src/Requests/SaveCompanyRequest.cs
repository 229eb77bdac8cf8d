namespace Oblevan.Contracts.Requests;

/// <summary>Speichert ein Unternehmen samt Feiertagen.</summary>
public sealed record SaveCompanyRequest(
    string Name,
    string? Street = null, string? PostalCode = null, string? City = null,
    double? Latitude = null, double? Longitude = null,
    decimal WeeklyHours = 40m, decimal VacationDays = 30m,
    string? HolidayRegion = null,
    IReadOnlyList<HolidayRequest>? Holidays = null
);
