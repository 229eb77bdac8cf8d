using Oblevan.Core.Constants;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;

namespace Oblevan.Core.Entities;

/// <summary>
/// Urlaub, Krankheit und andere Abwesenheiten eines Beschäftigten für einen
/// Zeitraum von Kalendertagen.
///
/// Zwei Wege, ein Schema. Ein Urlaub beginnt als Antrag und wird vom Chef
/// entschieden; was der Chef selbst erfasst, gilt sofort als genehmigt. Ein
/// entschiedener Antrag wird nicht mehr geändert – eine Änderung ist ein neuer
/// Antrag.
///
/// Ein Eintrag deckt einen Zeitraum lückenlos ab, Wochenenden und Feiertage
/// eingeschlossen.
/// </summary>
public class Absence : IAuditable, ITenantScoped
{
    /// <summary>
    /// 366 allows one whole leap year. For example, 01.01 to 31.12 of a leap year counts 366 days.
    /// </summary>
    public const int MaximumDays = 366;

    public const int MaximumNoteLength = 500;

    public Guid Id { get; private set; }

    /// <summary>Mandantengrenze.</summary>
    public Guid TenantId { get; private set; }

    public Guid EmployeeId { get; private set; }

    /// <summary>Art der Abwesenheit (siehe AbsenceKinds).</summary>
    public string Kind { get; private set; } = string.Empty;

    public DateOnly FirstDay { get; private set; }

    public DateOnly LastDay { get; private set; }

    public string? Note { get; private set; }

    /// <summary>Stand des Antrags (siehe AbsenceStatuses).</summary>
    public string Status { get; private set; } = "submitted";

    public Guid? DecidedBy { get; private set; }

    public DateTimeOffset? DecidedAt { get; private set; }

    public DateTimeOffset CreatedAt { get; private set; }

    public DateTimeOffset? UpdatedAt { get; private set; }

    /// <summary>Kalendertage im Zeitraum, Wochenenden eingeschlossen.</summary>
    public int Days => LastDay.DayNumber - FirstDay.DayNumber + 1;

    /// <summary>Ob der Antrag noch entschieden werden muss.</summary>
    public bool IsOpen => AbsenceStatuses.IsOpen(Status);

    /// <summary>Ob der Tag in den Zeitraum fällt – die Grenzen gehören hinein.</summary>
    public bool Covers(DateOnly day) => day >= FirstDay && day <= LastDay;

    /// <summary>
    /// Leaves Kind empty and Status at "submitted". Only the factories produce a validated state.
    /// </summary>
    private Absence()
    {
    }

    private Absence(
        Guid id,
        Guid tenantId,
        Guid employeeId,
        string kind,
        DateOnly firstDay,
        DateOnly lastDay,
        string? note,
        string status,
        Guid? decidedBy,
        DateTimeOffset? decidedAt,
        DateTimeOffset createdAt)
    {
        Id = id;
        TenantId = tenantId;
        EmployeeId = employeeId;
        Kind = kind;
        FirstDay = firstDay;
        LastDay = lastDay;
        Note = note;
        Status = status;
        DecidedBy = decidedBy;
        DecidedAt = decidedAt;
        CreatedAt = createdAt;
    }

    /// <summary>
    /// Der Urlaubsantrag des Beschäftigten. Bleibt offen, bis der Chef
    /// entscheidet.
    /// </summary>
    public static Absence Request(Guid tenantId, Guid employeeId, DateOnly firstDay, DateOnly lastDay, string? note = null)
        => Build(tenantId, employeeId, "vacation", firstDay, lastDay, note,
            "submitted", null, null);

    /// <summary>Die Erfassung durch den Chef – gilt sofort als genehmigt.</summary>
    public static Absence Record(Guid tenantId, Guid employeeId, string kind, DateOnly firstDay, DateOnly lastDay, Guid recordedBy, string? note = null)
    {
        // A recorded entry is already decided: the recorder becomes DecidedBy, and the current UTC
        // time becomes DecidedAt.
        if (recordedBy == Guid.Empty)
        {
            throw new ValidationException(nameof(recordedBy), "Wer erfasst, ist erforderlich.");
        }

        return Build(tenantId, employeeId, kind, firstDay, lastDay, note,
            "approved", recordedBy, DateTimeOffset.UtcNow);
    }

