using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>Welche Abwesenheit vorliegt: Urlaub oder Krankheit.</summary>
public static class AbsenceKinds
{
	/// <summary>Urlaub.</summary>
	public const string Vacation = "vacation";

	/// <summary>Krankheit – die besonders geschützte Stufe.</summary>
	public const string Sickness = "sickness";

	/// <summary>Jede bekannte Art.</summary>
	public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
		new[] { Vacation, Sickness }, StringComparer.Ordinal);

	/// <summary>Ob der Wert einer ist.</summary>
	public static bool IsKnown(string? value) => value is not null && All.Contains(value);
}

/// <summary>Wo ein Antrag steht.</summary>
public static class AbsenceStatuses
{
    /// <summary>Vorgelegt.</summary>
    public const string Submitted = "submitted";

    /// <summary>Angenommen.</summary>
    public const string Approved = "approved";

    /// <summary>Abgelehnt.</summary>
    public const string Rejected = "rejected";

    /// <summary>Jeder bekannte Zustand.</summary>
    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        [Submitted, Approved, Rejected], StringComparer.Ordinal);

    /// <summary>Ob der Wert einer ist.</summary>
    public static bool IsKnown(string? value) => value is not null && All.Contains(value);

    /// <summary>Ob der Antrag noch offen ist.</summary>
    public static bool IsOpen(string value) => value == Submitted;
}
