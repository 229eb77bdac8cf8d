namespace Oblevan.Contracts.Requests;

/// <summary>Portal-Anmeldung.</summary>
public sealed record PortalLoginRequest(
    string Email,
    string Password
);
