namespace Oblevan.Contracts.Requests;

/// <summary>Lizenz-Änderungsantrag aus dem Kunden-Portal.</summary>
public sealed record PortalLicenceChangeRequest(
    string Kind,
    int? Seats = null,
    DateOnly? Until = null,
    string? Note = null
);
