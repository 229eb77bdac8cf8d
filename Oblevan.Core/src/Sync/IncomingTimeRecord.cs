using Oblevan.Core.Entities;

namespace Oblevan.Core.Sync;

/// <summary>
/// Ein Zeitereignis, so wie es von einem Zeiterfassungsgeraet uebertragen wird.
/// </summary>
/// <remarks>
/// Bewusst als eigener, flacher Typ modelliert - und nicht als
/// <see cref="TimeRecord"/> wiederverwendet. Ein Ereignis, das uns im Internet erreicht,
/// ist "rohe" Eingabe: in diesem Zustand gibt es die Invarianten von <c>TimeRecord</c>
/// nicht, weil sie uns nie geschuetzt haben. Als eigener Typ ist die Regel dem Compiler
/// sichtbar - ein Rohereignis kann nicht aus Versehen als bestaetigter Buchungssatz
/// behandelt werden. Erst wenn eine geprueft gemergte Quelle gefuehrt wird, entsteht
/// aus einem Rohereignis ein <c>TimeRecord</c> im Zustand Unsynchronized.
/// </remarks>
public sealed record IncomingTimeRecord(
    Guid Id,
    Guid EmployeeId,
    string EventType,
    DateTimeOffset EventTimestamp,
    string TimeSource,
    string? Note,
    Guid? ProjectId,
    long Version,
    string? Checksum,
    DateTimeOffset CreatedAt)
{
    /// <summary>Uebernimmt einen vorhandenen Buchungssatz als Eingabe (fuer Replikation).</summary>
    public static IncomingTimeRecord From(TimeRecord record)
    {
        // A null record is a programming error, so it throws rather than yielding a rejected
        // entry.
        ArgumentNullException.ThrowIfNull(record);

        // Version and Checksum are carried over here but not passed on by ToRecord. The engine
        // uses them only for the version message and the checksum check.
        return new IncomingTimeRecord(
            record.Id,
            record.EmployeeId,
            record.EventType,
            record.EventTimestamp,
            record.TimeSource,
            record.Note,
            record.ProjectId,
            record.Version,
            record.Checksum,
            record.CreatedAt);
    }

    /// <summary>
    /// Baut daraus einen Buchungssatz im Zustand Unsynchronized.
    /// </summary>
    public TimeRecord ToRecord(Guid tenantId, string? deviceKey = null) =>
        TimeRecord.Import(Id, tenantId, EmployeeId, EventType, EventTimestamp, TimeSource, Note, ProjectId,
            createdAt: CreatedAt, deviceKey: deviceKey);

    /// <summary>
    /// Ist dieses Ereignis identisch mit dem, was hier bereits gespeichert ist?
    /// </summary>
    /// <remarks>
    /// Nur die fachlichen Felder - nicht die Zustellweg-Metadaten (<c>DeviceKey</c>),
    /// die vom Eingang des Ereignisses selbst abhaengen und nie fuer einen Konflikt
    /// ausschlaggebend sein duerfen.
    /// </remarks>
    public bool Matches(TimeRecord record)
    {
        ArgumentNullException.ThrowIfNull(record);

        // Timestamps are compared in UTC, so one instant sent with a different offset still
        // matches. Strings compare ordinally, so case differences count as changed content.
        // Version, Checksum and CreatedAt are ignored, so a resend with another version but equal
        // content still matches.
        return Id == record.Id
            && EmployeeId == record.EmployeeId
            && string.Equals(EventType, record.EventType, StringComparison.Ordinal)
            && EventTimestamp.ToUniversalTime() == record.EventTimestamp.ToUniversalTime()
            && string.Equals(TimeSource, record.TimeSource, StringComparison.Ordinal)
            && string.Equals(Note, record.Note, StringComparison.Ordinal)
            && ProjectId == record.ProjectId;
    }
}
