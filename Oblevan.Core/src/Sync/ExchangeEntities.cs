namespace Oblevan.Core.Sync;

using System;

/// <summary>
/// One employee as it crosses the device boundary.
/// </summary>
public sealed record ExchangeEmployee(
  Guid Id, string Name, string? Email, string Role, bool IsActive);

/// <summary>
/// One customer as it crosses the device boundary.
/// </summary>
public sealed record ExchangeCustomer(
  Guid Id, string Name, string Number, string Email, string Phone, bool IsActive);

/// <summary>
/// One project as it crosses the device boundary. <see cref="CustomerId"/> refers to a
/// customer in the same snapshot.
/// </summary>
public sealed record ExchangeProject(
  Guid Id, string Name, string Code, Guid? CustomerId, bool IsActive);

/// <summary>
/// One site signal as it crosses the device boundary. Whether it is inherited from the
/// customer or overridden on the project travels as data (<see cref="Origin"/>).
/// </summary>
public sealed record ExchangeSiteSignal(
  Guid Id,
  Guid ProjectId,
  string Kind,
  string? Ssid,
  string? Bssid,
  double? Latitude,
  double? Longitude,
  int? RadiusMeters,
  string Origin,
  bool IsActive);

/// <summary>
/// The period covered by a snapshot.
/// </summary>
public sealed record ExchangePeriod(DateTimeOffset? From, DateTimeOffset? To)
{
  /// <summary>An open period with neither bound set.</summary>
  public static ExchangePeriod None { get; } = new(null, null);

  /// <summary>
  /// Whether <paramref name="timestamp"/> falls inside this period. An open bound admits
  /// everything on its side. Comparisons run on the UTC instant, so a local time
  /// raised against a UTC snapshot is judged correctly.
  /// </summary>
  public bool Covers(DateTimeOffset timestamp)
  {
    // A fully open period admits every timestamp without converting anything.
    if (From == null && To == null)
    {
      return true;
    }

    var instant = timestamp.ToUniversalTime();
    // Both bounds are inclusive: an instant exactly equal to From or To is covered. For example,
    // 07:00Z against a From of 09:00+02:00 is the same instant and passes.
    if (From != null && instant < From.Value.ToUniversalTime())
    {
      return false;
    }
    // If From lies after To, no instant passes both checks, so such a period covers nothing.
    if (To != null && instant > To.Value.ToUniversalTime())
    {
      return false;
    }
    return true;
  }
}

/// <summary>What a snapshot holds, as counts the user can check against their own work.</summary>
public sealed record ExchangeSummary(
  int Employees, int Customers, int Projects, int TimeRecords, long Minutes);

/// <summary>
/// One absence as it crosses the device boundary, in the order of <c>Absence.Import</c>.
/// </summary>
public sealed record ExchangeAbsence(
  Guid Id,
  Guid EmployeeId,
  string Kind,
  DateOnly FirstDay,
  DateOnly LastDay,
  string? Note,
  string Status,
  Guid? DecidedBy,
  DateTimeOffset? DecidedAt,
  DateTimeOffset CreatedAt);
