namespace Oblevan.Contracts.Responses;

/// <summary>A project that entries can be attributed to.</summary>
public sealed record ProjectDto(Guid Id, string Name, string? Code, Guid? CustomerId, bool IsActive);
