using Oblevan.Core.Entities;

namespace Oblevan.Core.Services;

/// <summary>
/// Die Sollstunden eines Zeitraums aus den Wochenstunden des Mitarbeiters nach den Arbeitstagen des
/// Kalenders – je Arbeitstag ein Fünftel der Wochenstunden; gerechnet auf volle Minuten.
/// </summary>
public static class TargetHours
{
    /// <summary>Die Wochenstunden verteilen sich auf fünf Arbeitstage.</summary>
    public const int WorkingDaysPerWeek = 5;

    /// <summary>Die Sollstunden des Zeitraums, beide Tage einbezogen.</summary>
    public static TimeSpan ForPeriod(decimal weeklyHours, WorkCalendar calendar, DateOnly first, DateOnly last)
    {
        ArgumentNullException.ThrowIfNull(calendar);
        // Zero or negative weekly hours throw. This check runs before the working days are
        // counted.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(weeklyHours);

        var days = calendar.WorkingDays(first, last);
        if (days == 0)
            return TimeSpan.Zero;

        // Multiplication and division run in decimal before the conversion to double. 39.1 h over
        // one day is 7.82 h, i.e. 469.2 minutes, which rounds to 469.
        var minutes = (double)(weeklyHours * days / WorkingDaysPerWeek) * 60d;
        return TimeSpan.FromMinutes(Math.Round(minutes, MidpointRounding.AwayFromZero));
    }

    /// <summary>
    /// Die Sollstunden des Zeitraums von <paramref name="from"/> bis <paramref name="to"/> (das Ende nicht
    /// einbezogen) – die Tage in der Zeitzone <paramref name="zone"/> bestimmt; null, wenn der Zeitraum leer ist.
    /// </summary>
    public static TimeSpan ForPeriod(decimal weeklyHours, WorkCalendar calendar, TimeZoneInfo zone, DateTimeOffset from, DateTimeOffset to)
    {
        ArgumentNullException.ThrowIfNull(calendar);
        ArgumentNullException.ThrowIfNull(zone);

        // An empty or reversed range returns zero before weekly hours are validated.
        if (to <= from)
            return TimeSpan.Zero;

        var first = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(from, zone).Date);
        // Der letzte einbezogene Tag – der Tag des letzten Augenblicks vor dem Ende.
        var last = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(to.AddTicks(-1), zone).Date);

        return ForPeriod(weeklyHours, calendar, first, last);
    }

    /// <summary>Die Sollstunden des Zeitraums aus den Arbeitsregeln des Mitarbeiters.</summary>
    public static TimeSpan ForPeriod(WorkRules rules, WorkCalendar calendar, DateOnly first, DateOnly last)
    {
        ArgumentNullException.ThrowIfNull(rules);

        // Inherits the checks of the overload it calls, so WeeklyHours must be positive and
        // calendar non-null.
        return ForPeriod(rules.WeeklyHours, calendar, first, last);
    }
}
