namespace Oblevan.Contracts.Requests;

/// <summary>
/// Registrierung eines Geräts zum Mandanten (Geräte-Bindung).
/// </summary>
public sealed record BindDeviceRequest(
    string DeviceKey,
    string Name,
    string? Platform,
    DateTimeOffset? OwnedFrom,
    Guid? EmployeeId = null);

/// <summary>Eigentum eines Geräts freigeben (Abmelden).</summary>
public sealed record UnbindDeviceRequest(string? Reason);

/// <summary>
/// Übernahme eines Geräts samt Anzahl der übernommenen Datensätze und Minuten.
/// </summary>
public sealed record HandoverDeviceRequest(
    string DeviceKey,
    string Name,
    string? Platform,
    int TakenOverRecords,
    long TakenOverMinutes,
    Guid? EmployeeId = null);
