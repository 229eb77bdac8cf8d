namespace Oblevan.Contracts.Requests;

/// <summary>Erneuert die Sitzung anhand eines Refresh-Tokens.</summary>
public sealed record RefreshRequest(
    string RefreshToken
);
