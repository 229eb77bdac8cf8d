using Oblevan.Core.Entities;
using Oblevan.Core.Exceptions;

namespace Oblevan.Core.Services;

/// <summary>
/// Die Regeln des Geschäftsfalls Abwesenheit. Verworfene Anträge (Status «rejected») zählen nicht
/// zu einer Überschneidung.
/// </summary>
public static class AbsenceRules
{
    /// <summary>
    /// Wirft, wenn sich der neue Antrag mit einem vorhandenen desselben Mitarbeiters und derselben Art
    /// überschneidet. Der neue Antrag selbst (gleiche Id) in <paramref name="existing"/> zählt nicht.
    /// </summary>
    public static void EnsureNoOverlap(IEnumerable<Absence> existing, Absence neu)
    {
        ArgumentNullException.ThrowIfNull(existing);
        ArgumentNullException.ThrowIfNull(neu);

        foreach (var absence in existing)
        {
            // Skipping the same Id lets an edited request be checked against the stored list that
            // still contains it.
            if (absence.Id == neu.Id || absence.EmployeeId != neu.EmployeeId || absence.Kind != neu.Kind)
                continue;
            // The status comparison is exact and case-sensitive.
            if (absence.Status == "rejected")
                continue;
            // Both ranges include their end days, so touching ranges count as overlapping.
            // Existing 03.–05. and new 05.–07. throws.
            if (absence.LastDay < neu.FirstDay || absence.FirstDay > neu.LastDay)
                continue;
            throw new ValidationException(
                "range",
                $"Der Zeitraum überschneidet sich mit einer vorhandenen Abwesenheit vom {Tag(absence.FirstDay)} bis {Tag(absence.LastDay)}.");
        }
    }

    /// <summary>Die Arbeitstage der Abwesenheit nach dem Arbeitskalender.</summary>
    public static int WorkingDays(Absence absence, WorkCalendar calendar)
    {
        ArgumentNullException.ThrowIfNull(absence);
        ArgumentNullException.ThrowIfNull(calendar);

        return calendar.WorkingDays(absence.FirstDay, absence.LastDay);
    }

    /// <summary>Ein angezeigter Tag – <c>dd.MM.yyyy</c> für die Meldung einer Überschneidung.</summary>
    public static string Tag(DateOnly day) =>
        day.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
}
