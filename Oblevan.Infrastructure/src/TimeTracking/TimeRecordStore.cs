/*
 * Reads and writes TimeRecord rows through one AppDbContext. Add and AddAuditEntry only stage
 * entities in the change tracker, and nothing reaches the database until SaveChangesAsync. Both
 * list methods return arrays sorted by Geordnet. Employee and project filters run in SQL, while
 * the time range is applied to the loaded rows.
 */
namespace Oblevan.Infrastructure.TimeTracking;

using Oblevan.Core.Entities;
using Oblevan.Core.Interfaces;
using Oblevan.Core.Services;
using Oblevan.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

/// <summary>
/// Der Speicher der Zeiterfassungen einer EF-Core-<see cref="AppDbContext"/>.
/// </summary>
public sealed class TimeRecordStore : ITimeRecordStore
{
    private readonly AppDbContext _context;

    /// <inheritdoc />
    public TimeRecordStore(AppDbContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        _context = context;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<TimeRecord>> ListAsync(
        Guid employeeId, CancellationToken cancellationToken = default)
        => Geordnet(await _context.TimeRecords
            .Where(record => record.EmployeeId == employeeId)
            .ToListAsync(cancellationToken));

    /// <inheritdoc />
    public async Task<IReadOnlyList<TimeRecord>> ListAsync(
        TimeRecordQuery query, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);
        IQueryable<TimeRecord> records = _context.TimeRecords.AsQueryable();
        // With both EmployeeId and ProjectId null, no Where is added and every time record is
        // loaded before the period is cut below.
        if (query.EmployeeId is { } person)
        {
            records = records.Where(record => record.EmployeeId == person);
        }

        if (query.ProjectId is { } projekt)
        {
            records = records.Where(record => record.ProjectId == projekt);
        }

        // Der Zeitraum wird im Speicher geschnitten, wie bei den Abwesenheiten: SQLite vergleicht
        // Zeitpunkte mit Versatz nicht.
        var geladen = await records.ToListAsync(cancellationToken);
        // Sorting happens after the cut. For two records both at 08:00, one created at 09:00 and
        // one at 09:05, the one created at 09:00 comes first. OrderBy is stable, so records equal
        // on both keys keep their load order.
        return Geordnet(geladen.Where(record => query.Covers(record.EventTimestamp)));
    }

    /// <inheritdoc />
    public Task<TimeRecord?> FindAsync(Guid id, CancellationToken cancellationToken = default)
        => _context.TimeRecords.FirstOrDefaultAsync(record => record.Id == id, cancellationToken);

    /// <inheritdoc />
    public void Add(TimeRecord record)
    {
        ArgumentNullException.ThrowIfNull(record);
        _context.TimeRecords.Add(record);
    }

    /// <inheritdoc />
    public void AddAuditEntry(AuditLogEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        // The entry is only staged here and is written by the next SaveChangesAsync, together with
        // any staged time records.
        _context.AuditLog.Add(entry);
    }

    /// <inheritdoc />
    public Task SaveChangesAsync(CancellationToken cancellationToken = default)
        => _context.SaveChangesAsync(cancellationToken);

    /// <summary>Nach Zeitpunkt, bei gleichem Zeitpunkt nach der Erfassung.</summary>
    private static TimeRecord[] Geordnet(IEnumerable<TimeRecord> records)
        => [.. records.OrderBy(record => record.EventTimestamp).ThenBy(record => record.CreatedAt)];
}
