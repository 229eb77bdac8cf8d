using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>
///     Welche Richtung ein Datenpaket hat, das von Hand ausgetauscht wird.
/// </summary>
public static class ExchangeDirections
{
	/// <summary>Einrichtung auf ein Gerät, ohne Stunden.</summary>
	public const string ToDevice = "to_device";

	/// <summary>Stunden eines Geräts an den Rechner.</summary>
	public const string ToDesktop = "to_desktop";

	/// <summary>Jede bekannte Richtung.</summary>
	public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
		new[] { ToDevice, ToDesktop }, StringComparer.Ordinal);

	/// <summary>Ob der Wert eine ist.</summary>
	public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
