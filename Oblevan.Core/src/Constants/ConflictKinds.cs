using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>Die Art eines Konflikts.</summary>
/// <remarks>
///     Abweichende Version, Überschneidung, fremde Zeit, Zeit in der Zukunft, Ende vor Beginn, überlange Dauer.
/// </remarks>
public static class ConflictKinds
{
    /// <summary>Die Gegenseite hat diese ID mit einem anderen Stand geschickt.</summary>
    public const string Version = "Version";

    /// <summary>Der Zeitraum liegt zum Teil auf einer bereits erfassten Zeit.</summary>
    public const string Overlap = "Overlap";

    /// <summary>Die Zeit gehört einer anderen Person.</summary>
    public const string Ownership = "Ownership";

    /// <summary>Die Zeit soll in der Zukunft liegen.</summary>
    public const string Future = "Future";

    /// <summary>Das Ende liegt vor dem Beginn.</summary>
    public const string Order = "Order";

    /// <summary>Die Zeit ist länger als vierundzwanzig Stunden.</summary>
    public const string Duration = "Duration";

    /// <summary>Jede bekannte Art.</summary>
    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        [Version, Overlap, Ownership, Future, Order, Duration], StringComparer.Ordinal);

    /// <summary>Ob der Wert eine ist.</summary>
    public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}

/// <summary>Wo ein Konflikt steht.</summary>
public static class ConflictStatuses
{
    /// <summary>Noch zu entscheiden.</summary>
    public const string Open = "Open";

    /// <summary>Ausgeglichen.</summary>
    public const string Resolved = "Resolved";

    /// <summary>Verworfen.</summary>
    public const string Discarded = "Discarded";

    /// <summary>Jeder bekannte Zustand.</summary>
    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        [Open, Resolved, Discarded], StringComparer.Ordinal);

    /// <summary>Ob der Wert einer ist.</summary>
    public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
