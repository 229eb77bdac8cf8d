namespace Oblevan.Contracts.Requests;

/// <summary>Anlage/Aktualisierung eines Kunden.</summary>
public sealed record SaveCustomerRequest(
    string Name,
    string Number,
    string? Email,
    string? Phone,
    string? Note);
