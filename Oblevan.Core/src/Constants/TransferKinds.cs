using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>Was ein Verbindungsschlüssel überträgt.</summary>
/// <remarks>
///     Ein Bestand weist sich mit seinem Schlüssel aus. Andere Arten
///     kommen dazu, sobald es andere gibt.
/// </remarks>
public static class TransferKinds
{
    /// <summary>Ein Schlüsselbestand für die Verbindung.</summary>
    public const string Key = "key";

    /// <summary>Jede bekannte Sorte.</summary>
    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        [Key], StringComparer.Ordinal);

    /// <summary>Ob der Wert eine ist.</summary>
    public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