    /// <summary>Ein Bestand aus dem Import nachstellen, mit Id, Stand und Entscheidung.</summary>
    public static Absence Import(
        Guid id, Guid tenantId, Guid employeeId, string kind, DateOnly firstDay, DateOnly lastDay,
        string? note, string status, Guid? decidedBy, DateTimeOffset? decidedAt, DateTimeOffset createdAt)
    {
        // Import is the only path that takes Id and CreatedAt from the caller. Kind, days and note
        // still pass through Build.
        if (id == Guid.Empty)
        {
            throw new ValidationException(nameof(id), "Id ist erforderlich.");
        }

        // Only the status itself is checked here. DecidedBy and DecidedAt are taken as given.
        if (!AbsenceStatuses.IsKnown(status))
        {
            throw new ValidationException(nameof(status), $"Unbekannter Stand '{status}'.");
        }

        return Build(tenantId, employeeId, kind, firstDay, lastDay, note, status, decidedBy, decidedAt, id, createdAt);
    }

    /// <summary>Der Chef genehmigt den offenen Antrag.</summary>
    public void Approve(Guid decidedBy, DateTimeOffset at) => Decide("approved", decidedBy, at);

    /// <summary>Der Chef lehnt ab – der Eintrag bleibt mit seiner Entscheidung erhalten.</summary>
    public void Reject(Guid decidedBy, DateTimeOffset at) => Decide("rejected", decidedBy, at);

    private void Decide(string status, Guid decidedBy, DateTimeOffset at)
    {
        // The decider is checked before the state. An empty decider therefore fails on decidedBy
        // even for a request that is already decided.
        if (decidedBy == Guid.Empty)
        {
            throw new ValidationException(nameof(decidedBy), "Wer entscheidet, ist erforderlich.");
        }

        // A request is decided exactly once. After approval or rejection, every further Approve or
        // Reject throws.
        if (!IsOpen)
        {
            throw new ValidationException(
                "status",
                "Der Antrag ist schon entschieden. Eine Aenderung ist ein neuer Antrag.");
        }

        Status = status;
        DecidedBy = decidedBy;
        DecidedAt = at;
        // The decision time also counts as the last change.
        UpdatedAt = at;
    }

    private static Absence Build(
        Guid tenantId,
        Guid employeeId,
        string kind,
        DateOnly firstDay,
        DateOnly lastDay,
        string? note,
        string status,
        Guid? decidedBy,
        DateTimeOffset? decidedAt,
        Guid? id = null,
        DateTimeOffset? createdAt = null)
    {
        if (tenantId == Guid.Empty)
        {
            throw new ValidationException(nameof(tenantId), "TenantId ist erforderlich.");
        }

        if (employeeId == Guid.Empty)
        {
            throw new ValidationException(nameof(employeeId), "EmployeeId ist erforderlich.");
        }

        if (!AbsenceKinds.IsKnown(kind))
        {
            throw new ValidationException(nameof(kind), $"Unbekannte Art '{kind}'.");
        }

        // default(DateOnly) (01.01.0001) counts as missing. A missing end is also reported under
        // firstDay.
        if (firstDay == default || lastDay == default)
        {
            throw new ValidationException(nameof(firstDay), "Zeitraum ist erforderlich.");
        }

        if (lastDay < firstDay)
        {
            throw new ValidationException(nameof(lastDay), "Das Ende darf nicht vor dem Beginn liegen.");
        }

        // Both bounds count. 05.03 to 05.03 gives 1 day, and 01.03 to 31.03 gives 31.
        int days = lastDay.DayNumber - firstDay.DayNumber + 1;
        if (days > MaximumDays)
        {
            throw new ValidationException(nameof(lastDay), $"Eine Abwesenheit umfasst hoechstens {MaximumDays} Tage.");
        }

        return new Absence(
            id: id ?? Guid.NewGuid(),
            tenantId: tenantId,
            employeeId: employeeId,
            kind: kind,
            firstDay: firstDay,
            lastDay: lastDay,
            note: Normalize(note),
            status: status,
            decidedBy: decidedBy,
            decidedAt: decidedAt,
            createdAt: createdAt ?? DateTimeOffset.UtcNow);
    }

    private static string? Normalize(string? note)
    {
        // Empty or whitespace-only notes are stored as null, never as "".
        if (string.IsNullOrWhiteSpace(note))
        {
            return null;
        }

        string trimmed = note.Trim();
        // The length is checked after trimming, so 500 characters with surrounding spaces still
        // pass.
        if (trimmed.Length > MaximumNoteLength)
        {
            throw new ValidationException(nameof(note), $"Eine Notiz umfasst hoechstens {MaximumNoteLength} Zeichen.");
        }

        return trimmed;
    }
}
