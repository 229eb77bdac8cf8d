namespace Oblevan.Core.Licensing;

/// <summary>
/// Was eine Rolle laut Freigabe darf.
/// </summary>
/// <remarks>
/// Die drei Begriffe der Freigabe stehen im Code als benannte Werte:
/// <list type="bullet">
/// <item><description><b>Scope</b> der Datenbereich: <c>Company</c>, <c>Team</c>, <c>Own</c>.</description></item>
/// <item><description><b>Rights</b> welche fachlichen Rechte die Rolle hat - heute nur
/// die beiden Finanzrechte <c>ViewAmounts</c> und <c>ExportFinancial</c>.</description></item>
/// <item><description><b>IsReadOnly</b> die Schreibsperre: der <c>Auditor</c> darf lesen,
/// sich Beträge ansehen und Daten exportieren - aber nichts ändern.</description></item>
/// </list>
/// </remarks>
public sealed record RoleProfile(string Role, string Scope,
                                 IReadOnlySet<string> Rights, bool IsReadOnly)
{
    /// <summary>
    /// Wahr, wenn diese Rolle Beträge einsehen darf.
    /// </summary>
    /// <remarks>
    /// Die Anzeigeschicht fragt diese benannte Eigenschaft, nicht den Rechtenamen.
    /// </remarks>
    public bool MaySeeAmounts => Rights.Contains("ViewAmounts");

    /// <summary>
    /// Wahr, wenn diese Rolle Finanzdaten exportieren darf.
    /// </summary>
    public bool MayExportFinancial => Rights.Contains("ExportFinancial");

    /// <summary>
    /// Wahr, wenn diese Rolle die Schreibsperre nicht hat.
    /// </summary>
    public bool MayWrite => IsReadOnly == false;
}
