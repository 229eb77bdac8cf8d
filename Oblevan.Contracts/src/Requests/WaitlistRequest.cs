namespace Oblevan.Contracts.Requests;

/// <summary>Request to join the waitlist.</summary>
public sealed record WaitlistRequest(
    string Email,
    string Edition,
    bool Consent);
