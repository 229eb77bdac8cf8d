/*
 * Maps each of four edition names to a fixed, case-sensitive set of feature names and answers
 * lookups against those sets. The tiers are cumulative: Team is Solo plus 18 names, Business is
 * Team plus 13, and Enterprise is Business plus 7, giving 6, 24, 37 and 44 features. An unknown or
 * null edition name resolves to an empty set, so queries on it answer false or empty instead of
 * throwing.
 */
using System.Collections.Frozen;

namespace Oblevan.Core.Licensing;

/// <summary>
/// Maschinenlesbare Funktions-Landkarte je Ausbaustufe.
/// </summary>
public static class EditionFeatures
{
    private static readonly FrozenSet<string> Solo = FrozenSet.Create(
        "TimeTracking",
        "LocalStorage",
        "PinLock",
        "ExportCsv",
        "ExportJson",
        "BasicReports"
    );

    /// <summary>
    /// This set is built from Solo, so Solo must stay declared above it. Static fields initialise
    /// in text order, and reordering them would pass null to Union and make the type initialiser
    /// fail. The same holds for Business and Enterprise below.
    /// </summary>
    private static readonly FrozenSet<string> Team = Solo
        .Union(
        [
            "AutoBreakDetection",
            "ActivityTags",
            "CustomerAssignment",
            "Corrections",
            "BiometricLock",
            "EncryptionAtRest",
            "CloudBackup",
            "ExportPdf",
            "ExportExcel",
            "FileImport",
            "Calendar",
            "AbsenceManagement",
            "TimeAccounts",
            "QrCheckIn",
            "GpsLocation",
            "Localization",
            "MultiUser",
            "WorkRules",
        ]
        ).ToFrozenSet(StringComparer.Ordinal);

    private static readonly FrozenSet<string> Business = Team
        .Union(
        [
            "ServerSync",
            "RealtimeSync",
            "AutoConflictResolution",
            "AdvancedReports",
            "Collaboration",
            "AccessControl",
            "NfcCheckIn",
            "Geofencing",
            "KioskMode",
            "TwoFactor",
            "DeviceBinding",
            "ApiAccess",
            "ShiftPlanning",
        ]
        ).ToFrozenSet(StringComparer.Ordinal);

    private static readonly FrozenSet<string> Enterprise = Business
        .Union(
        [
            "RfidCheckIn",
            "ExportDatev",
            "Webhooks",
            "SingleSignOn",
            "WhiteLabel",
            "MultiTenant",
            "MobileDeviceManagement",
        ]
        ).ToFrozenSet(StringComparer.Ordinal);

    /// <summary>
    /// Keys compare ordinally, so "team" or "Team " is unknown and FeaturesFor returns the empty
    /// set for it.
    /// </summary>
    private static readonly FrozenDictionary<string, FrozenSet<string>> ByEdition = new Dictionary<string, FrozenSet<string>>(StringComparer.Ordinal)
    {
        ["Solo"] = Solo,
        ["Team"] = Team,
        ["Business"] = Business,
        ["Enterprise"] = Enterprise,
    }.ToFrozenDictionary(StringComparer.Ordinal);

    /// <summary>Sagt, ob die benannte Funktion in der angegebenen Ausbaustufe enthalten ist.</summary>
    public static bool HasFeature(string edition, string feature) => feature is not null && FeaturesFor(edition).Contains(feature);

    /// <summary>Liefert alle Funktionen der Ausbaustufe; unbekannte Stufe liefert eine leere Menge.</summary>
    public static FrozenSet<string> FeaturesFor(string edition) => edition is not null && ByEdition.TryGetValue(edition, out var set) ? set : [];

    /// <summary>Nennt die kleinste Ausbaustufe, in der diese Funktion enthalten ist; kein Treffer liefert <c>null</c>.</summary>
    public static string? MinimumEdition(string feature)
    {
        if (feature is null)
        {
            return null;
        }

        // Returns the first entry of Editions.Ladder that contains the feature. Because the sets
        // are cumulative, that first entry is the smallest tier only if Ladder lists the tiers
        // from Solo upward. For example, "NfcCheckIn" is in neither Solo nor Team and is first
        // found in Business.
        foreach (var stufe in Oblevan.Core.Constants.Editions.Ladder)
        {
            if (HasFeature(stufe, feature))
            {
                return stufe;
            }
        }

        // This is reached for names that appear in no set, including names that differ only in
        // case.
        return null;
    }

    /// <summary>Bestimmt, welche Funktionen beim Wechsel von <paramref name="from" /> nach <paramref name="to" /> neu dazukommen.</summary>
    public static FrozenSet<string> GainedBy(string from, string to) =>
        FeaturesFor(to).Except(FeaturesFor(from)).ToFrozenSet(StringComparer.Ordinal);

    /// <summary>Liefert die ganze Matrix je Ausbaustufe.</summary>
    public static IReadOnlyDictionary<string, FrozenSet<string>> All => ByEdition;
}
