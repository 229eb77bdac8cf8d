using System.Collections.Concurrent;
using System.Globalization;
using Oblevan.Core.Exceptions;

namespace Oblevan.Core.Services;

/// <summary>
/// Arbeitskalender: Feiertage einer festgelegten Region zzgl. frei verwaltbarer Sondertage.
/// </summary>
public sealed class WorkCalendar(string region = "none", IEnumerable<Holiday>? ownDays = null)
{
    /// <summary>
    /// Each year's list is built once and reused. Years before 1583 get no regional holidays, only
    /// own days. Two threads can build the same year at once, and both get the same content.
    /// </summary>
    private readonly ConcurrentDictionary<int, IReadOnlyList<Holiday>> _jahre = new();

    /// <summary>Festgelegte Feiertagsregion; bestimmt, welche gesetzlichen Tage fuer einen Zeitraum gelten.</summary>
    public string Region { get; } = region;

    /// <summary>Frei verwaltbare Sondertage zusaetzlich zu den Feiertagen.</summary>
    public IReadOnlyList<Holiday> OwnDays { get; } = ownDays is null
        ? []
        : [.. ownDays.OrderBy(tag => tag.Day).ThenBy(tag => tag.Name, StringComparer.Ordinal)];

    /// <summary>Alle geltenden Tage eines Jahres, sortiert.</summary>
    public IReadOnlyList<Holiday> Holidays(int year) =>
        _jahre.TryGetValue(year, out var cached)
            ? cached
            : _jahre[year] = [.. (year < HolidayCalendar.MinimumYear ? [] : HolidayCalendar.ForYear(Region, year))
                .Concat(OwnDays.Where(tag => tag.Day.Year == year))
                .OrderBy(tag => tag.Day)
                .ThenBy(tag => tag.Name, StringComparer.Ordinal)];

    /// <summary>Gilt an diesem Tag ein Feiertag (gesetzlich oder innerhalb Oblevans gueltig)?</summary>
    public bool IsHoliday(DateOnly day) => Holidays(day.Year).Any(tag => tag.Day == day);

    /// <summary>Ist der Tag ein Arbeitstag: weder Sonntag/Samstag noch Feiertag?</summary>
    public bool IsWorkingDay(DateOnly day) => day.DayOfWeek is not (DayOfWeek.Sunday or DayOfWeek.Saturday) && !IsHoliday(day);

    /// <summary>Anzahl der Arbeitstage im abgeschlossenen Zeitraum.</summary>
    public int WorkingDays(DateOnly first, DateOnly last)
    {
        var count = 0;
        // Both ends are included, and a first day after the last gives 0. Example: Monday to
        // Friday with no holiday gives 5.
        for (var day = first; day <= last; day = day.AddDays(1))
        {
            if (IsWorkingDay(day))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>Alle in diesem Kalendar geltenden Tage innerhalb des abgeschlossenen Zeitraums.</summary>
    public IReadOnlyList<Holiday> HolidaysBetween(DateOnly first, DateOnly last)
    {
        var tage = new List<Holiday>();
        // Going over every year the range touches keeps holidays on both sides of a year end.
        // Sorting by day keeps the name order from each year's list for the same date.
        for (var year = first.Year; year <= last.Year; year++)
        {
            tage.AddRange(Holidays(year).Where(tag => tag.Day >= first && tag.Day <= last));
        }
        return [.. tage.OrderBy(tag => tag.Day)];
    }

    /// <summary>Oblevans eigene Sondertage: jeder Tag darf nur einmal stehen und nie ein gesetzlicher Feiertag sein.</summary>
    /// <exception cref="ValidationException">Ein Sondertag verstoesst gegen eine der Regeln.</exception>
    public void EnsureValid(IEnumerable<Holiday> ownDays)
    {
        ArgumentNullException.ThrowIfNull(ownDays);
        // Duplicates are found by date alone, whatever the names.
        var belegt = new HashSet<DateOnly>();
        foreach (var tag in ownDays)
        {
            // The invariant format keeps the message the same under any current culture.
            var datum = tag.Day.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            if (!belegt.Add(tag.Day))
            {
                throw new ValidationException("holidays", $"Der {datum} steht doppelt in der Liste.");
            }

            // The check uses the region's statutory days only, so an entry already in OwnDays does
            // not fail by itself. Checking stops at the first violation.
            if (HolidayCalendar.IsHoliday(Region, tag.Day))
            {
                throw new ValidationException(
                    "holidays",
                    $"Der {datum} ist bereits ein gesetzlicher Feiertag - ein eigener Tag ist dazu nicht noetig.");
            }
        }
    }

    /// <summary>Der Kalender ohne Feiertagsregion und ohne eigene Tage.</summary>
    public static WorkCalendar OhneFeiertage { get; } = new();
}
