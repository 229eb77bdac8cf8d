namespace Oblevan.Contracts.Responses;

/// <summary>
/// The portal account owner, for the portal's account view.
/// </summary>
public sealed record PortalAccountResponse(
    Guid Id,
    string Email,
    DateTimeOffset CreatedAt,
    DateTimeOffset? LastLoginAt);
