namespace Oblevan.Contracts.Requests;

using Oblevan.Contracts.Responses;

/// <summary>Request to perform initial server setup.</summary>
public sealed record SetupRequest(
    string CompanyName,
    string OwnerName,
    string UserName,
    string Password,
    string Email);

/// <summary>Request to sync an offline mobile cache.</summary>
public sealed record SyncRequest(
    string DeviceKey,
    DateTimeOffset LastSyncTimestamp,
    IReadOnlyList<TimeRecordDto> Changes);

/// <summary>Request to resolve a sync conflict.</summary>
public sealed record ConflictResolutionRequest(
    string Resolution,
    string Reason);
