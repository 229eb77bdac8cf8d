namespace Oblevan.Contracts.Responses;

/// <summary>
/// One entry in a licence's history, with its kind, an optional detail and when it happened.
/// </summary>
public sealed record PortalLicenceEventResponse(Guid Id, string Kind, string? Detail, DateTimeOffset At);
