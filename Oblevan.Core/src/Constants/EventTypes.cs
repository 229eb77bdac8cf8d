using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>Was mit der Zeit vorging.</summary>
public static class EventTypes
{
    /// <summary>Die Arbeit beginnt.</summary>
    public const string ClockIn = "ClockIn";

    /// <summary>Die Arbeit endet.</summary>
    public const string ClockOut = "ClockOut";

    /// <summary>Eine Pause beginnt.</summary>
    public const string BreakStart = "BreakStart";

    /// <summary>Eine Pause endet.</summary>
    public const string BreakEnd = "BreakEnd";

    /// <summary>Ein Nachtrag.</summary>
    public const string Manual = "Manual";

    /// <summary>Jede bekannte Art.</summary>
    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        new[] { ClockIn, ClockOut, BreakStart, BreakEnd, Manual }, StringComparer.Ordinal);

    /// <summary>Ob der Wert eine ist.</summary>
    public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
