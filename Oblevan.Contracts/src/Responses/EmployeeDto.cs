/*
 * Immutable response record for an employee, where email, weekly hours and vacation days may be
 * null.
 */
using System;

namespace Oblevan.Contracts.Responses;

public sealed record EmployeeDto(
    Guid Id,
    string Name,
    string? Email,
    string Role,
    bool IsActive,
    decimal? WeeklyHours,
    decimal? VacationDays);
