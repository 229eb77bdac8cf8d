namespace Oblevan.Core.Licensing;

/// <summary>
/// Auftrag für eine auszustellende Lizenz.
/// </summary>
public sealed record LicenceOrder(
    string Edition,
    int? Seats,
    DateTimeOffset IssuedAt,
    DateTimeOffset? ValidUntil = null,
    int MaintenanceMonths = 12,
    string? Installation = null);
