using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>Wie eine eingehende Erfassung ausgegangen ist.</summary>
public static class SyncDecisions
{
    /// <summary>Aufgenommen.</summary>
    public const string Accepted = "Accepted";

    /// <summary>War schon da.</summary>
    public const string AlreadyKnown = "AlreadyKnown";

    /// <summary>Abgelehnt.</summary>
    public const string Rejected = "Rejected";

    /// <summary>Als Konflikt aufbewahrt.</summary>
    public const string Conflict = "Conflict";

    /// <summary>Jede bekannte Entscheidung.</summary>
    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        [Accepted, AlreadyKnown, Rejected, Conflict], StringComparer.Ordinal);

    /// <summary>Ob der Wert eine ist.</summary>
    public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
