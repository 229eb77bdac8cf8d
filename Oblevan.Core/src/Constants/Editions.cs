using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>Die vier Ausbaustufen.</summary>
public static class Editions
{
    /// <summary>Solo – für eine Person.</summary>
    public const string Solo = "Solo";

    /// <summary>Team – für kleine Teams.</summary>
    public const string Team = "Team";

    /// <summary>Business – für Betriebe.</summary>
    public const string Business = "Business";

    /// <summary>Enterprise – für Organisationen.</summary>
    public const string Enterprise = "Enterprise";

    /// <summary>Die Stufe ohne Eintrag; die einfachste.</summary>
    public const string Default = Solo;

    /// <summary>Alle bekannten Stufen.</summary>
    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        new[] { Solo, Team, Business, Enterprise }, StringComparer.Ordinal);

    /// <summary>
    ///     Die Stufen in aufsteigender Rangfolge; der Rang ist die Stelle in der Liste: Solo 0, Team 1, Business 2,
    ///     Enterprise 3.
    /// </summary>
    public static IReadOnlyList<string> Ladder { get; } = [Solo, Team, Business, Enterprise];

    /// <summary>Ob der Wert eine bekannte Stufe ist.</summary>
    public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
