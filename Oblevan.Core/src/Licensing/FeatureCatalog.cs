/*
 * Maps feature codes to a German display label and a subject group, held in one frozen dictionary
 * that is built once when the type is first used. Lookups by code are case-sensitive because both
 * the source dictionary and the frozen copy use the ordinal comparer, so "timetracking" finds
 * nothing. Unknown or null codes never throw: Label falls back to the code itself, Group to an
 * empty string. GroupOrder fixes the order of the seven group names.
 */
using System.Collections.Frozen;

namespace Oblevan.Core.Licensing;

/// <summary>
/// Texte zu den an <see cref="Constants.Features"/> gereichten Kürzeln - Anzeigename und Fachgruppe.
/// </summary>
public static class FeatureCatalog
{
    /// <summary>
    /// Exposes the same frozen instance rather than a copy; it cannot be changed, so handing it out
    /// needs no defensive copy.
    /// </summary>
    public static IReadOnlyDictionary<string, FeatureText> All => ByFeature;

    /// <summary>
    /// The null test runs first, so a null code gives false instead of reaching the dictionary
    /// lookup.
    /// </summary>
    public static bool HasText(string feature) => feature is not null && ByFeature.ContainsKey(feature);

    /// <summary>
    /// Anzeigename - liegt kein Text vor, das Kürzel selbst.
    /// </summary>
    public static string Label(string feature)
        => feature is not null && ByFeature.TryGetValue(feature, out FeatureText? text) ? text.Label : feature ?? string.Empty;

    /// <summary>
    /// Unlike Label, a missing entry gives an empty string rather than the code, so "Foo" and null
    /// both give "".
    /// </summary>
    public static string Group(string feature)
        => feature is not null && ByFeature.TryGetValue(feature, out FeatureText? text) ? text.Group : string.Empty;

    /// <summary>
    /// Each catalog entry references one of these group names, and GroupOrder lists all seven. A
    /// new group must be added there as well to get a place in that order.
    /// </summary>
    private const string Kern = "Kern";
    private const string Sicherheit = "Sicherheit";
    private const string Abgleich = "Daten und Abgleich";
    private const string Formate = "Import und Export";
    private const string Auswertung = "Auswertung und Planung";
    private const string Zutritt = "Zutritt und Hardware";
    private const string Betrieb = "Anpassung und Betrieb";

    /// <summary>Reihenfolge der Fachgruppen im Festlegen-Dialog.</summary>
    public static IReadOnlyList<string> GroupOrder { get; } =
    [
        Kern, Sicherheit, Abgleich, Formate, Auswertung, Zutritt, Betrieb
    ];

    /// <summary>
    /// The initializer uses indexer assignments, so a key written twice would keep its last value
    /// instead of throwing. ToFrozenDictionary then makes the ordinal-keyed copy that every lookup
    /// in this class reads.
    /// </summary>
    private static readonly FrozenDictionary<string, FeatureText> ByFeature =
        new Dictionary<string, FeatureText>(StringComparer.Ordinal)
        {
            ["TimeTracking"] = new(Kern, "Start/Stopp-Uhr, Nachtrag, Pausen"),
            ["LocalStorage"] = new(Kern, "Offline-Erfassung"),
            ["AutoBreakDetection"] = new(Kern, "Automatische Pausenerkennung"),
            ["ActivityTags"] = new(Kern, "Tätigkeiten und Tags"),
            ["CustomerAssignment"] = new(Kern, "Kunden- und Projektzuordnung"),
            ["Corrections"] = new(Kern, "Korrekturen mit Begründung"),

            ["PinLock"] = new(Sicherheit, "PIN-Sperre"),
            ["BiometricLock"] = new(Sicherheit, "Biometrische Sperre"),
            ["EncryptionAtRest"] = new(Sicherheit, "Verschlüsselte lokale Daten"),
            ["TwoFactor"] = new(Sicherheit, "Zwei-Faktor-Anmeldung"),
            ["SingleSignOn"] = new(Sicherheit, "SSO (LDAP/SAML)"),
            ["DeviceBinding"] = new(Sicherheit, "Gerätebindung"),

            ["ServerSync"] = new(Abgleich, "Server-Abgleich"),
            ["RealtimeSync"] = new(Abgleich, "Echtzeit-Abgleich"),
            ["MultiUser"] = new(Abgleich, "Mehrere Benutzer"),
            ["AutoConflictResolution"] = new(Abgleich, "Automatische Konfliktauflösung"),
            ["CloudBackup"] = new(Abgleich, "Cloud-Sicherung"),

            ["ExportCsv"] = new(Formate, "CSV-Export"),
            ["ExportJson"] = new(Formate, "JSON-Export"),
            ["ExportPdf"] = new(Formate, "PDF-Bericht"),
            ["ExportExcel"] = new(Formate, "Excel-Export"),
            ["ExportDatev"] = new(Formate, "DATEV-Export"),
            ["FileImport"] = new(Formate, "Datei-Import"),
            ["Webhooks"] = new(Formate, "Anbindung an Fremdsysteme"),
            ["ApiAccess"] = new(Formate, "API-Zugriff"),

            ["BasicReports"] = new(Auswertung, "Tages- und Wochenübersicht"),
            ["AdvancedReports"] = new(Auswertung, "Erweiterte Auswertungen"),
            ["TimeAccounts"] = new(Auswertung, "Überstunden- und Urlaubskonto"),
            ["Calendar"] = new(Auswertung, "Kalender"),
            ["AbsenceManagement"] = new(Auswertung, "Urlaub und Krankmeldung"),
            ["ShiftPlanning"] = new(Auswertung, "Schichtplanung"),
            ["Collaboration"] = new(Auswertung, "Kommentare und Teamübersicht"),

            ["AccessControl"] = new(Zutritt, "Türöffnung"),
            ["QrCheckIn"] = new(Zutritt, "Check-in per QR-Code"),
            ["NfcCheckIn"] = new(Zutritt, "Check-in per NFC"),
            ["RfidCheckIn"] = new(Zutritt, "Check-in per RFID"),
            ["GpsLocation"] = new(Zutritt, "Standort erfassen"),
            ["Geofencing"] = new(Zutritt, "Geofencing (Auto-Check-in)"),

            ["WhiteLabel"] = new(Betrieb, "White-Label"),
            ["Localization"] = new(Betrieb, "Mehrsprachigkeit"),
            ["KioskMode"] = new(Betrieb, "Kiosk-Modus"),
            ["MultiTenant"] = new(Betrieb, "Mandantenverwaltung"),
            ["MobileDeviceManagement"] = new(Betrieb, "MDM-Verwaltung"),
            ["WorkRules"] = new(Betrieb, "Arbeitszeit- und Pausenregeln")
        }.ToFrozenDictionary(StringComparer.Ordinal);
}
