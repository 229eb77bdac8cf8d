/*
 * Closed set of licence states, active or suspended; IsKnown matches ordinal and case-sensitive
 * and returns false for null.
 */
using System.Collections.Frozen;

namespace Oblevan.Core.Licensing;

public static class LicenceStates
{
    public const string Active = "active";
    public const string Suspended = "suspended";

    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        [Active, Suspended],
        StringComparer.Ordinal);

    public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
