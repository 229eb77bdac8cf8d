using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>Was ein Konflikt zuletzt bewirkt hat.</summary>
/// <remarks>
///     Server gewinnt, Client gewinnt, neuester Stand, Zusammenführen, manuelle Fassung – und <c>Discard</c>, das
///     Verwerfen ohne Entscheidung.
/// </remarks>
public static class ResolutionTypes
{
    /// <summary>Die eigene Fassung gilt.</summary>
    public const string ServerWins = "ServerWins";

    /// <summary>Die angebotene Fassung gilt.</summary>
    public const string ClientWins = "ClientWins";

    /// <summary>Der neuere Stand gilt.</summary>
    public const string LastWriteWins = "LastWriteWins";

    /// <summary>Die eigene Fassung bleibt, die eingehende wird als eigener Eintrag aufbewahrt.</summary>
    public const string Merge = "Merge";

    /// <summary>Die zusammengestellte Fassung gilt.</summary>
    public const string Manual = "Manual";

    /// <summary>Ohne Entscheidung verworfen.</summary>
    public const string Discard = "Discard";

    /// <summary>Jede bekannte Art.</summary>
    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        [ServerWins, ClientWins, LastWriteWins, Merge, Manual, Discard], StringComparer.Ordinal);

    /// <summary>Ob der Wert eine ist.</summary>
    public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
