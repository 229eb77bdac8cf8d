using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>Ein Betriebssystem, auf dem eine Anmeldung zu Hause ist.</summary>
public static class DevicePlatforms
{
	/// <summary>Android.</summary>
	public const string Android = "android";

	/// <summary>Apples Betriebssystem auf dem iPhone.</summary>
	public const string Ios = "ios";

	/// <summary>Windows.</summary>
	public const string Windows = "windows";

	/// <summary>Apples Desktop-Betriebssystem.</summary>
	public const string MacOs = "macos";

	/// <summary>Linux.</summary>
	public const string Linux = "linux";

	/// <summary>Anmelden ohne installierte App – im Browser.</summary>
	public const string Web = "web";

	/// <summary>Jedes bekannte Betriebssystem.</summary>
	public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
		new[] { Android, Ios, Windows, MacOs, Linux, Web }, StringComparer.Ordinal);

	/// <summary>Ob der Wert ein bekannter ist.</summary>
	public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
