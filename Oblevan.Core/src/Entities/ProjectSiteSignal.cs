using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;

namespace Oblevan.Core.Entities;

/// <summary>
/// A known Wi-Fi network or GPS point that identifies a project's site. Wi-Fi signals fill Ssid and
/// optionally Bssid. Geo signals fill Latitude, Longitude and RadiusMeters. The other kind's fields
/// stay null.
/// </summary>
public class ProjectSiteSignal : IAuditable, ITenantScoped
{
    /// <summary>
    /// Radius, den die App für einen unbekannten Standort einsetzt. Der Wert ist ein
    /// sichtbarer Durchschnitt der Abweichung mobiler GPS-Standortbestimmungen: GPS
    /// allein ist nicht tagesgenau, Baumkronen und Gebäudeschatten verkleinern ihn.
    /// </summary>
    public const int DefaultRadiusMeters = 75;
    /// <summary>
    /// Lower bound for a geo radius. It is inclusive, so 10 is accepted and 9 is rejected.
    /// </summary>
    public const int MinimumRadiusMeters = 10;
    /// <summary>
    /// Größtabdeckung eines einzelnen Signals. Ein Stadt- oder Landkreisradius als
    /// Erfassungsbedingung ist ausgeschlossen, skalierbare Serviceareas sind eine eigene
    /// Produktentscheidung für später.
    /// </summary>
    public const int MaximumRadiusMeters = 10_000;

    /// <summary>
    /// The factories only ever set "wifi" or "geo". For any other value, Description falls back to
    /// the raw Kind.
    /// </summary>
    public string Kind { get; private set; } = string.Empty;
    /// <summary>
    /// Only MarkAsLearned changes this, to "learned". No member sets it back to "manual".
    /// </summary>
    public string Origin { get; private set; } = "manual";

    // EF Core
    private ProjectSiteSignal() { }

    /// <summary>
    /// Every new signal starts active. Only Deactivate clears the flag.
    /// </summary>
    private ProjectSiteSignal(
        Guid id, Guid tenantId, Guid projectId, string kind,
        string? ssid, string? bssid, double? latitude, double? longitude, int? radiusMeters,
        string origin, DateTimeOffset createdAt)
    {
        Id = id;
        TenantId = tenantId;
        ProjectId = projectId;
        Kind = kind;
        Ssid = ssid;
        Bssid = bssid;
        Latitude = latitude;
        Longitude = longitude;
        RadiusMeters = radiusMeters;
        Origin = origin;
        IsActive = true;
        CreatedAt = createdAt;
    }

    public Guid Id { get; private set; }
    public Guid TenantId { get; private set; }
    public Guid ProjectId { get; private set; }
    public string? Ssid { get; private set; }
    public string? Bssid { get; private set; }
    public double? Latitude { get; private set; }
    public double? Longitude { get; private set; }
    public int? RadiusMeters { get; private set; }
    public Guid? ConfirmedByEmployeeId { get; private set; }
    public DateTimeOffset? ConfirmedAt { get; private set; }
    public bool IsActive { get; private set; }
    public DateTimeOffset CreatedAt { get; private set; }
    public DateTimeOffset? UpdatedAt { get; private set; }

    /// <summary>
    /// "0.#####" keeps at most five decimals and drops trailing zeros. For example, 52.520008
    /// prints as 52.52001 and 13.4 prints as 13.4.
    /// </summary>
    public string Description => Kind switch
    {
        "wifi" => Bssid is null ? $"WLAN {Ssid}" : $"WLAN {Ssid} ({Bssid})",
        "geo" => $"Standort {Latitude:0.#####}, {Longitude:0.#####} ({RadiusMeters} m)",
        _ => Kind,
    };

    /// <summary>
    /// Bekanntes WLAN-Netz, etwa der Router der Baustellenhütte. Die BSSID (MAC-Adresse
    /// des Zugangspunkts) ist freiwillig: die App kann eine Baustelle allein am
    /// Netznamen wiedererkennen, die MAC ist die belastbarere Ergänzung.
    /// </summary>
    public static ProjectSiteSignal CreateWifi(Guid tenantId, Guid projectId, string ssid, string? bssid = null)
        => new(Guid.NewGuid(), PruefeBetrieb(tenantId), PruefeProjekt(projectId), "wifi",
            PruefeSsid(ssid), NormalizeBssid(bssid), null, null, null, "manual",
            DateTimeOffset.UtcNow);

