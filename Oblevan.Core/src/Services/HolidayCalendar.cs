using Oblevan.Core.Constants;

namespace Oblevan.Core.Services;

/// <summary>Ein gesetzlicher Feiertag – der Tag, sein Name und, bei einer regionalen Ausnahme, das Bundesland.</summary>
public sealed record Holiday(DateOnly Day, string Name, string? Region = null);

/// <summary>
/// Die gesetzlichen Feiertage der Bundesländer: die bundesweiten Feiertage und die Feiertage der
/// einzelnen Länder, teils erst ab einem bestimmten Jahr (Internationaler Frauentag – Berlin von 2019 an,
/// Mecklenburg-Vorpommern von 2023 an, Weltkindertag in Thüringen von 2019 an).
/// </summary>
public static class HolidayCalendar
{
    /// <summary>Das älteste berücksichtigte Jahr – das erste volle Jahr des gregorianischen Kalenders.</summary>
    public const int MinimumYear = 1583;

    /// <summary>
    /// Die Feiertage des Jahres im Land, der Tag aufsteigend geordnet; «none» – kein Bundesland – und ein
    /// unbekanntes Bundesland sind feiertagsfrei.
    /// </summary>
    public static IReadOnlyList<Holiday> ForYear(string region, int year)
    {
        // Years before 1583 throw instead of returning an empty list.
        ArgumentOutOfRangeException.ThrowIfLessThan(year, MinimumYear);

        // Unknown codes return an empty list rather than throwing, as "none" does.
        if (!Bundeslaender.IsKnown(region) || region == "none")
            return Array.Empty<Holiday>();

        // The movable feasts below are day offsets from Easter Sunday: Karfreitag −2, Ostermontag
        // +1, Christi Himmelfahrt +39, Pfingstsonntag +49, Pfingstmontag +50, Fronleichnam +60.
        var easter = EasterSunday(year);

        // Die bundesweiten Feiertage – in jedem Bundesland.
        var holidays = new List<Holiday>
        {
            new(new DateOnly(year, 1, 1), "Neujahr"),
            new(easter.AddDays(-2), "Karfreitag"),
            new(easter.AddDays(1), "Ostermontag"),
            new(new DateOnly(year, 5, 1), "Tag der Arbeit"),
            new(easter.AddDays(39), "Christi Himmelfahrt"),
            new(easter.AddDays(50), "Pfingstmontag"),
            new(new DateOnly(year, 10, 3), "Tag der Deutschen Einheit"),
            new(new DateOnly(year, 12, 25), "1. Weihnachtstag"),
            new(new DateOnly(year, 12, 26), "2. Weihnachtstag")
        };

        // Die Feiertage der einzelnen Länder.
        switch (region)
        {
            case "BW":
                holidays.Add(new Holiday(new DateOnly(year, 1, 6), "Heilige Drei Könige"));
                holidays.Add(new Holiday(easter.AddDays(60), "Fronleichnam"));
                holidays.Add(new Holiday(new DateOnly(year, 11, 1), "Allerheiligen"));
                break;

            case "BY":
                holidays.Add(new Holiday(new DateOnly(year, 1, 6), "Heilige Drei Könige"));
                holidays.Add(new Holiday(easter.AddDays(60), "Fronleichnam"));
                holidays.Add(new Holiday(new DateOnly(year, 11, 1), "Allerheiligen"));
                break;

            // Before 2019 "BE" matches no case and keeps only the nationwide holidays.
            case "BE" when year >= 2019:
                holidays.Add(new Holiday(new DateOnly(year, 3, 8), "Internationaler Frauentag"));
                break;

            case "BB":
                holidays.Add(new Holiday(easter, "Ostersonntag"));
                holidays.Add(new Holiday(easter.AddDays(49), "Pfingstsonntag"));
                holidays.Add(new Holiday(new DateOnly(year, 10, 31), "Reformationstag"));
                break;

            case "HB":
            case "HH":
            case "SH":
            case "NI":
                holidays.Add(new Holiday(new DateOnly(year, 10, 31), "Reformationstag"));
                break;

            case "HE":
                holidays.Add(new Holiday(easter.AddDays(60), "Fronleichnam"));
                break;

            case "MV":
                if (year >= 2023)
                    holidays.Add(new Holiday(new DateOnly(year, 3, 8), "Internationaler Frauentag"));
                holidays.Add(new Holiday(new DateOnly(year, 10, 31), "Reformationstag"));
                break;

            case "NW":
            case "RP":
                holidays.Add(new Holiday(easter.AddDays(60), "Fronleichnam"));
                holidays.Add(new Holiday(new DateOnly(year, 11, 1), "Allerheiligen"));
                break;

            case "SL":
                holidays.Add(new Holiday(easter.AddDays(60), "Fronleichnam"));
                holidays.Add(new Holiday(new DateOnly(year, 8, 15), "Mariä Himmelfahrt"));
                holidays.Add(new Holiday(new DateOnly(year, 11, 1), "Allerheiligen"));
                break;

            case "SN":
                holidays.Add(new Holiday(new DateOnly(year, 10, 31), "Reformationstag"));
                holidays.Add(new Holiday(BussUndBettag(year), "Buß- und Bettag"));
                break;

            case "ST":
                holidays.Add(new Holiday(new DateOnly(year, 1, 6), "Heilige Drei Könige"));
                holidays.Add(new Holiday(new DateOnly(year, 10, 31), "Reformationstag"));
                break;

            case "TH":
                if (year >= 2019)
                    holidays.Add(new Holiday(new DateOnly(year, 9, 20), "Weltkindertag"));
                holidays.Add(new Holiday(new DateOnly(year, 10, 31), "Reformationstag"));
                break;
        }

        // Regional days are appended after the nationwide ones, so sorting is needed for ascending
        // order.
        return holidays
            .OrderBy(tag => tag.Day)
            .ToArray();
    }

    /// <summary>Ob der Tag im Land ein Feiertag ist.</summary>
    public static bool IsHoliday(string region, DateOnly day) =>
        ForYear(region, day.Year).Any(tag => tag.Day == day);

    /// <summary>Der Ostersonntag des Jahres im gregorianischen Kalender.</summary>
    public static DateOnly EasterSunday(int year)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(year, MinimumYear);

        // Gregorian Easter computus. For 2024: a=10, b=20, c=24, h=4, l=5, m=0, n=123, which gives
        // month 3 and day 31, i.e. 31 March 2024.
        var a = year % 19;
        var b = year / 100;
        var c = year % 100;
        var d = b / 4;
        var e = b % 4;
        var f = (b + 8) / 25;
        var g = (b - f + 1) / 3;
        var h = (19 * a + b - d - g + 15) % 30;
        var i = c / 4;
        var k = c % 4;
        var l = (32 + 2 * e + 2 * i - h - k) % 7;
        var m = (a + 11 * h + 22 * l) / 451;
        var n = h + l - 7 * m + 114;

        // n lies in the range where n/31 gives month 3 or 4 and n%31+1 gives the day.
        return new DateOnly(year, n / 31, n % 31 + 1);
    }

    /// <summary>
    /// Der Buß- und Bettag des Jahres – der Mittwoch am oder vor dem 22. November (16. – 22. November).
    /// </summary>
    public static DateOnly BussUndBettag(int year)
    {
        var november22 = new DateOnly(year, 11, 22);
        // Wednesday is DayOfWeek 3, and the offset counts back 0–6 days. In 2024, 22 November is a
        // Friday (5), so the offset is 2 and the result is 20 November.
        var offset = ((int)november22.DayOfWeek - 3 + 7) % 7;

        return november22.AddDays(-offset);
    }
}
