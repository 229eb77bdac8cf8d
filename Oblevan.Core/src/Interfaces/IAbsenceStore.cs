using Oblevan.Core.Entities;

namespace Oblevan.Core.Interfaces;

/// <summary>
///     <b>Der Speicher der Abwesenheiten</b>, neben dem der Zeiten (<see cref="ITimeRecordStore" />).
/// </summary>
public interface IAbsenceStore
{
    /// <summary>
    ///     Die Abwesenheiten, wahlweise einer Person und eines Zeitraums.
    /// </summary>
    Task<IReadOnlyList<Absence>> ListAsync(Guid? employeeId = null, DateOnly? first = null,
        DateOnly? last = null, CancellationToken cancellationToken = default);

    /// <summary>Eine Abwesenheit.</summary>
    Task<Absence?> FindAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Trägt eine Abwesenheit vor.</summary>
    void Add(Absence absence);

    /// <summary>Sichert die Änderungen.</summary>
    Task SaveChangesAsync(CancellationToken cancellationToken = default);
}
