namespace Oblevan.Core.Export;

/// <summary>
/// Setzt die gespeicherten Schluesselwerte in lesbare Berichtswerte um.
/// </summary>
public static class TimeLabels
{
    /// <summary>Eine Buchungsart in der Berichtssprache.</summary>
    public static string Event(string eventType) => eventType switch
    {
        "ClockIn" => "Einstempeln",
        "ClockOut" => "Ausstempeln",
        "BreakStart" => "Pause beginnen",
        "BreakEnd" => "Pause beenden",
        "Manual" => "Nachtrag",
        _ => eventType
    };

    /// <summary>Eine Herkunft in der Berichtssprache.</summary>
    public static string Source(string timeSource) => timeSource switch
    {
        "mobile_app" => "Handy",
        "desktop_app" => "Desktop",
        "web_app" => "Web",
        "manual" => "Nachtrag",
        "import" => "Import",
        "geofence" => "Ankunft",
        "qr_code" => "QR-Code",
        "nfc_tag" => "NFC",
        "rfid_card" => "RFID",
        "terminal" => "Terminal",
        "access_system" => "Zutritt",
        _ => timeSource
    };

    /// <summary>Ein Abgleichszustand in der Berichtssprache.</summary>
    public static string Status(string syncStatus) => syncStatus switch
    {
        "Pending" => "offen",
        "Synced" => "abgeglichen",
        "Conflict" => "Konflikt",
        "Error" => "Fehler",
        _ => syncStatus
    };
}
