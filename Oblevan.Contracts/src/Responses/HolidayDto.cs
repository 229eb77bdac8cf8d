/*
 * Immutable response record pairing a date with no time-of-day with a holiday name.
 */
using System;

namespace Oblevan.Contracts.Responses;

public sealed record HolidayDto(DateOnly Day, string Name);
