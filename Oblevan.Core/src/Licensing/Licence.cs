using System.Globalization;
using Oblevan.Core.Exceptions;

namespace Oblevan.Core.Licensing;

/// <summary>
/// Der Lizenzbestand einer Installation.
/// </summary>
/// <param name="grants">
/// Alle Zusagen der signierten Datei. Welche wirksam ist, rechnet <see cref="Effective"/> -
/// ausschliesslich aus diesen Zeitpunkten, nie aus der Rechneruhr.
/// </param>
public sealed class Licence
{
    /// <summary>
    /// Frist nach Ablauf, in der Oblevan voll weiterläuft.
    /// </summary>
    public const int GraceDays = 30;

    public const int DefaultSeats = 1;

    public Licence(IEnumerable<LicenceGrant> grants)
    {
        ArgumentNullException.ThrowIfNull(grants);

        // The caller's sequence is enumerated once and copied in order, so later changes to it do
        // not reach Grants. Every grant runs EnsureValid before it is kept.
        var checked_ = new List<LicenceGrant>();
        foreach (LicenceGrant grant in grants)
        {
            grant.EnsureValid();
            checked_.Add(grant);
        }

        Grants = checked_;
    }

    public IReadOnlyList<LicenceGrant> Grants { get; }

    /// <summary>Keine einzige Zusage vorhanden - Solo.</summary>
    public bool IsEmpty => Grants.Count == 0;

    /// <summary>
    /// Die zum Zeitpunkt wirksame Zusage. Bei Überlappung gilt die mit der höheren Edition.
    /// </summary>
    public LicenceGrant? Effective(DateTimeOffset at)
    {
        LicenceGrant? best = null;
        foreach (LicenceGrant grant in Grants)
        {
            if (!grant.Covers(at))
            {
                continue;
            }

            // Strict greater-than means that between equal editions, the earlier grant in list
            // order stays. An unrecognised edition ranks -1, so it is chosen only when no known
            // edition covers the moment.
            if (best is null || StageOf(grant.Edition) > StageOf(best.Edition))
            {
                best = grant;
            }
        }

        return best;
    }

    /// <summary>Die wirkliche Edition - "Solo", wenn keine Zusage mehr gilt.</summary>
    public string Edition(DateTimeOffset at) => Effective(at)?.Edition ?? "Solo";

    /// <summary>
    /// Genutzte Sitzplätze - <c>null</c> heisst unbegrenzt. Gilt keine Zusage
    /// mehr, gibt es <c>Solo</c> und damit einen Platz.
    ///
    /// Mehrere gleichzeitige Zusagen zählen <b>zusammen</b>, anders als die Edition: mehr
    /// Sitzplätze lizenziert sind mehr nutzbar, nicht weniger.
    /// </summary>
    public int? Seats(DateTimeOffset at)
    {
        var summe = 0;
        var unbegrenzt = false;
        var gilt = false;

        foreach (LicenceGrant grant in Grants)
        {
            if (!grant.Covers(at))
            {
                continue;
            }

            gilt = true;
            if (grant.IsUnlimited)
            {
                unbegrenzt = true;
            }
            else
            {
                // Example: covering grants with 5 and 3 seats give 8. One unlimited covering grant
                // anywhere makes the whole result null.
                summe += grant.Seats.GetValueOrDefault();
            }
        }

        if (unbegrenzt)
        {
            return null;
        }

        // At least one seat while any grant covers: grants summing to 0 still give 1.
        return gilt ? Math.Max(DefaultSeats, summe) : DefaultSeats;
    }

    /// <summary>
    /// Bis wann Wartung besteht - der höchste hinterlegte Zeitpunkt; <c>null</c> ohne jede
    /// Wartungsangabe. Ein einzelner veralteter Eintrag nimmt dem Kunden auf diese Weise keinen
    /// vorhandenen Wartungsanspruch weg.
    /// </summary>
    public DateTimeOffset? MaintenanceUntil(DateTimeOffset at)
    {
        DateTimeOffset? best = null;
        foreach (LicenceGrant grant in Grants)
        {
            if (!grant.CoversMaintenance(at))
            {
                continue;
            }

            // A grant without a maintenance date never replaces one already found, since a lifted
            // comparison with null is false.
            if (best is null || grant.MaintenanceUntil > best.Value)
            {
                best = grant.MaintenanceUntil;
            }
        }

        return best;
    }

    /// <summary>
    /// Die Lizenz als Satz fuer die Oberflaeche - in dieser Reihenfolge, weil Edition und
    /// Sitzplätze den Tarif ausmachen, die Gültigkeit ihn begrenzt und Wartung erst danach zählt.
    /// </summary>
    public string Describe(DateTimeOffset at)
    {
        // Separate texts for never licensed and for no longer covered.
        if (IsEmpty)
        {
            return "Keine Lizenz hinterlegt - es gilt Solo.";
        }

        LicenceGrant? grant = Effective(at);
        if (grant is null)
        {
            return "Keine Lizenz mehr gültig - es gilt Solo. Bitte den Lizenzschlüssel erneuern.";
        }

        // Seats and maintenance come from all covering grants, while edition and validity come
        // from the effective one alone.
        int? plaetze = Seats(at);
        string platz = plaetze is null
            ? "unbegrenzt viele Plätze"
            : $"{plaetze.Value:0} {(plaetze.Value == 1 ? "Platz" : "Plätze")}";

        string gueltigkeit = grant.IsPerpetual ? "dauerhaft" : $"bis {DatumText(grant.ValidUntil!.Value)}";
        // Effective still returned this grant after its ValidUntil, so the text marks it as
        // running in the grace period.
        if (!grant.IsPerpetual && grant.ValidUntil is not null && at > grant.ValidUntil.Value)
        {
            gueltigkeit = $"abgelaufen am {DatumText(grant.ValidUntil.Value)} (Kulanzfrist)";
        }

        DateTimeOffset? wartung = MaintenanceUntil(at);
        string wartungText = wartung is null
            ? "ohne Wartung"
            : $"Wartung bis {DatumText(wartung.Value)}";

        return $"{grant.Edition}, {platz}, {gueltigkeit}, {wartungText}";
    }

    /// <summary>
    /// Zusagen, die zu einer anderen Installation gehören.
    /// </summary>
    public IReadOnlyList<LicenceGrant> FuerAndereInstallation(string installation)
    {
        var andere = new List<LicenceGrant>();
        andere.AddRange(Grants.Where(zusage => !zusage.FitsInstallation(installation)));
        return [.. andere];
    }

    /// <summary>
    /// Exact, case-sensitive names. Anything else ranks below Solo.
    /// </summary>
    private static int StageOf(string edition) => edition switch
    {
        "Solo" => 0,
        "Team" => 1,
        "Business" => 2,
        "Enterprise" => 3,
        _ => -1,
    };

    /// <summary>
    /// Shown as the UTC calendar day, which can differ from the local one: 01:00 at +02:00 prints
    /// the previous day.
    /// </summary>
    private static string DatumText(DateTimeOffset wert) => wert.ToUniversalTime().ToString(
        "dd.MM.yyyy", CultureInfo.InvariantCulture);

    public static Licence None { get; } = new Licence([]);
}
