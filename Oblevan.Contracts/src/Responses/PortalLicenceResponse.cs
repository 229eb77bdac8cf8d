namespace Oblevan.Contracts.Responses;

/// <summary>
/// One licence, one entry in the portal's licence list.
///
/// The <see cref="OpenRequestKind"/> and <see cref="OpenRequestAt"/> pair is the kind and
/// time of the licence's open request, or both null when there is none.
/// </summary>
public sealed record PortalLicenceResponse(
    Guid Id,
    string Edition,
    int? Seats,
    DateTimeOffset? ValidUntil,
    DateTimeOffset? MaintenanceUntil,
    string? Installation,
    string State,
    DateTimeOffset IssuedAt,
    DateTimeOffset? SuspendedAt,
    string Description,
    string? OpenRequestKind = null,
    DateTimeOffset? OpenRequestAt = null,
    DateTimeOffset? LastCheckedAt = null);
