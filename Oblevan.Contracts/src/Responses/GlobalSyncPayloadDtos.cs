namespace Oblevan.Contracts.Responses;

/// <summary>
/// Result of a single entry in a sync push. The outcome is carried in its
/// string form (e.g. <c>"applied"</c> / <c>"conflict"</c> / <c>"rejected"</c>),
/// together with the entry's kind, a message, the resulting version and the
/// checksum.
/// </summary>
public sealed record SyncEntryResult(
    Guid Id,
    string Outcome,
    string Kind,
    string Message,
    long Version,
    string Checksum);

/// <summary>
/// A conflict row: its identity (<c>Id</c>), its subject (<c>EntityType</c> /
/// <c>EntityId</c>), its kind and status, the human-readable message, the
/// device-key that owns the local version, the payload values and versions on
/// either side, and when it was created.
/// </summary>
public sealed record ConflictDto(
    Guid Id,
    string EntityType,
    Guid EntityId,
    string Kind,
    string Status,
    string Message,
    string DeviceKey,
    string LocalValues,
    string RemoteValues,
    long LocalVersion,
    long RemoteVersion,
    DateTimeOffset CreatedAt)
{
    /// <summary>Resolution chosen when the row was resolved; null for an open row.</summary>
    public string? Resolution { get; init; }

    /// <summary>Human-readable reason for the resolution; null for an open row.</summary>
    public string? Reason { get; init; }

    /// <summary>When the row was resolved; null while the row is still open.</summary>
    public DateTimeOffset? ResolvedAt { get; init; }
}

/// <summary>
/// Wire shape of a single Zeiterfassung row. It carries no domain invariants
/// and passes the row's <c>SyncStatus</c> and <c>Checksum</c> through as they
/// are.
///
/// <see cref="ProjectId"/> is the project's Guid, <see cref="ProjectName"/> its
/// human-readable name; <c>ProjectName</c> is null when the row carries no
/// project. <see cref="EmployeeName"/> names the employee behind
/// <see cref="EmployeeId"/>.
/// </summary>
public sealed record TimeRecordDto(
    Guid Id,
    Guid EmployeeId,
    string EmployeeName,
    string EventType,
    DateTimeOffset EventTimestamp,
    string TimeSource,
    string Note,
    Guid? ProjectId,
    string? ProjectName,
    string SyncStatus,
    long Version,
    string Checksum,
    bool IsCorrected,
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt);
