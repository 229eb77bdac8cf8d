using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>Woher eine Zeit stammt.</summary>
public static class TimeSources
{
	/// <summary>Die mobile App.</summary>
	public const string MobileApp = "mobile_app";

	/// <summary>Die Desktop-Anwendung.</summary>
	public const string DesktopApp = "desktop_app";

	/// <summary>Der Browser.</summary>
	public const string WebApp = "web_app";

	/// <summary>Ein Stempelterminal.</summary>
	public const string Terminal = "terminal";

	/// <summary>QR-Code am Aushang.</summary>
	public const string QrCode = "qr_code";

	/// <summary>NFC-Chip.</summary>
	public const string NfcTag = "nfc_tag";

	/// <summary>RFID-Karte.</summary>
	public const string RfidCard = "rfid_card";

	/// <summary>Automatisch beim Betreten des Arbeitsorts.</summary>
	public const string Geofence = "geofence";

	/// <summary>Anbindung an die Zugangskontrolle.</summary>
	public const string AccessSystem = "access_system";

	/// <summary>Aus einer Datei eingelesen.</summary>
	public const string Import = "import";

	/// <summary>Nachgetragen.</summary>
	public const string ManualEntry = "manual";

	/// <summary>Jede bekannte.</summary>
	public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
		new[] { MobileApp, DesktopApp, WebApp, Terminal, QrCode, NfcTag, RfidCard, Geofence, AccessSystem, Import, ManualEntry },
		StringComparer.Ordinal);

	/// <summary>Ob der Wert eine bekannte Herkunft ist.</summary>
	public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
