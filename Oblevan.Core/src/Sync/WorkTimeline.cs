using Oblevan.Core.Entities;

namespace Oblevan.Core.Sync;

/// <summary>
/// Die Zeitleiste eines <b>ganzen Datenbestandes</b> – Arbeitszeit und Pausen aller Mitarbeiter
/// von Anfang an.
/// </summary>
internal sealed class WorkTimeline
{
    /// <summary>
    /// Only closed intervals are kept here. A running shift or break lives in the dictionaries
    /// below, so each employee has at most one open work interval and one open break.
    /// </summary>
    private readonly List<WorkInterval> _closed = new();
    /// <summary>
    /// The start of the open work interval per employee, in UTC as set by Analyse. It is removed
    /// again when a closed work interval is committed.
    /// </summary>
    private readonly Dictionary<Guid, DateTimeOffset> _openWork = new();
    private readonly Dictionary<Guid, DateTimeOffset> _openBreak = new();

    /// <summary>
    /// Die Zeitleiste der Zeiterfassungen – in Ereigniszeitreihenfolge, bei gleicher Zeit nach der
    /// Erfassung, eingetragen später tilgt früher (wie eine nachfolgende Stempelung).
    /// </summary>
    public static WorkTimeline Of(IEnumerable<TimeRecord> records)
    {
        ArgumentNullException.ThrowIfNull(records);

        var timeline = new WorkTimeline();
        // Analyse reads the open state that earlier records left behind, so records must be
        // replayed in sorted order. An empty sequence gives an empty timeline.
        foreach (var record in Sortiert(records))
            timeline.Commit(timeline.Analyse(record.EmployeeId, record.EventType, record.EventTimestamp));

        return timeline;
    }

    /// <summary>
    /// Die Auswirkung einer Stempelung auf den Bestand – ohne ihn zu verändern. Bei einer
    /// Unstimmigkeit (Gehen ohne Kommen, Pausenende ohne Pausenbeginn) ist die Auswirkung
    /// leer und <see cref="TimelineChange.IsOutOfOrder"/> wahr; die Anwendung entscheidet, ob das
    /// ein Fehler ist (Einspielung) oder im Bestand besteht (Migration).
    /// </summary>
    public TimelineChange Analyse(Guid employeeId, string eventType, DateTimeOffset timestamp)
    {
        // Starts and ends are stored with UTC offset, so all intervals in the timeline carry one
        // offset.
        var instant = timestamp.ToUniversalTime();
        var intervalle = new List<WorkInterval>(2);

        switch (eventType)
        {
            case "ClockIn":
                if (_openWork.TryGetValue(employeeId, out var openSince))
                {
                    // Kommen zum Kommen: das neue Kommen ersetzt das offene; korrigiert, wenn es
                    // früher liegt.
                    intervalle.Add(new WorkInterval(employeeId, IntervalKind.Work, instant, DateTimeOffset.MaxValue));
                    // Returns here without the IsEmpty check, because an open interval ends at
                    // MaxValue. Commit then overwrites the stored start with this one.
                    return new TimelineChange(intervalle, IsOutOfOrder: instant < openSince);
                }
                intervalle.Add(new WorkInterval(employeeId, IntervalKind.Work, instant, DateTimeOffset.MaxValue));
                break;

            case "ClockOut":
                // A clock-out with no open work changes nothing and is reported as corrected.
                if (!_openWork.TryGetValue(employeeId, out var arrivedAt))
                    return new TimelineChange(intervalle, IsOutOfOrder: true);

                // A break still open at clock-out is closed at the same instant, so no break
                // outlasts the shift.
                if (_openBreak.TryGetValue(employeeId, out var breakSince))
                    intervalle.Add(new WorkInterval(employeeId, IntervalKind.Break, breakSince, instant));
                intervalle.Add(new WorkInterval(employeeId, IntervalKind.Work, arrivedAt, instant));
                break;

            case "BreakStart":
                if (!_openBreak.TryGetValue(employeeId, out var breakBegan))
                {
                    intervalle.Add(new WorkInterval(employeeId, IntervalKind.Break, instant, DateTimeOffset.MaxValue));
                    break;
                }
                // Beginn zum Beginn: wie beim Kommen, der neue Beginn ersetzt den offenen.
                intervalle.Add(new WorkInterval(employeeId, IntervalKind.Break, instant, DateTimeOffset.MaxValue));
                return new TimelineChange(intervalle, IsOutOfOrder: instant < breakBegan);

            case "BreakEnd":
                if (!_openBreak.TryGetValue(employeeId, out var breakStarted))
                    return new TimelineChange(intervalle, IsOutOfOrder: true);

                intervalle.Add(new WorkInterval(employeeId, IntervalKind.Break, breakStarted, instant));
                break;

            default:
                // Ereignisart unbekannt – der Bestand bleibt.
                return new TimelineChange(intervalle, IsOutOfOrder: false);
        }

        // A closed interval that WorkInterval.IsEmpty rejects marks the change as corrected. It is
        // still returned and can be committed.
        return new TimelineChange(intervalle, intervalle.Any(intervall => intervall.IsEmpty));
    }

