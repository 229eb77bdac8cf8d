using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>Was ein Audit-Eintrag sagt.</summary>
public static class AuditActions
{
    /// <summary>Neu angelegt.</summary>
    public const string Created = "Created";

    /// <summary>Geändert.</summary>
    public const string Updated = "Updated";

    /// <summary>Entfernt.</summary>
    public const string Deleted = "Deleted";

    /// <summary>Korrigiert.</summary>
    public const string Corrected = "Corrected";

    /// <summary>Ein Austausch ist erledigt.</summary>
    public const string Synced = "Synced";

    /// <summary>Ein Konflikt ist aufgelöst worden.</summary>
    public const string ConflictResolved = "ConflictResolved";

    /// <summary>Jede bekannte Aktion.</summary>
    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        [Created, Updated, Deleted, Corrected, Synced, ConflictResolved,
            LoginSucceeded, LoginFailed, AccessGranted, AccessDenied, Exported,
            LicenseActivated, Deactivated], StringComparer.Ordinal);

    /// <summary>Ob der Wert eine ist.</summary>
    public static bool IsKnown(string? value) => value is not null && All.Contains(value);

    /// <summary>Eine Anmeldung ist gelungen.</summary>
    public const string LoginSucceeded = "LoginSucceeded";

    /// <summary>Eine Anmeldung ist nicht gelungen.</summary>
    public const string LoginFailed = "LoginFailed";

    /// <summary>Ein Zugriff ist gewährt worden.</summary>
    public const string AccessGranted = "AccessGranted";

    /// <summary>Ein Zugriff ist verweigert worden.</summary>
    public const string AccessDenied = "AccessDenied";

    /// <summary>Daten haben das System verlassen – gezeigt, ausgedruckt, weitergegeben.</summary>
    public const string Exported = "Exported";

    /// <summary>Eine Lizenz ist aktiviert worden.</summary>
    public const string LicenseActivated = "LicenseActivated";

    /// <summary>Etwas ist deaktiviert worden.</summary>
    public const string Deactivated = "Deactivated";
}
