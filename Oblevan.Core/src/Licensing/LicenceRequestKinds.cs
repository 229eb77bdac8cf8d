/*
 * Fixed set of codes for request kinds, with a membership check.
 */
using System.Collections.Frozen;

namespace Oblevan.Core.Licensing;

/// Was zusaetzlich geliefert werden soll.
public static class LicenceRequestKinds
{
    public const string Seats = "seats";
    public const string Validity = "validity";
    public const string Binding = "binding";
    public const string Other = "other";

    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        [Seats, Validity, Binding, Other],
        StringComparer.Ordinal);

    /// <summary>
    /// Matching is ordinal and case-sensitive, so "Seats" is rejected, and null gives false.
    /// </summary>
    public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
