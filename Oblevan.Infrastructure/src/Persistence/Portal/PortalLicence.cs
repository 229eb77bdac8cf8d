using Oblevan.Core.Licensing;

namespace Oblevan.Infrastructure.Persistence.Portal;

/// <summary>
/// Ein Schluessel, den das Portal an eine Kanzlei ausgestellt hat.
///
/// Neben den Angaben der Gewaehrung werden der ausgegebene Schluessel und sein Fingerabdruck
/// gespeichert (<see cref="Oblevan.Core.Licensing.LicenceCodec"/>).
/// </summary>
public sealed class PortalLicence
{
    public Guid Id { get; private set; }

    public Guid PortalUserId { get; private set; }

    public string Edition { get; private set; } = string.Empty;

    public int? Seats { get; private set; }

    public DateTimeOffset? ValidUntil { get; private set; }

    public DateTimeOffset? MaintenanceUntil { get; private set; }

    public string? Installation { get; private set; }

    /// <summary>
    /// Der Schluessel, wie er an den Mandanten gegeben wird.
    /// </summary>
    public string KeyJson { get; private set; } = string.Empty;

    public string KeyFingerprint { get; private set; } = string.Empty;

    public DateTimeOffset IssuedAt { get; private set; }

    public string State { get; private set; } = "active";

    public DateTimeOffset? SuspendedAt { get; private set; }

    public DateTimeOffset? LastCheckedAt { get; private set; }

    private PortalLicence()
    {
        // EF Core benoetigt einen parameterlosen Konstruktor.
    }

    private PortalLicence(
        Guid id,
        Guid portalUserId,
        string edition,
        int? seats,
        DateTimeOffset? validUntil,
        DateTimeOffset? maintenanceUntil,
        string? installation,
        string keyJson,
        string keyFingerprint,
        DateTimeOffset issuedAt)
    {
        Id = id;
        PortalUserId = portalUserId;
        Edition = edition;
        Seats = seats;
        ValidUntil = validUntil;
        MaintenanceUntil = maintenanceUntil;
        Installation = installation;
        KeyJson = keyJson;
        KeyFingerprint = keyFingerprint;
        IssuedAt = issuedAt;
        State = "active";
    }

    /// <summary>
    /// Bewahrt einen Schluessel. Die Gewaehrung wird vorher geprueft.
    /// </summary>
    public static PortalLicence Create(
        Guid portalUserId,
        LicenceGrant grant,
        string keyJson,
        DateTimeOffset issuedAt,
        Guid? id = null)
    {
        // These checks run before the grant is validated, so a null or blank key text fails with
        // an argument exception.
        ArgumentNullException.ThrowIfNull(grant);
        ArgumentException.ThrowIfNullOrWhiteSpace(keyJson);

        // Validation runs before anything is copied, so an invalid grant yields no entity.
        grant.EnsureValid();

        // A caller-supplied id is used as is; otherwise a new one is drawn.
        return new PortalLicence(
            id: id ?? Guid.NewGuid(),
            portalUserId: portalUserId,
            edition: grant.Edition,
            seats: grant.Seats,
            validUntil: grant.ValidUntil,
            maintenanceUntil: grant.MaintenanceUntil,
            installation: grant.Installation,
            keyJson: keyJson,
            keyFingerprint: LicenceCodec.Fingerprint(new Licence([grant])),
            issuedAt: issuedAt);
    }

    /// <summary>
    /// Die gespeicherten Angaben als Gewaehrung.
    /// </summary>
    public LicenceGrant ToGrant() =>
        new(Edition, Seats, ValidUntil, MaintenanceUntil, Installation);

    /// <summary>
    /// Dieselben Angaben als <see cref="Licence"/> mit genau einer Gewaehrung.
    /// </summary>
    public Licence ToLicence() => new([ToGrant()]);

    public bool IsSuspended =>
        string.Equals(State, "suspended", StringComparison.Ordinal);

    /// <summary>
    /// Legt den Schluessel still.
    /// </summary>
    /// <returns>
    /// Wahr, wenn der Schluessel stillgelegt wurde, unwahr, wenn er es schon war.
    /// </returns>
    public bool Suspend(DateTimeOffset now)
    {
        // A second suspend leaves the first SuspendedAt in place and returns false.
        if (IsSuspended)
        {
            return false;
        }

        State = "suspended";
        SuspendedAt = now;
        return true;
    }

    /// <summary>
    /// Nimmt einen stillgelegten Schluessel wieder in Betrieb.
    /// </summary>
    /// <returns>
    /// Wahr, wenn der Schluessel ruhte, unwahr, wenn er es nicht tat.
    /// </returns>
    public bool Resume()
    {
        if (!IsSuspended)
        {
            return false;
        }

        State = "active";
        // Clearing SuspendedAt keeps it set only while the state is suspended.
        SuspendedAt = null;
        return true;
    }

    public void MarkChecked(DateTimeOffset now)
    {
        // The value is overwritten on every call with no check of the state, so a suspended
        // licence can still be marked checked.
        LastCheckedAt = now;
    }
}
