using System.Collections.Frozen;

namespace Oblevan.Core.Constants;

/// <summary>
///     <b>Die deutschen Bundesländer mit ihrem amtlichen ISO-3166-2-Kürzel</b> – der Schlüssel, unter dem ihre Feiertage bei
///     Nager.Date liegen, und der Wert, der in exportierten Daten steht.
/// </summary>
/// <remarks>
///     Wer die Feiertage lädt, übersetzt die Kürzel in Aufrufe
///     (<c>nager.at/api/v3/publicholidays/2024/DE?subdivisionCode=DE-BY</c>) – das gehört dorthin, wo der Aufruf
///     entsteht, nicht hierher.
/// </remarks>
public static class Bundeslaender
{
    /// <summary>Baden-Württemberg (BW).</summary>
    public const string BadenWuerttemberg = "BW";

    /// <summary>Bayern (BY).</summary>
    public const string Bayern = "BY";

    /// <summary>Berlin (BE).</summary>
    public const string Berlin = "BE";

    /// <summary>Brandenburg (BB).</summary>
    public const string Brandenburg = "BB";

    /// <summary>Hansestadt Bremen (HB).</summary>
    public const string Bremen = "HB";

    /// <summary>Hansestadt Hamburg (HH).</summary>
    public const string Hamburg = "HH";

    /// <summary>Hessen (HE).</summary>
    public const string Hessen = "HE";

    /// <summary>Mecklenburg-Vorpommern (MV).</summary>
    public const string MecklenburgVorpommern = "MV";

    /// <summary>Niedersachsen (NI).</summary>
    public const string Niedersachsen = "NI";

    /// <summary>Nordrhein-Westfalen (NW).</summary>
    public const string NordrheinWestfalen = "NW";

    /// <summary>Rheinland-Pfalz (RP).</summary>
    public const string RheinlandPfalz = "RP";

    /// <summary>Saarland (SL).</summary>
    public const string Saarland = "SL";

    /// <summary>Sachsen (SN).</summary>
    public const string Sachsen = "SN";

    /// <summary>Sachsen-Anhalt (ST).</summary>
    public const string SachsenAnhalt = "ST";

    /// <summary>Schleswig-Holstein (SH).</summary>
    public const string SchleswigHolstein = "SH";

    /// <summary>Thüringen (TH).</summary>
    public const string Thueringen = "TH";

    /// <summary>Kein Bundesland gewählt (<c>none</c>).</summary>
    public const string None = "none";

    /// <summary>Ob der Wert ein Kürzel dieser Liste ist.</summary>
    public static bool IsKnown(string? value) => value is not null && All.Contains(value);

    /// <summary>Jedes verwendete Kürzel einmal.</summary>
    public static FrozenSet<string> All { get; } = FrozenSet.ToFrozenSet(
        [BadenWuerttemberg, Bayern, Berlin, Brandenburg, Bremen, Hamburg, Hessen, MecklenburgVorpommern,
            Niedersachsen, NordrheinWestfalen, RheinlandPfalz, Saarland, Sachsen, SachsenAnhalt,
            SchleswigHolstein, Thueringen, None],
        StringComparer.Ordinal);
}
