/*
 * Immutable response record for a company, holding an optional address and coordinates, hour and
 * vacation settings, a holiday region and its holidays.
 */
using System;
using System.Collections.Generic;

namespace Oblevan.Contracts.Responses;

public sealed record CompanyResponse(
    Guid Id,
    string Name,
    string? Street,
    string? PostalCode,
    string? City,
    double? Latitude,
    double? Longitude,
    decimal WeeklyHours,
    decimal VacationDays,
    string HolidayRegion,
    IReadOnlyList<HolidayDto> Holidays);
