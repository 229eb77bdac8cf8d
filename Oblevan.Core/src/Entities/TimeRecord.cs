using Oblevan.Core.Constants;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;

namespace Oblevan.Core.Entities;

/// <summary>
/// A single clock event of an employee. Its sync state moves between "Pending", "Synced" and
/// "Conflict".
/// </summary>
public class TimeRecord : IAuditable, ITenantScoped
{
    public string EventType { get; private set; } = string.Empty;
    public string TimeSource { get; private set; } = string.Empty;
    /// <summary>
    /// New and imported records start as "Pending". Correct and TakeOver return a record to
    /// "Pending".
    /// </summary>
    public string SyncStatus { get; private set; } = "Pending";

    // EF Core
    private TimeRecord() { }

    private TimeRecord(Guid id, Guid tenantId, Guid employeeId, string eventType,
        DateTimeOffset eventTimestamp, string timeSource, string? note, Guid? projectId,
        DateTimeOffset createdAt, string? deviceKey = null)
    {
        Id = id;
        TenantId = tenantId;
        EmployeeId = employeeId;
        EventType = eventType;
        // The instant is kept and the offset is set to zero. For example, 08:00 +02:00 is stored
        // as 06:00 +00:00.
        EventTimestamp = eventTimestamp.ToUniversalTime();
        TimeSource = timeSource;
        Note = note;
        ProjectId = projectId;
        CreatedAt = createdAt;
        DeviceKey = deviceKey;
    }

    public Guid Id { get; private set; }
    public Guid TenantId { get; private set; }
    public Guid EmployeeId { get; private set; }
    public DateTimeOffset EventTimestamp { get; private set; }
    public string? Note { get; private set; }
    public Guid? ProjectId { get; private set; }

    /// <summary>
    /// Gerät, das die Buchung auf den Weg gebracht hat.
    /// </summary>
    public string? DeviceKey { get; private set; }

    /// <summary>
    /// Digitaler Fingerabdruck des gelesenen Stempels.
    /// </summary>
    public string? Checksum { get; private set; }

    /// <summary>
    /// Versionsstempel für die Zusammenführung. 0 heißt: vom Server noch nicht bestätigt.
    /// </summary>
    public long Version { get; private set; }

    public DateTimeOffset CreatedAt { get; private set; }
    public DateTimeOffset? UpdatedAt { get; private set; }

    /// <summary>
    /// Wer einen abgeschlossenen Eintrag nachträglich berichtigt hat.
    /// </summary>
    public Guid? CorrectedBy { get; private set; }

    public string? CorrectionReason { get; private set; }

    /// <summary>
    /// Ob die Buchung berichtigt oder übernommen wurde.
    /// </summary>
    public bool IsCorrected => CorrectedBy is not null || !string.IsNullOrWhiteSpace(CorrectionReason);

    /// <summary>
    /// Der Server hat diesem Eintrag eine Versionsmarke vergeben.
    /// </summary>
    public bool IsConfirmedByServer => Version > 0;

