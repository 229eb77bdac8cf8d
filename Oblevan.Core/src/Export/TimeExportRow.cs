namespace Oblevan.Core.Export;

/// <summary>
/// Eine exportierte Zeile der Rohzeitdaten.
/// </summary>
/// <remarks>
/// Der Mitarbeiter- und Projektname stehen aufgelöst in der Zeile - nicht nur
/// die ID -, damit die exportierte Datei auch ohne die Stammdaten lesbar
/// bleibt. <see cref="ProjectId"/>/<see cref="Project"/> sind null/leer,
/// wenn kein Projekt zugeordnet ist.
/// </remarks>
public sealed record TimeExportRow(
    Guid Id,
    DateTimeOffset Timestamp,
    Guid EmployeeId,
    string Employee,
    Guid? ProjectId,
    string Project,
    string EventType,
    string TimeSource,
    string Note,
    string SyncStatus,
    long Version);
