namespace Oblevan.Contracts.Responses;

/// <summary>
/// Result of a licence check: whether the licence is known, its state as a string,
/// when the check ran, and a description.
/// </summary>
public sealed record LicenceCheckResponse(
    bool   Known,
    string State,
    DateTimeOffset CheckedAt,
    string Description);
