/*
 * Immutable row for one absence, with dates, day counts and status already formatted as text.
 */
using System;

namespace Oblevan.Desktop.ViewModels;

public sealed record AbsenceRow(
    Guid Id,
    string Employee,
    string Kind,
    string From,
    string To,
    string Days,
    string WorkingDays,
    string Note,
    string Status,
    string DecidedBy,
    bool IsOpen);
