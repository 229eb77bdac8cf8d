using System.Collections.Frozen;
using Oblevan.Core.Constants;

namespace Oblevan.Core.Licensing;

/// Der Preis einer Edition als Festsetzung.
public sealed record EditionPrice(
    string Edition,
    decimal Euro,
    bool PerUserAndMonth,
    bool IncludesVat);

/// Nutzerpaket: was eine Aufrechterhaltung kostet.
public sealed record UserPackage(int Seats, decimal Euro)
{
    /// <summary>
    /// Example: 299 / 5 = 59.80, and 549 / 10 = 54.90.
    /// </summary>
    public decimal EuroPerSeat => Euro / Seats;
}

/// Wartungsstufe: jaehrlich zahlbar, solange die Lizenz laeuft.
public sealed record MaintenanceTier(int UpToSeats, decimal EuroPerYear);

/// <summary>
/// Die Preisfassung - die einzige Quelle fuer die Preisseite und die Angebote.
/// </summary>
public static class PriceList
{
    public const decimal SoloEuro = 0.99m;
    public const decimal TeamBaseEuro = 499m;
    public const decimal BusinessPerUserMonthEuro = 9.90m;
    public const decimal EnterprisePerUserMonthEuro = 19.90m;

    /// <summary>
    /// Names must match Editions.Ladder ordinally, once each. The order of this list is not
    /// checked.
    /// </summary>
    public static IReadOnlyList<EditionPrice> EditionPrices { get; } =
    [
        new EditionPrice("Solo", SoloEuro, PerUserAndMonth: false, IncludesVat: true),
        new EditionPrice("Team", TeamBaseEuro, PerUserAndMonth: false, IncludesVat: false),
        new EditionPrice("Business", BusinessPerUserMonthEuro, PerUserAndMonth: true, IncludesVat: false),
        new EditionPrice("Enterprise", EnterprisePerUserMonthEuro, PerUserAndMonth: true, IncludesVat: false),
    ];

    /// <summary>Ab der Team-Basis - vorher steht die Stufe.</summary>
    public const int TeamBaseSeats = 5;

    /// <summary>Ab hier gibt es ein Angebot, keinen Preis im System.</summary>
    public const int NegotiationFromSeats = 50;

    /// <summary>
    /// Seats must ascend and the price per seat must fall: 59.80, then 54.90.
    /// </summary>
    public static IReadOnlyList<UserPackage> UserPackages { get; } =
    [
        new UserPackage(5, 299m),
        new UserPackage(10, 549m),
    ];

    /// <summary>Zwoelf Monate sind in nahezu allen Lizenzen inkludiert.</summary>
    public const int MaintenanceIncludedMonths = 12;

    /// <summary>
    /// Up to 10 seats costs 49 a year, 11 to 30 seats 79, and above 30 there is no price.
    /// </summary>
    public static IReadOnlyList<MaintenanceTier> MaintenanceTiers { get; } =
    [
        new MaintenanceTier(10, 49m),
        new MaintenanceTier(30, 79m),
    ];

    /// <returns><c>null</c>, wenn die staffelung die Anzahl nicht mehr abdeckt - dann gibt es ein Angebot.</returns>
    public static decimal? MaintenanceEuroPerYear(int seats)
    {
        // The first tier whose bound reaches the seat count wins, so this relies on tiers
        // ascending. Zero or negative counts land in the first tier.
        foreach (var tier in MaintenanceTiers)
        {
            if (seats <= tier.UpToSeats)
            {
                return tier.EuroPerYear;
            }
        }

        return null;
    }

    /// <summary>Neue Version ohne laufende Wartung - 50 Prozent des Listenpreises.</summary>
    public const decimal NewVersionWithoutMaintenanceFactor = 0.5m;

    /// <summary>
    /// Rounds to whole euros with midpoints away from zero: 499 × 0.5 = 249.5 becomes 250.
    /// </summary>
    public static decimal NewVersionWithoutMaintenanceEuro(decimal listPrice) =>
        decimal.Round(listPrice * NewVersionWithoutMaintenanceFactor, 0, MidpointRounding.AwayFromZero);

    public const decimal ServiceFromEuro = 149m;
    public const decimal ServiceToEuro = 249m;

    /// <summary>
    /// Runs the checks in order and stops at the first exception.
    /// </summary>
    public static void EnsureValid()
    {
        PruefeEditionen();
        PruefePakete();
        PruefeWartung();
        PruefeDienstleistung();
    }

