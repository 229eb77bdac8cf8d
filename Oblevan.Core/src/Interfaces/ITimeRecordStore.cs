using Oblevan.Core.Entities;
using Oblevan.Core.Services;

namespace Oblevan.Core.Interfaces;

/// <summary>Tenant-scoped persistence for time records.</summary>
public interface ITimeRecordStore
{
    /// <summary>All records of an employee, including soft-deleted ones (sync visibility, §4.5.1).</summary>
    Task<IReadOnlyList<TimeRecord>> ListAsync(Guid employeeId, CancellationToken cancellationToken = default);

    /// <summary>Filtered, paginated query (frontend API, §5.2).</summary>
    Task<IReadOnlyList<TimeRecord>> ListAsync(TimeRecordQuery query, CancellationToken cancellationToken = default);

    /// <summary>
    /// Null when no record has this id in the current tenant.
    /// </summary>
    Task<TimeRecord?> FindAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Only staged; nothing is persisted until SaveChangesAsync runs.
    /// </summary>
    void Add(TimeRecord record);

    /// <summary>
    /// Staged like Add; written by the next SaveChangesAsync.
    /// </summary>
    void AddAuditEntry(AuditLogEntry entry);

    /// <summary>
    /// Persists pending changes. Closed-record edits and version conflicts surface as
    /// domain exceptions rather than raw database errors.
    /// </summary>
    Task SaveChangesAsync(CancellationToken cancellationToken = default);
}
