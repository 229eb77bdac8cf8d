/*
 * Reads and stages absence records through one injected EF Core context. Reads query the Absences
 * set. Add only tracks a new entity, so nothing is written until SaveChangesAsync is called on the
 * same instance.
 */
namespace Oblevan.Infrastructure.Absences;

using Oblevan.Core.Entities;
using Oblevan.Core.Interfaces;
using Oblevan.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

/// <summary>
/// Der Speicher einer EF-Core-<see cref="AppDbContext"/>.
/// </summary>
public sealed class AbsenceStore : IAbsenceStore
{
    private readonly AppDbContext _context;

    /// <inheritdoc />
    public AbsenceStore(AppDbContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        _context = context;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<Absence>> ListAsync(
        Guid? employeeId = null, DateOnly? first = null, DateOnly? last = null,
        CancellationToken cancellationToken = default)
    {
        IQueryable<Absence> query = _context.Absences.AsQueryable();
        // The employee filter runs in the database and only applies when an id is passed; with
        // null, the absences of every employee are loaded.
        if (employeeId is { } person)
        {
            query = query.Where(absence => absence.EmployeeId == person);
        }

        // Der Zeitraum wird im Speicher geschnitten.
        var absences = await query.ToListAsync(cancellationToken);
        // An absence is kept when it overlaps the range, with both ends inclusive and a missing
        // bound left open. For days 10 to 20, one spanning 18 to 25 is kept and one spanning 1 to
        // 9 is dropped. Ties on the first day are ordered by creation time.
        return
        [
            .. absences
                .Where(absence => !first.HasValue || absence.LastDay >= first)
                .Where(absence => !last.HasValue || absence.FirstDay <= last)
                .OrderBy(absence => absence.FirstDay)
                .ThenBy(absence => absence.CreatedAt),
        ];
    }

    /// <inheritdoc />
    public Task<Absence?> FindAsync(
        Guid id, CancellationToken cancellationToken = default)
        => _context.Absences.FirstOrDefaultAsync(
            absence => absence.Id == id, cancellationToken);

    /// <inheritdoc />
    public void Add(Absence absence)
    {
        ArgumentNullException.ThrowIfNull(absence);
        _context.Absences.Add(absence);
    }

    /// <inheritdoc />
    public Task SaveChangesAsync(CancellationToken cancellationToken = default)
        => _context.SaveChangesAsync(cancellationToken);
}