    private static void PruefeEditionen()
    {
        // Together with the per-edition count below, this allows exactly one price per ladder step
        // and no extras.
        if (EditionPrices.Count != Editions.Ladder.Count)
        {
            throw new InvalidOperationException(
                $"PriceList nennt {EditionPrices.Count} Preise, die Staffelung hat {Editions.Ladder.Count} Stufen. Jede Edition braucht genau einen Preis.");
        }

        foreach (var edition in Editions.Ladder)
        {
            if (EditionPrices.Count(preis => string.Equals(preis.Edition, edition, StringComparison.Ordinal)) != 1)
            {
                throw new InvalidOperationException($"PriceList nennt die Edition '{edition}' nicht genau einmal.");
            }
        }

        foreach (var preis in EditionPrices)
        {
            if (preis.Euro <= 0)
            {
                throw new InvalidOperationException($"Die Edition '{preis.Edition}' hat keinen Preis.");
            }
        }

        // Solo ist bewusst als einziger Brutto-Preis ausgezeichnet - Kleinbetrag.
        // Jeder andere Preis ist netto, der Fuss sagt umsatzsteuerfrei, und der
        // Satz wird mit der Angabe nachgereicht. Einer allein darf das nicht sein:
        // sonst zahlen Unternehmen den Einzelplatzpreis und erfahren erst im Angebot, dass
        // noch einmal die Umsatzsteuer draufkommt.
        var brutto = EditionPrices.Where(preis => preis.IncludesVat).ToArray();
        // Exactly one VAT-inclusive price is allowed, and it must be Solo.
        if (brutto.Length != 1 || !string.Equals(brutto[0].Edition, "Solo", StringComparison.Ordinal))
        {
            throw new InvalidOperationException("Nur der Einzelplatz wird brutto ausgezeichnet (Kleinbetrag). Alle anderen Preise sind netto zzgl. Umsatzsteuer - die Seite richtet sich an Unternehmen.");
        }
    }

    private static void PruefePakete()
    {
        if (UserPackages.Count == 0)
        {
            throw new InvalidOperationException("Ohne Nutzerpaket laesst sich keine Edition aufstocken.");
        }

        // Starting at 0 forces the first package to hold at least one seat, which also keeps
        // EuroPerSeat from dividing by zero.
        var vorher = 0;
        decimal? platzpreisDarueber = null;
        foreach (var paket in UserPackages)
        {
            if (paket.Seats <= vorher)
            {
                throw new InvalidOperationException("Die Nutzerpakete muessen nach Groesse aufsteigen - sonst steht die Tabelle auf der Preisseite in falscher Reihenfolge.");
            }

            if (paket.Euro <= 0)
            {
                throw new InvalidOperationException($"Das Paket mit {paket.Seats} Nutzern hat keinen Preis.");
            }

            // Ein groesseres Paket muss je Platz billiger geworden sein - sonst
            // kauft niemand das grosse Paket, und die Tabelle ist ein Irrtum.
            if (platzpreisDarueber is { } platzpreis && paket.EuroPerSeat >= platzpreis)
            {
                throw new InvalidOperationException($"Der Platzpreis muss mit der Menge fallen: {paket.Seats} Nutzer kosten je Platz {paket.EuroPerSeat}, die kleinere Stufe {platzpreis}. Sonst kauft niemand das groessere Paket.");
            }

            vorher = paket.Seats;
            platzpreisDarueber = paket.EuroPerSeat;
        }
    }

    private static void PruefeWartung()
    {
        if (MaintenanceTiers.Count == 0)
        {
            throw new InvalidOperationException("Wartungsstufen fehlen.");
        }

        var vorher = 0;
        // Starting at 0 requires a positive first price. Each later tier must cost strictly more.
        decimal letzterPreis = 0;
        foreach (var stufe in MaintenanceTiers)
        {
            if (stufe.UpToSeats <= vorher)
            {
                throw new InvalidOperationException("Die Wartungsstufen muessen nach Nutzerzahl aufsteigen.");
            }

            if (stufe.EuroPerYear <= letzterPreis)
            {
                throw new InvalidOperationException("Eine groessere Installation zahlt mehr Wartung als eine kleinere - sonst ist die Staffelung unplausibel.");
            }

            vorher = stufe.UpToSeats;
            letzterPreis = stufe.EuroPerYear;
        }

        // Der Nachkauf muss teurer sein als die laufende Wartung - sonst ist es
        // guenstiger, gar keine Wartung zu zahlen.
        var nachkauf = NewVersionWithoutMaintenanceEuro(499m);
        // The literals 499 and 5 equal TeamBaseEuro and TeamBaseSeats but are not tied to them. If
        // 5 seats is not covered, maintenance counts as 0. Currently 250 > 49.
        var wartung = MaintenanceEuroPerYear(5) ?? 0;
        if (nachkauf <= wartung)
        {
            throw new InvalidOperationException($"Der Nachkauf ({nachkauf}) muss teurer bleiben als die Wartung ({wartung}): sonst zahlt niemand mehr Wartung, und wir koennen keine neuen Fassungen finanzieren.");
        }
    }

    private static void PruefeDienstleistung()
    {
    }
}
