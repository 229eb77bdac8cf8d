namespace Oblevan.Contracts.Requests;

/// <summary>Legt einen Portal-Benutzer an.</summary>
public sealed record PortalRegisterRequest(
    string Email,
    string Password
);