    /// <summary>
    /// Die Auswirkung ins Gewicht fallen lassen – nach jeder geduldeten Stempelung (Migration)
    /// bzw. jeder angenommenen (Einspielung) auf dieser Seite.
    /// </summary>
    public void Commit(TimelineChange change)
    {
        // Intervals are applied in list order. An open one replaces the stored start, and a closed
        // one ends the matching open entry and is kept.
        foreach (var intervall in change.Intervals)
        {
            switch (intervall.Kind)
            {
                case IntervalKind.Work:
                    if (intervall.IsOpen)
                        _openWork[intervall.EmployeeId] = intervall.From;
                    else
                    {
                        _openWork.Remove(intervall.EmployeeId);
                        _closed.Add(intervall);
                    }
                    break;

                case IntervalKind.Break:
                    if (intervall.IsOpen)
                        _openBreak[intervall.EmployeeId] = intervall.From;
                    else
                    {
                        _openBreak.Remove(intervall.EmployeeId);
                        _closed.Add(intervall);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Die <b>erste</b> bestehende Schicht, mit der sich einer der Kandidaten nach
    /// <see cref="WorkInterval.Overlaps"/> überschneidet – null, wenn Arbeitszeit und Pausen der
    /// Kandidaten den Bestand achten. Eine offene Schicht, die der Kandidat schließt, zählt nicht.
    /// </summary>
    public WorkInterval? FindOverlap(IReadOnlyList<WorkInterval> candidates)
    {
        foreach (var candidate in candidates)
        {
            foreach (var bestehend in _closed)
                if (candidate.Overlaps(bestehend))
                    return bestehend;

            // The running interval of the same kind is checked after all closed ones. A candidate
            // with the same From is the interval that closes it, not a conflict.
            if (Open(candidate.EmployeeId, candidate.Kind) is { } offen
                && !IsClosing(candidate, offen)
                && candidate.Overlaps(offen))
                return offen;
        }

        return null;
    }

    /// <summary>
    /// Rebuilds the running interval with an end of MaxValue, so Overlaps treats it as reaching
    /// indefinitely.
    /// </summary>
    private WorkInterval? Open(Guid employeeId, IntervalKind kind) => kind switch
    {
        IntervalKind.Work when _openWork.TryGetValue(employeeId, out var from)
            => new WorkInterval(employeeId, kind, from, DateTimeOffset.MaxValue),
        IntervalKind.Break when _openBreak.TryGetValue(employeeId, out var from)
            => new WorkInterval(employeeId, kind, from, DateTimeOffset.MaxValue),
        _ => null
    };

    // Die ankommende Schicht schließt die laufende – keine Überschneidung.
    private static bool IsClosing(WorkInterval candidate, WorkInterval running)
        => !candidate.IsOpen && candidate.From == running.From;

    // Bei gleichem Ereigniszeitpunkt entscheidet die Erfassungszeit.
    private static IEnumerable<TimeRecord> Sortiert(IEnumerable<TimeRecord> records)
        => records
            .OrderBy(record => record.EventTimestamp)
            .ThenBy(record => record.CreatedAt);
}
