using System.Linq;

using Oblevan.Core.Constants;
using Oblevan.Core.Entities;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;

namespace Oblevan.Core.Sync;

/// <summary>
/// Entscheidet, welche von einem Geraet gemeldeten Zeitereignisse hier zulaessig sind.
/// </summary>
public sealed class SyncEngine : ISyncEngine
{
    /// <summary>So weit darf ein Zeitpunkt in der Zukunft liegen, bevor er als Konflikt gilt.</summary>
    public static readonly TimeSpan DefaultFutureTolerance = TimeSpan.FromMinutes(5);

    /// <summary>Was laenger am Stueck geht, ist unplausibel.</summary>
    public static readonly TimeSpan DefaultMaxInterval = TimeSpan.FromHours(24);

    private readonly IIntegrityService _integrity;

    public SyncEngine(IIntegrityService integrity)
    {
        ArgumentNullException.ThrowIfNull(integrity);
        _integrity = integrity;
    }

    /// <inheritdoc />
    public SyncOutcome Apply(SyncContext context, IReadOnlyList<IncomingTimeRecord> incoming)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(incoming);

        // "Gerade eben" wird einmal aufgeloest und dann festgehalten - die Entscheidung
        // haengt nicht an der Aufrufzeit.
        var now = context.Now.ToUniversalTime();
        // A missing value falls back to the default. An explicit zero tolerance rejects anything
        // later than now.
        var tolerance = context.FutureTolerance ?? DefaultFutureTolerance;
        var maxDuration = context.MaxInterval ?? DefaultMaxInterval;

        // Im Buffer liegende Ereignisse muessen denselben Weg gehen wie bestaetigte -
        // ein Wiederholungsversuch nach einer Verbindungsstoerung ist ueblich, und er
        // darf nicht doppelt anlegen.
        var known = context.Existing.ToDictionary(record => record.Id);
        // The timeline starts from the stored records and grows with each accepted entry, so
        // entries in one batch are checked against those accepted before them. The order of the
        // incoming list therefore affects the outcome.
        var timeline = WorkTimeline.Of(context.Existing);

        // There is exactly one decision per incoming entry, in input order.
        var decisions = new List<SyncDecision>(incoming.Count);
        foreach (var eintrag in incoming)
        {
            decisions.Add(Entscheiden(context, eintrag, now, tolerance, maxDuration, known, timeline));
        }

