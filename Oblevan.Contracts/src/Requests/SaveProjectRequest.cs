namespace Oblevan.Contracts.Requests;

/// <summary>Anlage/Aktualisierung eines Projekts.</summary>
public sealed record SaveProjectRequest(string Name, string? Code, Guid? CustomerId);
