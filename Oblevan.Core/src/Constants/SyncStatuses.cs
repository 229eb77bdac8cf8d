using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>Wo eine Erfassung im Abgleich steht.</summary>
public static class SyncStatuses
{
    /// <summary>Wartet.</summary>
    public const string Pending = "Pending";

    /// <summary>Abgeglichen.</summary>
    public const string Synced = "Synced";

    /// <summary>Ein Konflikt steht offen.</summary>
    public const string Conflict = "Conflict";

    /// <summary>Es gibt einen Fehler.</summary>
    public const string Error = "Error";

    /// <summary>Jeder bekannte Zustand.</summary>
    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        [Pending, Synced, Conflict, Error], StringComparer.Ordinal);

    /// <summary>Ob der Wert eine ist.</summary>
    public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
