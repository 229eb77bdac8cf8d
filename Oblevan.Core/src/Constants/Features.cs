using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>
///     Wofür das Produkt eine Stufe fordert – dieselben Zeichenketten auf dem Gerät und auf dem Server, deshalb stehen sie
///     hier und nur hier.
/// </summary>
public static class Features
{
    // Der Kern.
    /// <summary>Die Erfassung selbst.</summary>
    public const string TimeTracking = "TimeTracking";

    /// <summary>Lokaler Speicher.</summary>
    public const string LocalStorage = "LocalStorage";

    /// <summary>Pausen automatisch erkennen.</summary>
    public const string AutoBreakDetection = "AutoBreakDetection";

    /// <summary>Tätigkeiten kennzeichnen.</summary>
    public const string ActivityTags = "ActivityTags";

    /// <summary>Zeiten einem Kunden zuordnen.</summary>
    public const string CustomerAssignment = "CustomerAssignment";

    /// <summary>Korrekturen.</summary>
    public const string Corrections = "Corrections";

    /// <summary>Anmeldung mit PIN.</summary>
    public const string PinLock = "PinLock";

    /// <summary>Anmeldung mit Fingerabdruck oder Gesicht.</summary>
    public const string BiometricLock = "BiometricLock";

    // Der Nachweis.
    /// <summary>Gespeicherte Daten verschlüsseln.</summary>
    public const string EncryptionAtRest = "EncryptionAtRest";

    /// <summary>Zweifaktoranmeldung mit Code aus einer App.</summary>
    public const string TwoFactor = "TwoFactor";

    /// <summary>Firmenanmeldung – einmal anmelden für alle Produkte.</summary>
    public const string SingleSignOn = "SingleSignOn";

    /// <summary>Ein Konto an bestimmte Geräte binden.</summary>
    public const string DeviceBinding = "DeviceBinding";

    // Das Netz.
    /// <summary>Stunden gegen den Server abgleichen.</summary>
    public const string ServerSync = "ServerSync";

    /// <summary>Abgleich in Echtzeit.</summary>
    public const string RealtimeSync = "RealtimeSync";

    /// <summary>Mehrere Personen mit Anmeldung und Rolle.</summary>
    public const string MultiUser = "MultiUser";

    /// <summary>Gleichzeitige Änderungen ohne Rückfrage ausgleichen.</summary>
    public const string AutoConflictResolution = "AutoConflictResolution";

    /// <summary>Sicherung in der Cloud.</summary>
    public const string CloudBackup = "CloudBackup";

    // Die Auswertungen.
    /// <summary>Auswertung als CSV.</summary>
    public const string ExportCsv = "ExportCsv";

    /// <summary>Auswertung als JSON.</summary>
    public const string ExportJson = "ExportJson";

    /// <summary>Auswertung als PDF.</summary>
    public const string ExportPdf = "ExportPdf";

    /// <summary>Auswertung als Excel.</summary>
    public const string ExportExcel = "ExportExcel";

    /// <summary>Auswertung für DATEV.</summary>
    public const string ExportDatev = "ExportDatev";

    /// <summary>Einlesen von Dateien aus anderen Programmen.</summary>
    public const string FileImport = "FileImport";

    /// <summary>Ereignisse per Webhook melden.</summary>
    public const string Webhooks = "Webhooks";

    /// <summary>Zugriff über die Schnittstelle.</summary>
    public const string ApiAccess = "ApiAccess";

    // Die Berichte und Konten.
    /// <summary>Grundlegende Auswertungen.</summary>
    public const string BasicReports = "BasicReports";

    /// <summary>Erweiterte Auswertungen.</summary>
    public const string AdvancedReports = "AdvancedReports";

    /// <summary>Zeitkonten.</summary>
    public const string TimeAccounts = "TimeAccounts";

    /// <summary>Der Kalender.</summary>
    public const string Calendar = "Calendar";

    /// <summary>Abwesenheiten verwalten.</summary>
    public const string AbsenceManagement = "AbsenceManagement";

    /// <summary>Schichtplanung.</summary>
    public const string ShiftPlanning = "ShiftPlanning";

    /// <summary>Zusammenarbeit im Team.</summary>
    public const string Collaboration = "Collaboration";

    /// <summary>Zugangskontrolle.</summary>
    public const string AccessControl = "AccessControl";

    // Die Orte.
    /// <summary>QR-Code stempeln.</summary>
    public const string QrCheckIn = "QrCheckIn";

    /// <summary>NFC-Chip stempeln.</summary>
    public const string NfcCheckIn = "NfcCheckIn";

    /// <summary>RFID-Karte stempeln.</summary>
    public const string RfidCheckIn = "RfidCheckIn";

    /// <summary>Handy-Standort beim Stempeln mitschreiben.</summary>
    public const string GpsLocation = "GpsLocation";

    /// <summary>Automatisch stempeln, wenn das Gerät am Arbeitsplatz ankommt.</summary>
    public const string Geofencing = "Geofencing";

    // Die Anpassung.
    /// <summary>Abweichendes Markenbild.</summary>
    public const string WhiteLabel = "WhiteLabel";

    /// <summary>Abweichende Sprachpakete.</summary>
    public const string Localization = "Localization";

    // Die Installation.
    /// <summary>Ein Gerät nur für die Zeiterfassung.</summary>
    public const string KioskMode = "KioskMode";

    /// <summary>Viele Kunden auf einem Betrieb (Saas-Mandantentrennung).</summary>
    public const string MultiTenant = "MultiTenant";

    /// <summary>Mobilgeräteverwaltung.</summary>
    public const string MobileDeviceManagement = "MobileDeviceManagement";

    /// <summary>Sollstunden und Urlaubsanspruch.</summary>
    public const string WorkRules = "WorkRules";

    /// <summary>Jede bekannte Fähigkeit.</summary>
    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        new[]
        {
            TimeTracking, LocalStorage, AutoBreakDetection, ActivityTags, CustomerAssignment, Corrections,
            PinLock, BiometricLock,
            EncryptionAtRest, TwoFactor, SingleSignOn, DeviceBinding,
            ServerSync, RealtimeSync, MultiUser, AutoConflictResolution, CloudBackup,
            ExportCsv, ExportJson, ExportPdf, ExportExcel, ExportDatev, FileImport, Webhooks, ApiAccess,
            BasicReports, AdvancedReports, TimeAccounts, Calendar, AbsenceManagement,
            ShiftPlanning, Collaboration, AccessControl,
            QrCheckIn, NfcCheckIn, RfidCheckIn, GpsLocation, Geofencing,
            WhiteLabel, Localization,
            KioskMode, MultiTenant, MobileDeviceManagement, WorkRules
        },
        StringComparer.Ordinal);

    /// <summary>Ob der Wert eine bekannte Fähigkeit meldet.</summary>
    public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
