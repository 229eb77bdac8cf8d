using Oblevan.Core.Exceptions;
using Oblevan.Core.Licensing;

namespace Oblevan.Infrastructure.Persistence.Portal;

/// <summary>
/// Ein Wunsch, den ein Konto an den Lieferanten stellt, und ob der erfuellt ist.
///
/// Die Wunschsorten stehen in <see cref="LicenceRequestKinds"/>.
/// </summary>
public sealed class PortalLicenceRequest
{
    /// <summary>
    /// Hoechstlaenge der freien Notiz zu einem Wunsch.
    /// </summary>
    public const int MaximumNoteLength = 500;

    public Guid Id { get; private set; }

    public Guid PortalUserId { get; private set; }

    /// <summary>
    /// Der Schluessel, dessen Aenderung gewuenscht wird. Frei bei Wuenschen, die keinen
    /// Schluessel betreffen.
    /// </summary>
    public Guid? PortalLicenceId { get; private set; }

    /// <summary>
    /// Einer der Werte aus <see cref="LicenceRequestKinds"/>.
    /// </summary>
    public string Kind { get; private set; } = string.Empty;

    /// <summary>
    /// Bei einem <c>"seats"</c>-Wunsch gefuellt: die gewuenschte Zahl der Nutzer.
    /// Bei den anderen Wunschsorten frei.
    /// </summary>
    public int? DesiredSeats { get; private set; }

    /// <summary>
    /// Bei einem <c>"validity"</c>-Wunsch gefuellt: das Ende, das der Anfragende haben moechte.
    /// Frei bei den anderen Sorten.
    /// </summary>
    public DateTimeOffset? DesiredUntil { get; private set; }

    /// <summary>
    /// Freie Worte zum Wunsch.
    /// </summary>
    public string? Note { get; private set; }

    /// <summary>
    /// <c>"open"</c>, bis der Wunsch erledigt ist, danach <c>"done"</c>.
    /// </summary>
    public string State { get; private set; } = "open";

    public DateTimeOffset CreatedAt { get; private set; }

    /// <summary>
    /// Der Zeitpunkt, zu dem der Wunsch erledigt wurde; frei, solange er offen ist.
    /// </summary>
    public DateTimeOffset? DoneAt { get; private set; }

    /// <summary>
    /// Ob der Wunsch noch offen ist.
    /// </summary>
    public bool IsOpen => string.Equals(State, "open", StringComparison.Ordinal);

    private PortalLicenceRequest()
    {
        // EF Core benoetigt einen parameterlosen Konstruktor.
    }

    private PortalLicenceRequest(
        Guid id,
        Guid portalUserId,
        Guid? portalLicenceId,
        string kind,
        int? desiredSeats,
        DateTimeOffset? desiredUntil,
        string? note,
        DateTimeOffset createdAt)
    {
        Id = id;
        PortalUserId = portalUserId;
        PortalLicenceId = portalLicenceId;
        Kind = kind;
        DesiredSeats = desiredSeats;
        DesiredUntil = desiredUntil;
        Note = note;
        CreatedAt = createdAt;
        State = "open";
    }

    /// <summary>
    /// Stellt einen Wunsch und prueft, dass jede Wunschsorte die Felder mitbringt, die zu ihr
    /// gehoeren. Felder, die nicht zur Sorte gehoeren, werden nicht uebernommen.
    /// </summary>
    public static PortalLicenceRequest Create(
        Guid portalUserId,
        Guid? portalLicenceId,
        string kind,
        int? desiredSeats,
        DateTimeOffset? desiredUntil,
        string? note,
        DateTimeOffset createdAt)
    {
        // The kind is trimmed before the check and stored trimmed. A null kind becomes empty and
        // fails the check.
        string sorte = kind?.Trim() ?? string.Empty;
        if (!LicenceRequestKinds.IsKnown(sorte))
        {
            throw new ValidationException(
                nameof(kind),
                $"Unbekannte Art '{kind}'. Erlaubt: {string.Join(", ", LicenceRequestKinds.All)}.");
        }

        // The note is normalized before the switch, so a blank note counts as missing for binding
        // and other.
        string? freitext = NormalizeNote(note);

        // There is no default branch because IsKnown has already rejected unknown kinds. A kind
        // added to LicenceRequestKinds but not named here passes with no field check.
        switch (sorte)
        {
            case "seats":
                if (desiredSeats is null)
                {
                    // "seats" and "until" are fixed field names for the caller, not parameter
                    // names.
                    throw new ValidationException(
                        "seats",
                        "Zu einem Wunsch nach mehr Nutzern gehoert eine Zahl.");
                }

                // Both bounds are inclusive: 1 and 100000 pass, 0 and 100001 fail.
                if (desiredSeats is < 1 or > 100000)
                {
                    throw new ValidationException(
                        "seats",
                        "Die Zahl der Nutzer muss zwischen 1 und 100000 liegen.");
                }

                break;
            case "validity":
                if (desiredUntil is null)
                {
                    throw new ValidationException(
                        "until",
                        "Zu einem Wunsch nach laengerer Laufzeit gehoert ein Datum.");
                }

                // The end must be strictly later than createdAt, so an end equal to the creation
                // time is refused.
                if (desiredUntil <= createdAt)
                {
                    throw new ValidationException(
                        "until",
                        "Das Datum muss in der Zukunft liegen.");
                }

                break;
            case "binding":
            case "other":
                if (freitext is null)
                {
                    throw new ValidationException(
                        nameof(note),
                        "Dazu gehoert ein Satz, was gewuenscht ist.");
                }

                break;
        }

        // Fields that do not belong to the kind are dropped: a validity request sent with 5 seats
        // stores null seats. The note is kept for every kind.
        return new PortalLicenceRequest(
            Guid.NewGuid(),
            portalUserId,
            portalLicenceId,
            sorte,
            desiredSeats: sorte == "seats" ? desiredSeats : null,
            desiredUntil: sorte == "validity" ? desiredUntil : null,
            note: freitext,
            createdAt);
    }

    /// <summary>
    /// Nimmt den Wortlaut eines Wunsches an: ohne Abstaende an beiden Enden, und das Nichts bleibt
    /// Nichts, nicht ein leerer Text. Ein zu langer Text wird abgelehnt.
    /// </summary>
    public static string? NormalizeNote(string? note)
    {
        // Whitespace-only input becomes null. Exactly 500 characters after trimming pass; 501
        // throw rather than being cut.
        string? freitext = note?.Trim();
        if (string.IsNullOrEmpty(freitext))
        {
            return null;
        }

        if (freitext.Length <= MaximumNoteLength)
        {
            return freitext;
        }

        throw new ValidationException(
            nameof(note),
            $"Die Notiz darf hoechstens {MaximumNoteLength} Zeichen lang sein.");
    }

    /// <summary>
    /// Hakt einen offenen Wunsch ab und haelt die Erledigungszeit in <c>DoneAt</c> fest. Ein Wunsch,
    /// der nicht mehr offen ist, bleibt unberuehrt.
    /// </summary>
    /// <param name="now">Wann. Der Aufrufer gibt die Zeitmarke vor.</param>
    public void Complete(DateTimeOffset now)
    {
        // Repeated calls keep the first DoneAt.
        if (!IsOpen)
        {
            return;
        }

        State = "done";
        DoneAt = now;
    }
}
