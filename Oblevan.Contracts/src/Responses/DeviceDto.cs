/*
 * Immutable response record for a device: its key, platform, ownership period (end may be null),
 * optional last sync time, and counts of taken-over records and minutes.
 */
using System;

namespace Oblevan.Contracts.Responses;

public sealed record DeviceDto(
    Guid Id,
    string DeviceKey,
    string Name,
    string Platform,
    bool IsActive,
    DateTimeOffset OwnedFrom,
    DateTimeOffset? OwnedTo,
    DateTimeOffset? LastSyncAt,
    int TakenOverRecords,
    long TakenOverMinutes);
