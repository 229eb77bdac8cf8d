namespace Oblevan.Contracts.Requests;

/// <summary>Erfasst eine manuelle Zeitbuchung für einen Mitarbeiter.</summary>
public sealed record ManualTimeRecordRequest(
    Guid EmployeeId,
    DateTimeOffset EventTimestamp,
    string? Note, Guid? ProjectId
);
