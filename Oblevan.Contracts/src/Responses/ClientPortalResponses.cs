namespace Oblevan.Contracts.Responses;

/// <summary>A licence request (trial or renewal) as shown in the client portal.</summary>
public sealed record PortalLicenceRequestResponse(
    Guid Id,
    string Email,
    Guid? LicenceId,
    string Kind,
    int? DesiredSeats,
    DateTimeOffset? DesiredUntil,
    string? Note,
    DateTimeOffset CreatedAt);

/// <summary>A published release in the portal's list of versions to download.</summary>
public sealed record PortalReleaseResponse(
    Guid Id,
    string Version,
    string FileName,
    long Size,
    string Sha256,
    string? Notes,
    DateTimeOffset PublishedAt);
