using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>
///     Was eine Zugangsstufe über die feste Rolle hinaus sehen oder herausgeben darf.
/// </summary>
public static class Permissions
{
    /// <summary>Beträge sehen.</summary>
    public const string ViewAmounts = "ViewAmounts";

    /// <summary>Finanzdaten exportieren.</summary>
    public const string ExportFinancial = "ExportFinancial";

    /// <summary>Jede bekannte Berechtigung.</summary>
    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        [ViewAmounts, ExportFinancial],
        StringComparer.Ordinal);

    /// <summary>Ob der Wert eine bekannte Berechtigung ist.</summary>
    public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
