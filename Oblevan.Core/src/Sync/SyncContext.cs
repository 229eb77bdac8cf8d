using Oblevan.Core.Entities;

namespace Oblevan.Core.Sync;

/// <summary>
/// Alles, was eine Merge-Entscheidung braucht - und nichts anderes.
/// </summary>
/// <remarks>
/// Zeit, Datenstand und Organisationsbestand sind hier Daten und kommen nicht aus der
/// Umgebung. Dadurch ist die Serveranwendung genauso testbar wie das Geraet.
/// </remarks>
public sealed record SyncContext(
    Device Device,
    IReadOnlyList<TimeRecord> Existing,
    IReadOnlyCollection<Guid> KnownEmployees,
    IReadOnlyCollection<Guid> KnownProjects,
    DateTimeOffset Now,
    TimeSpan? FutureTolerance = null,
    TimeSpan? MaxInterval = null);
