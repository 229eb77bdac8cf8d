namespace Oblevan.Contracts.Requests;

/// <summary>Request to correct a time record.</summary>
public sealed record CorrectRecordRequest(
    string EventType,
    DateTimeOffset EventTimestamp,
    string Reason);
