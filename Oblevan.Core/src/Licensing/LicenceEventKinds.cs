using System.Collections.Frozen;

namespace Oblevan.Core.Licensing;

/// <summary>
/// Vokabel der Verlaufsmeldungen zur Lizenz.
/// </summary>
public static class LicenceEventKinds
{
    /// <summary>Lizenz ausgestellt.</summary>
    public const string Issued = "issued";

    /// <summary>Lizenz angefragt.</summary>
    public const string Requested = "requested";

    /// <summary>Lizenz ausgesetzt.</summary>
    public const string Suspended = "suspended";

    /// <summary>Lizenz wieder freigegeben.</summary>
    public const string Resumed = "resumed";

    /// <summary>
    /// Ordinal comparison: "Issued" with a capital is not a known kind.
    /// </summary>
    public static FrozenSet<string> All { get; } = FrozenSet.Create(StringComparer.Ordinal,
        Issued, Requested, Suspended, Resumed);

    /// <summary>
    /// Null gives false.
    /// </summary>
    public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
