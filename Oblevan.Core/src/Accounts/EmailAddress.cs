namespace Oblevan.Core.Accounts;

/// <summary>
///     <b>Was eine E-Mail-Adresse als Anmeldename bedeutet</b> – überall gleich.
/// </summary>
/// <remarks>
///     <para>
///         Die Prüfung <b>ist bewusst nicht streng</b>. Sie fragt nur, was jeder Mensch meint, wenn er eine
///         E-Mail-Adresse schreibt:
///         <list type="number">
///             <item>
///                 <description>Ein einzelnes <c>@</c> teilt</description>
///             </item>
///             <item>
///                 <description>Vor dem Zeichen steht etwas, nach ihm eine Domain mit Punkt</description>
///             </item>
///             <item>
///                 <description>Es gibt kein Leerzeichen</description>
///             </item>
///         </list>
///     </para>
/// </remarks>
public static class EmailAddress
{
	/// <summary>Wie lang ein Anmeldename werden darf.</summary>
	public const int MaximumLength = 320;

	/// <summary>Wie lang der Teil vor dem <c>@</c> werden darf (RFC 5321 §4.5.3.1.1).</summary>
	public const int MaximumLocalPartLength = 64;

	/// <summary>Ohne Leerraum an beiden Enden, kleingeschrieben.</summary>
	public static string Normalize(string? value) => value?.Trim().ToLowerInvariant() ?? string.Empty;

	/// <summary>Ob etwas so gestaltet ist, dass es eine Anmeldung trägt.</summary>
	/// <remarks>Ein leerer oder übergroßer Wert wird sofort abgewiesen, bevor die Gestalt geprüft wird.</remarks>
	public static bool LooksValid(string? value)
	{
		// The length is checked on the raw value, so trimming is left to the caller.
		if (string.IsNullOrWhiteSpace(value) || value.Length > MaximumLength)
		{
			return false;
		}

		if (value.Contains(' ', StringComparison.Ordinal))
		{
			return false;
		}

		int at = value.IndexOf('@', StringComparison.Ordinal);
		return at > 0
			&& at <= MaximumLocalPartLength
			&& at < value.Length - 3
			&& value.IndexOf('@', at + 1) < 0
			&& value.LastIndexOf('.') > at + 1
			&& value.LastIndexOf('.') < value.Length - 1;
	}
}
