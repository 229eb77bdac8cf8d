namespace Oblevan.Contracts.Requests;

/// <summary>Portal-Passwortwechsel.</summary>
public sealed record PortalPasswordRequest(
    string CurrentPassword,
    string Password
);
