using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>Woher ein Ortsmerkmal stammt.</summary>
public static class SiteSignalOrigins
{
    /// <summary>Von Hand angelegt.</summary>
    public const string Manual = "manual";

    /// <summary>Beim Stempeln erkannt.</summary>
    public const string Learned = "learned";

    /// <summary>Jede bekannte Herkunft.</summary>
    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        [Manual, Learned], StringComparer.Ordinal);

    /// <summary>Ob der Wert einer ist.</summary>
    public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
