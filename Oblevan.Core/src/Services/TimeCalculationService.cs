/*
 * Sums gross time and break time by replaying clock events in time order through a small state
 * machine that tracks one open shift and one open break. Both public overloads use the same
 * private pass; the windowed overload first checks its bounds and then clips every closed interval
 * to [from, to). Only intervals that a later event closes are counted, so a shift still open at
 * the end adds nothing. Gross time runs from clock-in to clock-out, so break time lies inside it.
 */
using Oblevan.Core.Entities;

namespace Oblevan.Core.Services;

/// <summary>
/// Summen aus Buchungen: Gesamtzeit inklusive Pause (Brutto), Pausenzeit und die Differenz beider. Reine Arithmetik, keine Kultur, keine Uhr.
/// </summary>
public sealed class TimeCalculationService
{
    /// <summary>Rechnet die Summe der Buchungen bis einschliesslich des letzten vorliegenden Arbeitsendes.</summary>
    public WorkTimeSummary CalculateWorkHours(IEnumerable<TimeRecord> records)
    {
        ArgumentNullException.ThrowIfNull(records);

        return CalculateClippedWorkHours(records, from: null, to: null);
    }

    /// <summary>Rechnet die Summe von Arbeit und Pause innerhalb des halboffenen Intervalls aus Beginn und Ende (UTC-Rahmen).</summary>
    /// <exception cref="ArgumentException">Der Beginn fehlt, oder das Ende liegt nicht nach dem Beginn.</exception>
    public WorkTimeSummary CalculateWorkHours(IEnumerable<TimeRecord> records, DateTimeOffset from, DateTimeOffset to)
    {
        ArgumentNullException.ThrowIfNull(records);

        var start = from.ToUniversalTime();
        var end = to.ToUniversalTime();
        // A from equal to default(DateTimeOffset), the year-1 zero value, counts as missing. The
        // exception names to for both failures.
        if (start == default || end <= start)
        {
            throw new ArgumentException("Das Ende muss nach einem gueltigen Anfang liegen.", nameof(to));
        }

        return CalculateClippedWorkHours(records, start, end);
    }

    private static WorkTimeSummary CalculateClippedWorkHours(
        IEnumerable<TimeRecord> records,
        DateTimeOffset? from,
        DateTimeOffset? to
    )
    {
        // CreatedAt breaks ties between events that share a timestamp, so a ClockOut and a ClockIn
        // at the same instant keep their recorded order.
        var ordered = records.OrderBy(record => record.EventTimestamp).ThenBy(record => record.CreatedAt).ToArray();
        var work = TimeSpan.Zero;
        var pause = TimeSpan.Zero;
        DateTimeOffset? openClockIn = null;
        DateTimeOffset? openBreakStart = null;

        foreach (var record in ordered)
        {
            // Event types other than these four cases fall through the switch without any effect.
            switch (record.EventType)
            {
                case "ClockIn":
                    // A second ClockIn while a shift is open is ignored, and the shift keeps its
                    // first start.
                    if (openClockIn is null)
                    {
                        openClockIn = record.EventTimestamp;
                    }

                    break;
                case "ClockOut":
                {
                    if (openClockIn is null)
                    {
                        break;
                    }

                    // A break still open at clock-out ends at the clock-out time. It is counted
                    // there and cannot carry over into the next shift.
                    if (openBreakStart is not null)
                    {
                        pause += ClipDuration(openBreakStart.Value, record.EventTimestamp, from, to);
                        openBreakStart = null;
                    }

                    work += ClipDuration(openClockIn.Value, record.EventTimestamp, from, to);
                    openClockIn = null;
                    break;
                }
                case "BreakStart":
                {
                    // Breaks start only inside a shift, which is why BreakEnd needs no clock-in
                    // check of its own.
                    if (openClockIn is not null && openBreakStart is null)
                    {
                        openBreakStart = record.EventTimestamp;
                    }

                    break;
                }
                case "BreakEnd":
                {
                    if (openBreakStart is null)
                    {
                        break;
                    }

                    pause += ClipDuration(openBreakStart.Value, record.EventTimestamp, from, to);
                    openBreakStart = null;
                    break;
                }
            }
        }

        return new WorkTimeSummary(work, pause);
    }

    private static TimeSpan ClipDuration(DateTimeOffset start, DateTimeOffset end, DateTimeOffset? from, DateTimeOffset? to)
    {
        var clippedStart = from is not null && from.Value > start ? from.Value : start;
        var clippedEnd = to is not null && to.Value < end ? to.Value : end;
        // For example, a shift from 08:00 to 12:00 with a window from 10:00 to 14:00 clips to
        // 10:00 to 12:00, which gives two hours. A span wholly outside the window gives zero
        // instead of a negative duration.
        return clippedEnd <= clippedStart ? TimeSpan.Zero : clippedEnd - clippedStart;
    }
}
