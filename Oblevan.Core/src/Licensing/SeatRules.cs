using Oblevan.Core.Entities;
using Oblevan.Core.Exceptions;

namespace Oblevan.Core.Licensing;

/// <summary>
/// Die Platzregel an der Anlegestelle (LIZENZ-08, D-08/D-09).
/// </summary>
/// <remarks>
/// <para>
/// <c>Seats</c> ist kein Abrechnungszähler, sondern die Anzahl der
/// <b>aktiv geführten Mitarbeiter</b>. Deshalb greift die Regel
/// nur dort, wo ein Mitarbeiter entsteht; ein nachträgliches Zählen über
/// alle Mitarbeiter träfe vorhandene Firmen mit bestehenden Mitarbeitern
/// zu Unrecht.
/// </para>
/// <para>
/// Reine Regel, kein Zustand; <c>DateTimeOffset.UtcNow</c> taucht hier nicht
/// auf - der Prüfzeitpunkt wird vom Aufrufer geliefert.
/// </para>
/// </remarks>
public static class SeatRules
{
    /// <summary>
    /// Lässt eine Belegung nur unter der Platzzusage zu.
    /// </summary>
    /// <param name="licence">Die führende Lizenz, deren Platzzusage geprüft wird.</param>
    /// <param name="employees">Alle Mitarbeiter der Firma, auch deaktivierte.</param>
    /// <param name="at">Der Zeitpunkt der Prüfung.</param>
    /// <exception cref="ValidationException">
    /// Wenn bereits so viele oder mehr Mitarbeiter aktiv sind, wie die Lizenz
    /// zusagt. Die Nachricht erklärt den Nachkauf (LIZENZ-08), macht aber
    /// keine bestehenden Daten unzugänglich.
    /// </exception>
    public static void EnsureRoom(Licence licence,
                                  IEnumerable<Employee> employees, DateTimeOffset at)
    {
        ArgumentNullException.ThrowIfNull(licence);
        ArgumentNullException.ThrowIfNull(employees);

        // A null seat count means the licence makes no promise at this time, so no limit applies
        // and creation is always allowed.
        if (licence.Seats(at) is not { } zugesagt)
        {
            return;
        }

        // Only active employees count here; deactivated ones in the passed list occupy no seat, so
        // deactivating frees a seat.
        var belegt = Aktiv(employees);
        // Strictly less-than, because the employee about to be created needs a free seat: with 5
        // seats, 4 active passes and 5 active throws.
        if (belegt < zugesagt)
        {
            return;
        }

        // More active than promised (e.g. 7 active on 5 seats) names the actual count; exactly
        // full says all seats are taken.
        var grund = belegt > zugesagt
            ? $"aktiv sind bereits {belegt}"
            : "alle sind belegt";

        // Only creation is blocked; existing employees and their data stay usable, as the message
        // tells the user.
        throw new ValidationException(
            "seats",
            $"Ihre Lizenz umfasst {Plaetze(zugesagt)}, {grund}. Es lässt sich kein weiterer " +
            "Mitarbeiter anlegen - bitte ein Nutzerpaket nachkaufen oder zuvor einen Mitarbeiter " +
            "deaktivieren. Erfassung und Auswertung laufen unverändert weiter.");
    }

    /// <summary>
    /// Zählt die aktiv geführten Mitarbeiter - derselbe Wert, auf dem auch
    /// die Platzregel basiert.
    /// </summary>
    /// <exception cref="ArgumentNullException">
    /// Wenn <paramref name="employees"/> fehlt.
    /// </exception>
    public static int Belegt(IEnumerable<Employee> employees)
    {
        ArgumentNullException.ThrowIfNull(employees);
        return Aktiv(employees);
    }

    /// <summary>
    /// Die zum Zeitpunkt gültige Platzzusage (D-07, D-09).
    /// </summary>
    /// <remarks>
    /// Null, wo die Lizenz keine Zusage macht - die Anzeige zeigt dann nur
    /// den belegten Stand ohne «von n».
    /// </remarks>
    /// <exception cref="ArgumentNullException">
    /// Wenn <paramref name="licence"/> fehlt.
    /// </exception>
    public static int? Zugesagt(Licence licence, DateTimeOffset at)
    {
        ArgumentNullException.ThrowIfNull(licence);
        return licence.Seats(at);
    }

    /// <summary>
    /// Zählt die aktiv geführten Mitarbeiter. Ein deaktivierter Mitarbeiter
    /// belegt keinen Platz.
    /// </summary>
    private static int Aktiv(IEnumerable<Employee> employees)
    {
        var anzahl = 0;
        foreach (var employee in employees)
        {
            if (employee.IsActive)
            {
                anzahl++;
            }
        }

        return anzahl;
    }

    /// <summary>
    /// Singular wording only for exactly one seat; 0 and 2+ use the plural.
    /// </summary>
    private static string Plaetze(int anzahl) =>
        anzahl == 1 ? "1 Platz" : $"{anzahl} Plätze";
}
