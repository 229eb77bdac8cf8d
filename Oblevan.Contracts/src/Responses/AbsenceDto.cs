/*
 * Immutable response record for one absence, holding the employee, kind, date range, day counts,
 * status and optional decision details.
 */
using System;

namespace Oblevan.Contracts.Responses;

public sealed record AbsenceDto(
    Guid Id,
    Guid EmployeeId,
    string Employee,
    string Kind,
    DateOnly FirstDay,
    DateOnly LastDay,
    int Days,
    int WorkingDays,
    string? Note,
    string Status,
    Guid? DecidedBy,
    string? DecidedByEmployee,
    DateTimeOffset? DecidedAt);
