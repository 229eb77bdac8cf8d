using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>
///     Wer fremde Zeiten sehen und ändern darf.
/// </summary>
public static class VisibilityScopes
{
    /// <summary>Nur die eigenen.</summary>
    public const string Own = "Own";

    /// <summary>Die eigenen und die des eigenen Teams.</summary>
    public const string Team = "Team";

    /// <summary>Der ganze Betrieb.</summary>
    public const string Company = "Company";

    /// <summary>Jede bekannte Ausdehnung.</summary>
    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        new[] { Own, Team, Company }, StringComparer.Ordinal);

    /// <summary>Ob der Wert eine ist.</summary>
    public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
