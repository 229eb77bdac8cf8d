using Oblevan.Core.Exceptions;
using Oblevan.Core.Licensing;

namespace Oblevan.Infrastructure.Persistence.Portal;

/// <summary>
/// Ein Ereignis, das ein Konto an einem seiner Schluessel erlebt hat. Eine Zeile je Ereignis;
/// sie berichtet, was geschehen ist.
/// </summary>
public sealed class PortalLicenceEvent
{
    /// <summary>
    /// Hoechstlaenge des Detailtexts; laengere Texte werden abgeschnitten.
    /// </summary>
    public const int MaximumDetailLength = 500;

    public Guid Id { get; private set; }

    public Guid PortalUserId { get; private set; }

    /// <summary>
    /// Der Schluessel. Frei bei Ereignissen, die keinen Schluessel betreffen.
    /// </summary>
    public Guid? PortalLicenceId { get; private set; }

    /// <summary>
    /// Einer der Werte aus <see cref="LicenceEventKinds"/>.
    /// </summary>
    public string Kind { get; private set; } = string.Empty;

    /// <summary>
    /// Ein kurzer Satz, was war.
    /// </summary>
    public string? Detail { get; private set; }

    public DateTimeOffset At { get; private set; }

    private PortalLicenceEvent()
    {
        // EF Core benoetigt einen parameterlosen Konstruktor.
    }

    private PortalLicenceEvent(
        Guid id,
        Guid portalUserId,
        Guid? portalLicenceId,
        string kind,
        string? detail,
        DateTimeOffset at)
    {
        Id = id;
        PortalUserId = portalUserId;
        PortalLicenceId = portalLicenceId;
        Kind = kind;
        Detail = detail;
        At = at;
    }

    /// <summary>
    /// Legt einen Eintrag an. Den Zeitpunkt gibt der Aufrufer vor.
    /// </summary>
    public static PortalLicenceEvent Create(
        Guid portalUserId,
        Guid? portalLicenceId,
        string kind,
        DateTimeOffset at,
        string? detail = null)
    {
        // Only the account is required. A null licence id is allowed for events that concern no
        // key.
        if (portalUserId == Guid.Empty)
        {
            throw new ValidationException(
                nameof(portalUserId),
                "Zu einem Ereignis gehoert ein Konto.");
        }

        if (!LicenceEventKinds.IsKnown(kind))
        {
            throw new ValidationException(
                nameof(kind),
                $"Unbekannte Art '{kind}'. Erlaubt: {string.Join(", ", LicenceEventKinds.All)}.");
        }

        // Unlike a request note, an overlong detail is cut rather than rejected: 620 characters
        // after trimming keep the first 500. A blank detail becomes an empty string, not null.
        string? begruendung = detail?.Trim();
        if (begruendung is not null && begruendung.Length > MaximumDetailLength)
        {
            begruendung = begruendung[..MaximumDetailLength];
        }

        // Each call draws a new id. The caller's timestamp is stored unchanged, so the events of
        // one action can share the same At.
        return new PortalLicenceEvent(
            Guid.NewGuid(),
            portalUserId,
            portalLicenceId,
            kind,
            begruendung,
            at);
    }
}
