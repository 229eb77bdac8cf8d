using Oblevan.Core.Entities;
using Oblevan.Core.Sync;

namespace Oblevan.Core.Interfaces;

/// <summary>
/// Tenant-scoped sync use cases: device registry and the change exchange (grundsynk).
/// </summary>
public interface ISyncService
{
    /// <summary>Lists the tenant's devices, optionally including deactivated ones.</summary>
    Task<IReadOnlyList<Device>> ListDevicesAsync(bool includeInactive, CancellationToken cancellationToken = default);

    /// <summary>Finds one device by its key, or <see langword="null"/> when unknown.</summary>
    Task<Device?> FindDeviceAsync(string deviceKey, CancellationToken cancellationToken = default);

    /// <summary>The device the signed-in account registered on this machine, or
    /// <see langword="null"/> when this profile has never set up syncing.</summary>
    Task<Device?> FindBoundDeviceAsync(CancellationToken cancellationToken = default);

    /// <summary>Registers a device, or renames/retypes an existing one when its key is already known.</summary>
    /// <remarks><paramref name="employeeId"/> optionally ties the device to a userhanteringen employee.
    /// It defaults to the employee the signed-in account is linked to, so a phone registered by an
    /// employee is owned by them; pass one explicitly only to attribute a device differently.</remarks>
    Task<Device> BindDeviceAsync(string deviceKey, string name, string platform,
        DateTimeOffset? ownedFrom = null, Guid? employeeId = null, CancellationToken cancellationToken = default);

    /// <summary>Permanently unbinds a device (GDPR). Fails while records are still attributed to it.</summary>
    Task<Device> UnbindDeviceAsync(Guid deviceId, string reason, CancellationToken cancellationToken = default);

    /// <summary>
    /// Bytbyte: the phone registers its own identity and may adopt the backend's pre-existing work as
    /// history. <paramref name="takenOverRecords"/> and <paramref name="takenOverMinutes"/> describe the
    /// protected work the backend held for this employee before the phone was bound.
    /// </summary>
    /// <remarks><paramref name="employeeId"/> optionally ties the device to a userhanteringen employee.
    /// It defaults to the employee the signed-in account is linked to, so the phone registered during a
    /// handover is owned by that employee; pass one explicitly only to attribute it differently.</remarks>
    Task<Device> HandoverDeviceAsync(string deviceKey, string name, string platform,
        int takenOverRecords, long takenOverMinutes, Guid? employeeId = null,
        CancellationToken cancellationToken = default);

    /// <summary>Applies a device's local changes. Rejected with <see cref="ConcurrencyException"/> for unknown devices.</summary>
    Task<SyncOutcome> ApplyAsync(Device device, IReadOnlyList<IncomingTimeRecord> changes,
        CancellationToken cancellationToken = default);

    /// <summary>The tenant's open conflicts, oldest first.</summary>
    Task<IReadOnlyList<SyncConflict>> ListConflictsAsync(bool includeResolved, CancellationToken cancellationToken = default);

    /// <summary>
    /// The open conflicts concerning any of the given records — to point a device at conflicts it
    /// caused itself, which it cannot discover from its own checkpoint (readme §3). A record's conflict
    /// row stays even after a later successful edit, so "stuck" can be asserted on observed fact.
    /// </summary>
    Task<IReadOnlyList<SyncConflict>> FindConflictsAsync(IReadOnlyCollection<Guid> entityIds,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Resolves a conflict — the only way out of <see cref="ConflictReason.Stuck"/>. Does not touch a
    /// record, so it bypasses the closed gate; the decision is audited with its <paramref name="reason"/>.
    /// </summary>
    Task<SyncConflict> ResolveConflictAsync(Guid conflictId, string resolution, string? reason = null,
        CancellationToken cancellationToken = default);

    /// <summary>Builds the package a device pulls, from its stored checkpoint.</summary>
    Task<ExchangePackage> BuildDevicePackageAsync(string deviceKey, CancellationToken cancellationToken = default);

    /// <summary>Applies a package a device pulled. Rejected with <see cref="ConcurrencyException"/>
    /// for a device that is not registered (readme §3).</summary>
    Task<SyncOutcome> ApplyPackageAsync(ExchangePackage package, CancellationToken cancellationToken = default);
}
