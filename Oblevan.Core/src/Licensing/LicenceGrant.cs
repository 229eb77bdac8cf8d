/*
 * Describes what a licence grants: an edition, an optional seat cap, optional validity and
 * maintenance ends, and an optional installation binding. A null Seats means unlimited and a null
 * ValidUntil means perpetual. The query methods test a moment or an installation against the
 * grant. EnsureValid checks edition, seats, maintenance and installation in that order and throws
 * a ValidationException naming the first failing field.
 */
using Oblevan.Core.Constants;
using Oblevan.Core.Exceptions;

namespace Oblevan.Core.Licensing;

public sealed record LicenceGrant(
    string Edition,
    int? Seats,
    DateTimeOffset? ValidUntil,
    DateTimeOffset? MaintenanceUntil,
    string? Installation = null)
{
    public const int MaximumSeats = 100_000;
    public const int MaximumInstallationLength = 64;

    public bool IsPerpetual => ValidUntil is null;
    public bool IsUnlimited => Seats is null;

    /// <summary>
    /// A perpetual grant covers every moment; otherwise a 30-day grace applies, so a grant valid
    /// until day 0 still covers day 30 inclusive.
    /// </summary>
    public bool Covers(DateTimeOffset at) =>
        ValidUntil is not { } until || at <= until.AddDays(30);

    /// <summary>
    /// Without a maintenance date nothing is covered, and there is no grace period here.
    /// </summary>
    public bool CoversMaintenance(DateTimeOffset at) =>
        MaintenanceUntil is { } until && at <= until;

    /// <summary>
    /// A blank binding fits any installation, even null; a set binding needs a case-insensitive
    /// match.
    /// </summary>
    public bool FitsInstallation(string? installation) =>
        string.IsNullOrWhiteSpace(Installation)
        || string.Equals(Installation, installation, StringComparison.OrdinalIgnoreCase);

    public void EnsureValid()
    {
        if (!Editions.IsKnown(Edition))
        {
            throw new ValidationException("edition", $"Unbekannte Edition '{Edition}'.");
        }

        if (Seats is { } seats && (seats < 1 || seats > MaximumSeats))
        {
            throw new ValidationException("seats", $"Die Platzzahl liegt zwischen 1 und {MaximumSeats} (oder bleibt leer fuer unbegrenzt).");
        }

        // Only compared when both dates are set, so a perpetual grant accepts any maintenance end.
        if (MaintenanceUntil is { } maintenance && ValidUntil is { } validUntil && maintenance > validUntil)
        {
            throw new ValidationException("maintenanceUntil", "Die Wartung kann nicht laenger laufen als die Zusage selbst.");
        }

        if (Installation is { Length: > MaximumInstallationLength })
        {
            throw new ValidationException("installation", $"Die Installationskennung hat hoechstens {MaximumInstallationLength} Zeichen.");
        }
    }
}
