/*
 * Checks the core time arithmetic against hand-computed values: net working time from clock and
 * break events, the German holiday calendar per state, working days and target hours over a
 * period, and the overlap rules for absences. Each test builds its inputs directly through the
 * entities' factory methods.
 */
namespace Oblevan.Tests.Core;

using Oblevan.Core.Entities;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Services;

/// <summary>Arbeitszeit, Pausen, Feiertage, Soll und Abwesenheiten.</summary>
public class ArbeitszeitTests
{
    private static readonly Guid Firma = Guid.NewGuid();
    private static readonly Guid Person = Guid.NewGuid();

    private static TimeRecord Ereignis(string art, string zeit) =>
        TimeRecord.Create(Firma, Person, art, DateTimeOffset.Parse(zeit));

    [Fact]
    public void Arbeitszeit_zieht_Pausen_ab_und_schneidet_am_Zeitraum()
    {
        TimeRecord[] tag =
        [
            Ereignis("ClockIn", "2026-03-02T08:00:00Z"),
            Ereignis("BreakStart", "2026-03-02T12:00:00Z"),
            Ereignis("BreakEnd", "2026-03-02T12:30:00Z"),
            Ereignis("ClockOut", "2026-03-02T16:30:00Z"),
            // Ein Ende ohne Anfang zaehlt nicht.
            Ereignis("ClockOut", "2026-03-02T18:00:00Z"),
        ];
        var rechner = new TimeCalculationService();

        // Clock-in 08:00 to clock-out 16:30 gives 8.5 h gross, and the 12:00–12:30 break gives 30
        // min, so net is 8 h. The 18:00 clock-out has no open clock-in and adds nothing.
        WorkTimeSummary ganz = rechner.CalculateWorkHours(tag);
        Assert.Equal(TimeSpan.FromHours(8.5), ganz.Gross);
        Assert.Equal(TimeSpan.FromMinutes(30), ganz.Break);
        Assert.Equal(8m, ganz.NetHours);

        // The 10:00 to 12:15 window clips the worked span to 135 min and the break to 12:00–12:15,
        // which is 15 min.
        WorkTimeSummary vormittag = rechner.CalculateWorkHours(tag,
            DateTimeOffset.Parse("2026-03-02T10:00:00Z"), DateTimeOffset.Parse("2026-03-02T12:15:00Z"));
        Assert.Equal(TimeSpan.FromMinutes(135), vormittag.Gross);
        Assert.Equal(TimeSpan.FromMinutes(15), vormittag.Break);

        // A window whose end comes before its start is rejected instead of yielding a sum.
        Assert.Throws<ArgumentException>(() => rechner.CalculateWorkHours(tag,
            DateTimeOffset.Parse("2026-03-02T12:00:00Z"), DateTimeOffset.Parse("2026-03-02T10:00:00Z")));
    }

    [Fact]
    public void Feiertage_folgen_Ostern_und_dem_Bundesland()
    {
        // Easter Sunday 2026 is 5 April. Corpus Christi on 4 June counts in Bavaria but not in
        // Berlin. 8 March in Berlin counts for 2026 but not for 2018, so the state rules depend on
        // the year. An unknown state code gives no holidays.
        Assert.Equal(new DateOnly(2026, 4, 5), HolidayCalendar.EasterSunday(2026));
        Assert.True(HolidayCalendar.IsHoliday("BY", new DateOnly(2026, 6, 4)));   // Fronleichnam
        Assert.False(HolidayCalendar.IsHoliday("BE", new DateOnly(2026, 6, 4)));
        Assert.True(HolidayCalendar.IsHoliday("SN", HolidayCalendar.BussUndBettag(2026)));
        Assert.Equal(new DateOnly(2026, 11, 18), HolidayCalendar.BussUndBettag(2026));
        Assert.True(HolidayCalendar.IsHoliday("BE", new DateOnly(2026, 3, 8)));
        Assert.False(HolidayCalendar.IsHoliday("BE", new DateOnly(2018, 3, 8)));
        Assert.Empty(HolidayCalendar.ForYear("none", 2026));
    }

