using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>Was ein Ortsmerkmal erkennt.</summary>
public static class SiteSignalKinds
{
	/// <summary>Ortskennung eines WLAN-Geräts.</summary>
	public const string Wifi = "wifi";

	/// <summary>Geografische Position, mit Abweichung als Radius.</summary>
	public const string Geo = "geo";

	/// <summary>Jede bekannte Art.</summary>
	public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
		new[] { Wifi, Geo }, StringComparer.Ordinal);

	/// <summary>Ob der Wert eine ist.</summary>
	public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
