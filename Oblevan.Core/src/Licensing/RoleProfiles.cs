using System.Collections.Frozen;
using Oblevan.Core.Exceptions;

namespace Oblevan.Core.Licensing;

/// <summary>
/// Die Zuordnung Rolle → Prüfprofil.
/// </summary>
/// <remarks>
/// <para>
/// Es gibt genau fünf Rollen:
/// </para>
/// <list type="bullet">
/// <item><description><b>Owner/Admin</b> Companyebene; nur der Owner hat die Finanzrechte.</description></item>
/// <item><description><b>TeamLead</b> nur das eigene Team.</description></item>
/// <item><description><b>Member</b> nur die eigenen Daten.</description></item>
/// <item><description><b>Auditor</b> Companyebene, <b>nur lesen</b>.</description></item>
/// </list>
/// <para>
/// Reine Nachschlagetabelle, kein Zustand. Eine Rolle, die hier nicht
/// steht, ist keine gültige Rolle.
/// </para>
/// </remarks>
public static class RoleProfiles
{
    /// <summary>
    /// Die Finanzrechte, die Owner und Auditor gemeinsam haben.
    /// </summary>
    private static readonly FrozenSet<string> Finanzrechte =
        FrozenSet.ToFrozenSet(["ViewAmounts", "ExportFinancial"], StringComparer.Ordinal);

    /// <remarks>
    /// <c>FrozenDictionary</c>, weil die Lookup-Tabelle unveränderlich ist.
    /// </remarks>
    private static readonly FrozenDictionary<string, RoleProfile> Profile =
        FrozenDictionary.ToFrozenDictionary(new Dictionary<string, RoleProfile>(StringComparer.Ordinal)
        {
            ["Owner"] = new("Owner", "Company", Finanzrechte, IsReadOnly: false),
            ["Admin"] = new("Admin", "Company", FrozenSet<string>.Empty, IsReadOnly: false),
            ["TeamLead"] = new("TeamLead", "Team", FrozenSet<string>.Empty, IsReadOnly: false),
            ["Member"] = new("Member", "Own", FrozenSet<string>.Empty, IsReadOnly: false),
            // Auditor darf lesen, Finanzmetriken einsehen und exportieren - nicht schreiben.
            ["Auditor"] = new("Auditor", "Company", Finanzrechte, IsReadOnly: true)
        }, StringComparer.Ordinal);

    /// <summary>
    /// Löst eine Rolle in ihr Prüfprofil auf.
    /// </summary>
    /// <exception cref="ValidationException">
    /// Wenn die Rolle unbekannt ist.
    /// </exception>
    public static RoleProfile For(string role)
    {
        // Null, empty or blank input throws an ArgumentException, not the ValidationException, so
        // the unknown-role contract covers only non-blank strings.
        ArgumentException.ThrowIfNullOrWhiteSpace(role);

        // Lookup is ordinal and case-sensitive: "owner" or "Owner " is unknown and throws. Only
        // Owner and Auditor carry the shared financial rights set; Auditor differs from Owner only
        // by the write lock.
        return Profile.TryGetValue(role, out var profile)
            ? profile
            : throw new ValidationException("role", $"Unbekannte Rolle '{role}'.");
    }

    /// <summary>
    /// Ob die Rolle Beträge einsehen darf.
    /// </summary>
    /// <exception cref="ValidationException">
    /// Wenn die Rolle unbekannt ist (Vertrag von <see cref="For"/>).
    /// </exception>
    public static bool MaySeeAmounts(string role) => For(role).MaySeeAmounts;
}
