using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>Was jemand im eigenen Betrieb darf.</summary>
public static class Roles
{
	/// <summary>Der Inhaber – darf alles.</summary>
	public const string Owner = "Owner";

	/// <summary>Die Verwaltung.</summary>
	public const string Admin = "Admin";

	/// <summary>Das eigene Team sehen, ändern und andere einladen.</summary>
	public const string TeamLead = "TeamLead";

	/// <summary>Nur die eigene Zeit.</summary>
	public const string Member = "Member";

	/// <summary>Ein Prüfzugang mit Nur-Lesen.</summary>
	public const string Auditor = "Auditor";

	/// <summary>Jede bekannte Rolle.</summary>
	public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
		new[] { Owner, Admin, TeamLead, Member, Auditor }, StringComparer.Ordinal);

	/// <summary>Ob der Wert eine Rolle ist.</summary>
	public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}