    [Fact]
    public void Arbeitstage_und_Soll_rechnen_Wochenende_Feiertage_und_eigene_Tage_heraus()
    {
        // April 2026 in Bayern: 22 Werktage, Karfreitag und Ostermontag fallen weg, dazu ein eigener Tag.
        var kalender = new WorkCalendar("BY", [new Holiday(new DateOnly(2026, 4, 20), "Betriebsausflug")]);
        // April 2026 starts on a Wednesday and has 22 weekdays. Taking away Good Friday (3 April),
        // Easter Monday (6 April) and the company day on 20 April leaves 19. Reversed bounds give
        // 0, not an exception.
        Assert.Equal(19, kalender.WorkingDays(new DateOnly(2026, 4, 1), new DateOnly(2026, 4, 30)));
        Assert.Equal(0, kalender.WorkingDays(new DateOnly(2026, 4, 5), new DateOnly(2026, 4, 1)));

        // 19 days at 40 / 5 = 8 h a day gives 152 h.
        Assert.Equal(TimeSpan.FromHours(152), TargetHours.ForPeriod(40m, kalender, new DateOnly(2026, 4, 1), new DateOnly(2026, 4, 30)));
        // Der Zeitraum endet exklusiv: 1. bis 8. April (ohne den 8.) sind 3 Arbeitstage bei 38,5 Stunden.
        var zone = TimeZoneInfo.Utc;
        // Before the exclusive end the working days are 1, 2 and 7 April. At 38.5 / 5 = 7.7 h =
        // 462 min a day, three days make 1386 min.
        Assert.Equal(TimeSpan.FromMinutes(1386), TargetHours.ForPeriod(38.5m, kalender, zone,
            DateTimeOffset.Parse("2026-04-01T00:00:00Z"), DateTimeOffset.Parse("2026-04-08T00:00:00Z")));
        // Ein Arbeitstag von morgens bis abends zaehlt ganz.
        Assert.Equal(TimeSpan.FromMinutes(462), TargetHours.ForPeriod(38.5m, kalender, zone,
            DateTimeOffset.Parse("2026-04-01T08:00:00Z"), DateTimeOffset.Parse("2026-04-01T17:00:00Z")));

        // 6 January is already a statutory holiday in Bavaria, so adding it as a company day
        // fails; two company days on one date fail likewise.
        Assert.Throws<ValidationException>(() => kalender.EnsureValid([new Holiday(new DateOnly(2026, 1, 6), "doppelt")]));
        Assert.Throws<ValidationException>(() => kalender.EnsureValid(
            [new Holiday(new DateOnly(2026, 7, 1), "a"), new Holiday(new DateOnly(2026, 7, 1), "b")]));
    }

    [Fact]
    public void Abwesenheiten_duerfen_sich_nicht_ueberschneiden_ausser_abgelehnte()
    {
        var chef = Guid.NewGuid();
        var urlaub = Absence.Request(Firma, Person, new DateOnly(2026, 8, 3), new DateOnly(2026, 8, 14));
        var anschluss = Absence.Record(Firma, Person, "vacation", new DateOnly(2026, 8, 14), new DateOnly(2026, 8, 20), chef);
        var danach = Absence.Record(Firma, Person, "vacation", new DateOnly(2026, 8, 15), new DateOnly(2026, 8, 20), chef);

        // The two ranges share 14 August, so recording fails, and the message names the existing
        // absence by its start date. A range starting on 15 August touches nothing.
        var fehler = Assert.Throws<ValidationException>(() => AbsenceRules.EnsureNoOverlap([urlaub], anschluss));
        Assert.Contains("03.08.2026", fehler.Message);
        AbsenceRules.EnsureNoOverlap([urlaub], danach);

        // Once rejected, the absence no longer blocks an overlapping one, and it can no longer be
        // approved.
        urlaub.Reject(chef, DateTimeOffset.UtcNow);
        AbsenceRules.EnsureNoOverlap([urlaub], anschluss);
        Assert.Throws<ValidationException>(() => urlaub.Approve(chef, DateTimeOffset.UtcNow));

        // 3 to 14 August 2026 is Monday to Friday twice, 10 working days, and the count is still
        // taken after the rejection.
        Assert.Equal(10, AbsenceRules.WorkingDays(urlaub, new WorkCalendar("BY")));
        Assert.Throws<ValidationException>(() =>
            Absence.Record(Firma, Person, "vacation", new DateOnly(2026, 8, 14), new DateOnly(2026, 8, 3), chef));
    }
}
