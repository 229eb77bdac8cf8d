using Oblevan.Core.Constants;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;

namespace Oblevan.Core.Entities;

/// <summary>
/// Ein Synchronisationskonflikt, der beim Abgleich festgehalten wird und offen bleibt,
/// bis er entschieden oder verworfen ist.
/// </summary>
public class SyncConflict : IAuditable, ITenantScoped
{
    /// <summary>Entitätstyp eines Konflikts, dessen Ursprung eine Buchung der Zeiterfassung ist.</summary>
    public const string TimeRecord = nameof(TimeRecord);

    /// <summary>
    /// Open always sets this to TimeRecord, whatever the source.
    /// </summary>
    public string EntityType { get; private set; } = string.Empty;
    public string Kind { get; private set; } = string.Empty;
    /// <summary>
    /// Only "Open", "Resolved" and "Discarded" are written. Both transitions start from "Open" and
    /// cannot be reversed.
    /// </summary>
    public string Status { get; private set; } = "Open";
    public string Message { get; private set; } = string.Empty;

    // EF Core
    private SyncConflict() { }

    private SyncConflict(
        Guid id, Guid tenantId, string entityType, Guid entityId, string kind, string message,
        string? deviceKey, string? localValues, string? remoteValues, long localVersion, long remoteVersion,
        DateTimeOffset createdAt)
    {
        Id = id;
        TenantId = tenantId;
        EntityType = entityType;
        EntityId = entityId;
        Kind = kind;
        Status = "Open";
        Message = message;
        DeviceKey = deviceKey;
        LocalValues = localValues;
        RemoteValues = remoteValues;
        LocalVersion = localVersion;
        RemoteVersion = remoteVersion;
        CreatedAt = createdAt;
    }

    public Guid Id { get; private set; }
    public Guid TenantId { get; private set; }

    /// <summary>
    /// Kennung des Ursprungseintrags, nicht der Tenant.
    /// </summary>
    public Guid EntityId { get; private set; }
    public string? DeviceKey { get; private set; }
    public string? LocalValues { get; private set; }
    public string? RemoteValues { get; private set; }
    public long LocalVersion { get; private set; }
    public long RemoteVersion { get; private set; }
    public DateTimeOffset CreatedAt { get; private set; }
    public DateTimeOffset? ResolvedAt { get; private set; }
    public Guid? ResolvedBy { get; private set; }
    public string? Resolution { get; private set; }
    public string? Reason { get; private set; }
    public DateTimeOffset? UpdatedAt { get; private set; }

    /// <summary>
    /// Noch offen: Der Status ist der einzige Lebenszeiger des Vorgangs, und einen
    /// entschiedenen Konflikt zu entscheiden geht nicht mehr.
    /// </summary>
    public bool IsOpen => string.Equals(Status, "Open", StringComparison.Ordinal);

    /// <param name="entityId">
    /// Kennung des betroffenen Geschehens, also des Eintrags, nicht des Tenants. Beide sind
    /// Guid, ohne auf den ersten Blick verschieden zu sein, die Reihenfolge leitet die Signatur
    /// her und der <see cref="TenantId"/> hängt <i>einmal</i> oben davor.
    /// </param>
    public static SyncConflict Open(
        Guid tenantId, Guid entityId, string kind, string message,
        string? deviceKey = null, string? localValues = null, string? remoteValues = null,
        long localVersion = 0, long remoteVersion = 0, DateTimeOffset? at = null)
    {
        if (tenantId == Guid.Empty)
            throw new ValidationException(nameof(tenantId), "TenantId ist erforderlich.");

        // The kind must be one of ConflictKinds. The message also names the rejected value, null
        // included.
        if (!ConflictKinds.IsKnown(kind))
            throw new ValidationException(nameof(kind), $"Unbekannte Konfliktart '{kind}'.");

        if (string.IsNullOrWhiteSpace(message))
            throw new ValidationException(nameof(message), "Eine Meldung ist erforderlich.");

        // The message is trimmed. Device key, value payloads and versions are stored as given. The
        // instant is kept, but its offset is set to zero.
        return new SyncConflict(Guid.NewGuid(), tenantId, TimeRecord, entityId, kind, message.Trim(),
            deviceKey, localValues, remoteValues, localVersion, remoteVersion,
            (at ?? DateTimeOffset.UtcNow).ToUniversalTime());
    }

    public void Resolve(string resolution, Guid? resolvedBy, string? reason = null,
        DateTimeOffset? at = null)
    {
        // A second Resolve or Discard throws instead of overwriting the first decision.
        if (!IsOpen)
            throw new ConflictException("Dieser Konflikt ist bereits entschieden.");

        // Status is checked before the strategy, so a decided conflict reports that it is decided,
        // not that the strategy is unknown.
        if (!ResolutionTypes.IsKnown(resolution))
            throw new ValidationException(nameof(resolution), $"Unbekannte Strategie '{resolution}'.");

        // This is computed once so that ResolvedAt and UpdatedAt are identical.
        var decidedAt = (at ?? DateTimeOffset.UtcNow).ToUniversalTime();

        Status = "Resolved";
        Resolution = resolution;
        // Guid.Empty counts as no resolver and is stored as null.
        ResolvedBy = resolvedBy == Guid.Empty ? null : resolvedBy;
        Reason = string.IsNullOrWhiteSpace(reason) ? null : reason.Trim();
        ResolvedAt = decidedAt;
        UpdatedAt = decidedAt;
    }

    /// <summary>
    /// Discarding leaves Resolution null. Apart from Status, this is what separates it from a
    /// resolved conflict.
    /// </summary>
    public void Discard(Guid? resolvedBy, string? reason = null, DateTimeOffset? at = null)
    {
        if (!IsOpen)
            throw new ConflictException("Dieser Konflikt ist bereits entschieden.");

        var decidedAt = (at ?? DateTimeOffset.UtcNow).ToUniversalTime();

        Status = "Discarded";
        ResolvedBy = resolvedBy == Guid.Empty ? null : resolvedBy;
        Reason = string.IsNullOrWhiteSpace(reason) ? null : reason.Trim();
        ResolvedAt = decidedAt;
        UpdatedAt = decidedAt;
    }
}