        return new SyncOutcome(decisions);
    }

    private SyncDecision Entscheiden(
        SyncContext context,
        IncomingTimeRecord eintrag,
        DateTimeOffset now,
        TimeSpan tolerance,
        TimeSpan maxDuration,
        Dictionary<Guid, TimeRecord> known,
        WorkTimeline timeline)
    {
        // Die Berechtigung ist keine Nebensache: sie ist das, was die Tenant-Grenze traegt.
        if (!context.Device.IsActive)
        {
            // This is checked per entry, so an unbound device gets every entry rejected instead of
            // an exception.
            return Ablehnen(eintrag, "Das Geraet ist nicht gebunden. Erst binden, dann uebernehmen.");
        }
        if (eintrag.Id == Guid.Empty)
        {
            return Ablehnen(eintrag, "Die Kennung des Eintrags fehlt.");
        }
        if (!EventTypes.IsKnown(eintrag.EventType))
        {
            return Ablehnen(eintrag, $"Unbekannte Ereignisart '{eintrag.EventType}'.");
        }
        if (!TimeSources.IsKnown(eintrag.TimeSource))
        {
            return Ablehnen(eintrag, $"Unbekannte Herkunft '{eintrag.TimeSource}'.");
        }
        if (eintrag.EmployeeId == Guid.Empty || !context.KnownEmployees.Contains(eintrag.EmployeeId))
        {
            return Ablehnen(eintrag, "Der Mitarbeiter gehoert nicht zu diesem Betrieb.");
        }
        if (eintrag.ProjectId is { } projektId && !context.KnownProjects.Contains(projektId))
        {
            return Ablehnen(eintrag, "Das Projekt gehoert nicht zu diesem Betrieb.");
        }
        // The default value is DateTimeOffset.MinValue, which only appears when no timestamp was
        // sent.
        if (eintrag.EventTimestamp == default)
        {
            return Ablehnen(eintrag, "Der Zeitpunkt des Ereignisses fehlt.");
        }

        // Erst jetzt wird das Rohereignis zum Buchungssatz - so laufen die Invarianten,
        // und ein Eintrag, der sie verletzt, wird abgelehnt statt mitgenommen.
        TimeRecord candidate;
        try
        {
            // Only ValidationException becomes a rejection. Any other exception aborts the whole
            // call.
            candidate = eintrag.ToRecord(context.Device.TenantId, context.Device.DeviceKey);
        }
        catch (ValidationException ex)
        {
            return Ablehnen(eintrag, ex.Message);
        }

        // Only an entry that carries a checksum is verified. A null or blank checksum skips this
        // check.
        if (!string.IsNullOrWhiteSpace(eintrag.Checksum) && !_integrity.VerifyChecksum(candidate, eintrag.Checksum))
        {
            return Ablehnen(eintrag, "Die Pruefsumme passt nicht - der Eintrag wurde nachtraeglich geaendert.");
        }

        // --- Idempotenz -------------------------------------------------------
        if (known.TryGetValue(eintrag.Id, out var vorhanden))
        {
            // This runs before the time checks, so a resend of a stored event stays AlreadyKnown
            // even if it now lies in the future or outside the ownership period.
            if (!eintrag.Matches(vorhanden))
            {
                return Konflikt(eintrag, "Version", VersionsMeldung(eintrag.Version, vorhanden.Version), vorhanden);
            }

            return new SyncDecision(eintrag.Id, "AlreadyKnown", null, "Bereits vorhanden.", null, eintrag, vorhanden);
        }

        // --- Zeitliche Vernunft -----------------------------------------------
        var zeitpunkt = eintrag.EventTimestamp.ToUniversalTime();
        // The comparison is strict. With now 12:00 and a 5-minute tolerance, 12:05:00 passes and
        // 12:05:01 conflicts.
        if (zeitpunkt > now + tolerance)
        {
            return Konflikt(eintrag, "Future", "Der Zeitpunkt liegt in der Zukunft - die Uhr des Geraets geht falsch.");
        }
        if (!context.Device.Covers(zeitpunkt))
        {
            return Konflikt(eintrag, "Ownership", "Der Zeitpunkt liegt ausserhalb des Besitzzeitraums dieses Geraets.");
        }

        // --- Folgezustand -----------------------------------------------------
        var change = timeline.Analyse(eintrag.EmployeeId, eintrag.EventType, zeitpunkt);

        // Eine transportbedingte Vertauschung ist normal - dafuer ist der Buffer da.
        // Ein Ereignis, das davor liegt, wo es hingehoert, ist etwas anderes.
        if (change.IsOutOfOrder)
        {
            return Konflikt(eintrag, "Order", "Das Ereignis liegt vor seinem Vorgaenger - Ende vor Anfang.");
        }
        // Only closed intervals are measured; an open one is never too long. With 24 hours, 08:00
        // to 08:00 the next day passes, and 08:01 conflicts.
        if (TooLong(change, maxDuration))
        {
            return Konflikt(eintrag, "Duration", $"Der Zeitraum ist laenger als {maxDuration.TotalHours:0} Stunden und damit unplausibel.");
        }

        var ueberlappung = timeline.FindOverlap(change.Intervals);
        if (ueberlappung is not null)
        {
            return Konflikt(eintrag, "Overlap", "Dieser Zeitraum schneidet sich mit einem bereits gebuchten Zeitraum desselben Mitarbeiters.");
        }

        // --- Uebernahme -------------------------------------------------------
        // Im Bestand ist eine gemergte Quelle fuehrend: hier ist das Ereignis bestaetigt
        // eingecheckt.
        candidate.MarkAsSynced(serverVersion: 1);
        // The checksum is computed after MarkAsSynced, so it is taken over the record in the state
        // it is returned in.
        candidate.SetChecksum(_integrity.ComputeChecksum(candidate));

        // The timeline is committed only on acceptance. Rejected and conflicting entries leave it
        // unchanged for the rest of the batch.
        timeline.Commit(change);
        // A repeated Id later in the same batch then becomes AlreadyKnown or a Version conflict.
        known[eintrag.Id] = candidate;

        return new SyncDecision(eintrag.Id, "Accepted", null, null, candidate, eintrag, null);
    }

    private static string VersionsMeldung(long eingehend, long bestand)
    {
        if (eingehend < bestand)
        {
            return $"Der Eintrag wurde zwischenzeitlich geaendert: das Geraet sendet Stand {eingehend}, hier gilt {bestand}.";
        }

        if (eingehend > bestand)
        {
            return $"Der Eintrag hat hier den Stand {bestand}, das Geraet sendet {eingehend} - die Reihenfolge ist unklar.";
        }

        return $"Diesen Eintrag gibt es schon (Stand {bestand}), aber mit anderem Inhalt.";
    }

    /// <summary>Ist ein geschlossener Zeitraum (<see cref="WorkInterval"/>) laenger als erlaubt?</summary>
    private static bool TooLong(TimelineChange change, TimeSpan maxDuration) =>
        change.Intervals.Any(intervall => !intervall.IsOpen && intervall.To - intervall.From > maxDuration);

    private static SyncDecision Ablehnen(IncomingTimeRecord eintrag, string meldung) =>
        new(eintrag.Id, "Rejected", null, meldung, null, eintrag, null);

    /// <summary>
    /// Only the Version conflict passes the stored record. Other conflict kinds leave it null.
    /// </summary>
    private static SyncDecision Konflikt(IncomingTimeRecord eintrag, string art, string meldung, TimeRecord? vorhanden = null) =>
        new(eintrag.Id, "Conflict", art, meldung, null, eintrag, vorhanden);
}
