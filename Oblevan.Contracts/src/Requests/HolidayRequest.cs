namespace Oblevan.Contracts.Requests;

/// <param name="Day">Date of the holiday.</param>
/// <param name="Name">Human-readable name.</param>
public sealed record HolidayRequest(DateOnly Day, string Name);
