/*
 * Closed set of request states, open or done; IsKnown matches ordinal and case-sensitive and
 * returns false for null.
 */
using System.Collections.Frozen;

namespace Oblevan.Core.Licensing;

public static class LicenceRequestStates
{
    public const string Open = "open";
    public const string Done = "done";

    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        [Open, Done],
        StringComparer.Ordinal);

    public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