    /// <summary>
    /// Bekannter GPS-Punkt mit Radius. Fester Besitz, Baucontainer, Mobilzaun: Die App
    /// erkennt einen wiederkehrenden Standort daran, auch ohne WLAN (Mobilfunk reicht).
    /// </summary>
    public static ProjectSiteSignal CreateGeo(Guid tenantId, Guid projectId, double latitude, double longitude, int radiusMeters = DefaultRadiusMeters)
        => new(Guid.NewGuid(), PruefeBetrieb(tenantId), PruefeProjekt(projectId), "geo",
            null, null, PruefeBreite(latitude), PruefeLaenge(longitude), PruefeRadius(radiusMeters),
            "manual", DateTimeOffset.UtcNow);

    /// <summary>
    /// Hält fest, wer das Signal bestätigt hat und wann.
    /// </summary>
    public void Confirm(Guid employeeId, DateTimeOffset at)
    {
        if (employeeId == Guid.Empty)
            throw new ValidationException(nameof(employeeId), "Die Kennung des Bestaetigenden fehlt.");

        ConfirmedByEmployeeId = employeeId;
        // The given instant is stored in UTC. A later call overwrites the earlier confirmer and
        // time.
        ConfirmedAt = at.ToUniversalTime();
        // UpdatedAt takes the passed confirmation time, not the clock, so it can lie in the past.
        UpdatedAt = ConfirmedAt;
    }

    /// <summary>
    /// Die App hat das Signal beim Ankommen selbst gelernt und schreibt es nachträglich
    /// in die Cloud.
    /// </summary>
    public void MarkAsLearned(Guid employeeId, DateTimeOffset at)
    {
        // Learning always goes through Confirm, so a learned signal carries a confirmer and a
        // confirmation time. Confirm runs first, so a refused confirmer leaves the origin as it was.
        Confirm(employeeId, at);
        Origin = "learned";
    }

    /// <summary>
    /// Streicht das Signal, ohne es zu löschen. Ein falsch gelernter Punkt zieht sonst
    /// jeden Backcheck zur falschen Baustelle, sobald die App ihn wieder hereinzieht.
    /// </summary>
    public void Deactivate()
    {
        // This neither deletes the row nor checks the current state. A repeated call still moves
        // UpdatedAt.
        IsActive = false;
        UpdatedAt = DateTimeOffset.UtcNow;
    }

    public void Activate()
    {
        // The flag is set unconditionally, and UpdatedAt moves even if the signal was already
        // active.
        IsActive = true;
        UpdatedAt = DateTimeOffset.UtcNow;
    }

    /// <summary>
    /// BSSID in kanonischer Schreibweise: Großbuchstaben ohne Trennzeichen. Die App liest
    /// dieselbe Form, eine Abweichung hier wäre ein Zuordnungsfehler, der still kein
    /// Signal fände.
    /// </summary>
    public static string? NormalizeBssid(string? bssid)
        => string.IsNullOrWhiteSpace(bssid)
            ? null
            : new string(bssid.Where(zeichen => zeichen is not (':' or '-' or ' ')).ToArray()).ToUpperInvariant();

    private static Guid PruefeBetrieb(Guid tenantId)
        => tenantId == Guid.Empty ? throw new ValidationException(nameof(tenantId), "TenantId ist erforderlich.") : tenantId;

    private static Guid PruefeProjekt(Guid projectId)
        => projectId == Guid.Empty ? throw new ValidationException(nameof(projectId), "ProjectId ist erforderlich.") : projectId;

    /// <summary>
    /// Only leading and trailing whitespace is removed. Inner spaces stay part of the network name.
    /// </summary>
    private static string PruefeSsid(string ssid)
        => string.IsNullOrWhiteSpace(ssid)
            ? throw new ValidationException(nameof(ssid), "Der WLAN-Name ist erforderlich.")
            : ssid.Trim();

    /// <summary>
    /// IsFinite rejects NaN and infinities. The bounds are inclusive, so the poles at -90 and 90
    /// are valid.
    /// </summary>
    private static double PruefeBreite(double latitude)
        => double.IsFinite(latitude) && latitude is >= -90 and <= 90
            ? latitude
            : throw new ValidationException(nameof(latitude), "Der Breitengrad muss zwischen -90 und 90 liegen.");

    private static double PruefeLaenge(double longitude)
        => double.IsFinite(longitude) && longitude is >= -180 and <= 180
            ? longitude
            : throw new ValidationException(nameof(longitude), "Der Laengengrad muss zwischen -180 und 180 liegen.");

    /// <summary>
    /// Both ends are inclusive: 10 and 10000 pass, 9 and 10001 throw. The default of 75 lies inside
    /// the range.
    /// </summary>
    private static int PruefeRadius(int radiusMeters)
        => radiusMeters is >= MinimumRadiusMeters and <= MaximumRadiusMeters
            ? radiusMeters
            : throw new ValidationException(nameof(radiusMeters), $"Der Radius muss zwischen {MinimumRadiusMeters} und {MaximumRadiusMeters} Metern liegen.");
}