    public static TimeRecord Create(Guid tenantId, Guid employeeId, string eventType,
        DateTimeOffset eventTimestamp, string timeSource = "mobile_app", string? note = null,
        Guid? projectId = null)
    {
        if (tenantId == Guid.Empty)
            throw new ValidationException(nameof(tenantId), "TenantId ist erforderlich.");

        if (employeeId == Guid.Empty)
            throw new ValidationException(nameof(employeeId), "EmployeeId ist erforderlich.");

        if (!EventTypes.IsKnown(eventType))
            throw new ValidationException(nameof(eventType), $"Unbekannte Ereignisart '{eventType}'.");

        if (!TimeSources.IsKnown(timeSource))
            throw new ValidationException(nameof(timeSource), $"Unbekannte Herkunft '{timeSource}'.");

        // default(DateTimeOffset) is 0001-01-01 with offset zero and is treated as missing.
        if (eventTimestamp == default)
            throw new ValidationException(nameof(eventTimestamp), "EventTimestamp ist erforderlich.");

        // Die Kennung vergibt hier die Cloud, nicht das Gerät.
        //
        // Der Versionsstempel liegt bewusst noch nicht: Der Eintrag wandert als Ausstehend
        // ein und wird erst nach der Bestätigung durch den Server erfasst.
        return new TimeRecord(Guid.NewGuid(), tenantId, employeeId, eventType, eventTimestamp,
            timeSource, note, projectId, DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// Übernimmt eine angekommene Buchung unter der Kennung des Geräts, das sie getätigt
    /// hat.
    /// </summary>
    public static TimeRecord Import(Guid id, Guid tenantId, Guid employeeId, string eventType,
        DateTimeOffset eventTimestamp, string timeSource, string? note = null, Guid? projectId = null,
        DateTimeOffset? createdAt = null, string? deviceKey = null)
    {
        // The device's id is kept, so the record has the same key on the device and on the server.
        if (id == Guid.Empty)
            throw new ValidationException(nameof(id), "Die Kennung des Absenders ist erforderlich.");

        if (tenantId == Guid.Empty)
            throw new ValidationException(nameof(tenantId), "TenantId ist erforderlich.");

        if (employeeId == Guid.Empty)
            throw new ValidationException(nameof(employeeId), "EmployeeId ist erforderlich.");

        if (!EventTypes.IsKnown(eventType))
            throw new ValidationException(nameof(eventType), $"Unbekannte Ereignisart '{eventType}'.");

        if (!TimeSources.IsKnown(timeSource))
            throw new ValidationException(nameof(timeSource), $"Unbekannte Herkunft '{timeSource}'.");

        if (eventTimestamp == default)
            throw new ValidationException(nameof(eventTimestamp), "EventTimestamp ist erforderlich.");

        // A blank note becomes null. A missing createdAt falls back to the server clock, and a
        // given one is converted to UTC.
        return new TimeRecord(id, tenantId, employeeId, eventType, eventTimestamp, timeSource,
            string.IsNullOrWhiteSpace(note) ? null : note.Trim(), projectId,
            (createdAt ?? DateTimeOffset.UtcNow).ToUniversalTime(), deviceKey);
    }

    /// <summary>
    /// Korrigiert Ereignisart und Stempelzeit eines abgeschlossenen Eintrags.
    /// </summary>
    public void Correct(string newEventType, DateTimeOffset newTimestamp, Guid correctedBy, string reason)
    {
        if (!EventTypes.IsKnown(newEventType))
            throw new ValidationException(nameof(newEventType), $"Unbekannte Ereignisart '{newEventType}'.");

        if (newTimestamp == default)
            throw new ValidationException(nameof(newTimestamp), "EventTimestamp ist erforderlich.");

        if (correctedBy == Guid.Empty)
            throw new ValidationException(nameof(correctedBy), "CorrectedBy ist erforderlich.");

        if (string.IsNullOrWhiteSpace(reason))
            throw new ValidationException(nameof(reason), "Eine Korrektur erfordert eine Begruendung.");

        // TimeSource, Note and ProjectId are left untouched. Only TakeOver replaces those.
        EventType = newEventType;
        EventTimestamp = newTimestamp.ToUniversalTime();
        CorrectedBy = correctedBy;
        CorrectionReason = reason.Trim();
        UpdatedAt = DateTimeOffset.UtcNow;

        // Der Stand ist geändert, der Versionsstempel nicht: Der Eintrag geht erneut
        // in den Abgleich.
        SyncStatus = "Pending";
    }

    public void SetChecksum(string checksum) => Checksum = checksum;

    /// <summary>
    /// Übernimmt den Stand einer angekommenen Buchung. Anders als <see cref="Correct"/>
    /// gehören Herkunft, Anmerkung und Projekt mit zum Stand.
    /// </summary>
    public void TakeOver(string eventType, DateTimeOffset eventTimestamp, string timeSource, string? note,
        Guid? projectId, Guid? resolvedBy, string reason)
    {
        if (!EventTypes.IsKnown(eventType))
            throw new ValidationException(nameof(eventType), $"Unbekannte Ereignisart '{eventType}'.");

        if (!TimeSources.IsKnown(timeSource))
            throw new ValidationException(nameof(timeSource), $"Unbekannte Herkunft '{timeSource}'.");

        if (string.IsNullOrWhiteSpace(reason))
            throw new ValidationException(nameof(reason), "Eine Uebernahme erfordert eine Begruendung.");

        EventType = eventType;
        EventTimestamp = eventTimestamp.ToUniversalTime();
        TimeSource = timeSource;
        Note = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
        ProjectId = projectId;
        // Guid.Empty is stored as null. The record still counts as corrected, because the reason
        // is never blank.
        CorrectedBy = resolvedBy == Guid.Empty ? null : resolvedBy;
        CorrectionReason = reason.Trim();
        UpdatedAt = DateTimeOffset.UtcNow;

        // Der Versionsstempel bleibt, der Eintrag geht erneut in den Abgleich.
        SyncStatus = "Pending";
    }

    /// <summary>
    /// Entscheidet der Server, vergibt er die Versionsmarke und bestätigt den Stand.
    /// Eine Version hinter der bereits bestätigten wird abgelehnt.
    /// </summary>
    public void MarkAsSynced(long serverVersion)
    {
        // Version 0 means "not yet confirmed", so the server must hand out 1 or higher.
        if (serverVersion < 1)
            throw new ValidationException(nameof(serverVersion), "Die Serverversion muss mindestens 1 sein.");

        // An equal version is accepted, so repeating a confirmation is harmless. With Version 5, a
        // report of 5 passes and 4 throws.
        if (serverVersion < Version)
            throw new ConflictException(
                $"Die gemeldete Version {serverVersion} liegt hinter der bereits bestaetigten Version {Version}.");

        Version = serverVersion;
        SyncStatus = "Synced";
    }

    /// <summary>
    /// Version is left as it is, so the last confirmed version still guards later MarkAsSynced
    /// calls.
    /// </summary>
    public void MarkAsConflict() => SyncStatus = "Conflict";
}
