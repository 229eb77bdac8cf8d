/*
 * Lists all stored absences with employee names, day counts and working-day counts, lets the user
 * approve or reject an open one, and records a new absence for one employee. Loading reads
 * absences, employees, the company and its holidays in one service scope, builds a WorkCalendar
 * from them, and rebuilds the rows newest first while keeping the selection by id. Approving,
 * rejecting and recording each open their own scope, resolve the deciding owner through
 * WerEntscheidetAsync, save, and then reload so the rows and hint texts match the store. Follow-up
 * steps after a write run only when RunAsync reports success.
 */
using System.Linq;
using Oblevan.Core.Entities;
using Oblevan.Core.Interfaces;
using Oblevan.Core.Services;
using Oblevan.Desktop.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace Oblevan.Desktop.ViewModels;

/// <summary>
/// Abwesenheiten - und die zweite Liste der universalen Entscheidungsweiche.
/// </summary>
/// <remarks>
/// Im Einzelplatz ist der eingeloggte Eigentümer der Entscheider - es gibt
/// keinen anderen. Eine hier genehmigte Abwesenheit wird damit sofort für die
/// Lohnübergabe und für die Planung verbindlich; ein Antrag aber, den nur das
/// Import-System eingelesen hat, wartet auf genau diesen Klick.
/// </remarks>
public sealed partial class AbsencesViewModel : PageViewModel
{
    /// <summary>
    /// Null only when the parameterless preview constructor was used; loading and every command
    /// dereference it with !, so those paths need the host constructor.
    /// </summary>
    private readonly DesktopHost? _host;

    [ObservableProperty]
    private IReadOnlyList<AbsenceRow> _rows = [];

    /// <summary>
    /// Changing the selection re-raises CanDecide, so the approve and reject bindings follow the
    /// newly selected row.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanDecide))]
    private AbsenceRow? _selected;

    // --- Erfassen -----------------------------------------------------------

    /// <summary>Ohne „alle“ - erfasst wird immer für eine Person.</summary>
    [ObservableProperty]
    private IReadOnlyList<FilterOption> _employees = [];

    [ObservableProperty]
    private FilterOption? _newEmployee;

    /// <summary>
    /// Defaults to the current local time; recording uses only its date part.
    /// </summary>
    [ObservableProperty]
    private DateTimeOffset? _newFirstDay = DateTimeOffset.Now;

    /// <summary>
    /// Null means a one-day absence: recording then uses the first day as the last day as well.
    /// </summary>
    [ObservableProperty]
    private DateTimeOffset? _newLastDay;

    /// <summary>Urlaub oder Krankmeldung.</summary>
    public IReadOnlyList<KindOption> Kinds { get; } =
    [
        new KindOption("vacation", "Urlaub"),
        new KindOption("sickness", "Krankmeldung"),
    ];

    [ObservableProperty]
    private KindOption? _selectedKind;

    [ObservableProperty]
    private string? _note;

    public AbsencesViewModel(DesktopHost host)
    {
        ArgumentNullException.ThrowIfNull(host);
        _host = host;
        // Preselects the first kind, vacation, so recording works without choosing a kind first.
        _selectedKind = Kinds[0];
    }

    /// <summary>Nur für den Design-Previewer.</summary>
    public AbsencesViewModel()
    {
        _selectedKind = Kinds[0];
    }

    public override string Title => "Abwesenheiten";

    public override string Description =>
        "Urlaub genehmigen oder ablehnen, Abwesenheiten erfassen - beides an einer Stelle.";

    public override string? RequiredFeature => "AbsenceManagement";

    /// <summary>
    /// Hinweis and HasNoRows are computed from Rows without notifications of their own, so
    /// LoadCoreAsync raises their change events by hand after replacing Rows.
    /// </summary>
    public bool HasNoRows => Rows.Count == 0;

    public bool CanDecide => Selected?.IsOpen ?? false;

    public string Hinweis
    {
        get
        {
            if (Rows.Count == 0)
            {
                return "Noch keine Abwesenheit erfasst.";
            }

            // Example: five rows, two of them open, give "5 Abwesenheit(en), davon 2 offen."
            var offen = Rows.Count(zeile => zeile.IsOpen);
            return offen == 0
                ? $"{Rows.Count} Abwesenheit(en), keine offen."
                : $"{Rows.Count} Abwesenheit(en), davon {offen} offen.";
        }
    }

    public string ErfassenHinweis =>
        "Eintragen heißt entscheiden: eine hier erfasste Abwesenheit gilt sofort. " +
        "Ein Urlaub aus der App kommt über die Austauschdatei als Antrag und wartet auf Genehmigung.";

    protected override Task LoadCoreAsync() =>
        RunAsync(async () =>
        {
            // All reads share one scope and come back as a tuple, so building the rows happens
            // after the scope has ended.
            var ergebnis = await _host!.Scopes.UseAsync(async dienste =>
            {
                var stammdaten = dienste.GetRequiredService<IMasterDataStore>();

                var abwesenheiten = await dienste.GetRequiredService<IAbsenceStore>()
                    .ListAsync();

                var personen = await stammdaten.ListEmployeesAsync(includeInactive: false);
                var firma = await stammdaten.FindCompanyAsync();
                var feiertage = await stammdaten.ListCompanyHolidaysAsync();

                return (abwesenheiten, personen, firma, feiertage);
            });

            var (abwesenheiten, personen, firma, feiertage) = ergebnis;
            // Only employees returned by this query get a name; absences or decisions of anyone
            // else show as "unbekannt". ToDictionary throws if an id appears twice.
            var namen = personen.ToDictionary(
                person => person.Id,
                person => person.Name);

            // Without a company the region falls back to "none"; the stored holidays are passed in
            // either way.
            var kalender = new WorkCalendar(
                firma?.HolidayRegion ?? "none",
                feiertage.Select(tag => new Holiday(tag.Day, tag.Name)));

            // The selected id is kept before Rows is replaced, because the old row object is not
            // part of the new list; if that absence is gone, the selection becomes null.
            var merke = Selected?.Id;
            Rows =
            [
                .. abwesenheiten
                    .OrderByDescending(eintrag => eintrag.FirstDay)
                    .ThenByDescending(eintrag => eintrag.CreatedAt)
                    .Select(eintrag => Zeile(eintrag, namen, kalender)),
            ];
            Selected = merke is { } kennung
                ? Rows.FirstOrDefault(zeile => zeile.Id == kennung)
                : null;

            Employees = [.. personen.Where(person => person.IsActive)
                .Select(person => new FilterOption(person.Id, person.Name))];
            // ??= keeps an employee the user already picked across reloads and only falls back to
            // the first entry when none is chosen.
            NewEmployee ??= Employees.Count > 0 ? Employees[0] : null;

            OnPropertyChanged(nameof(Hinweis));
            OnPropertyChanged(nameof(HasNoRows));
        });

    [RelayCommand]
    private Task GenehmigenAsync() => EntscheideAsync(genehmigen: true);

    [RelayCommand]
    private Task AblehnenAsync() => EntscheideAsync(genehmigen: false);

    /// <summary>
    /// Erfasst eine Abwesenheit direkt als beschlossen.
    /// </summary>
    [RelayCommand]
    private async Task ErfassenAsync()
    {
        // Each check sets Error and returns before any store is touched.
        if (NewEmployee?.Id is not { } person)
        {
            Error = "Erst einen Mitarbeiter wählen.";
            return;
        }

        if (NewFirstDay is not { } anfang)
        {
            Error = "Der erste Tag fehlt.";
            return;
        }

        // Only the calendar dates count; a first day with no last day records a single day, from
        // that day to the same day.
        var erster = DateOnly.FromDateTime(anfang.Date);
        var letzter = NewLastDay is { } ende
            ? DateOnly.FromDateTime(ende.Date)
            : erster;
        var art = SelectedKind?.Kind ?? "vacation";

        var erfolg = await RunAsync(async () =>
        {
            await _host!.Scopes.UseAsync(async dienste =>
            {
                var abwesenheiten = dienste.GetRequiredService<IAbsenceStore>();
                var stammdaten = dienste.GetRequiredService<IMasterDataStore>();

                // Throwing here ends the operation before anything is added or saved.
                var firma = await stammdaten.FindCompanyAsync()
                    ?? throw new Oblevan.Core.Exceptions.ValidationException(
                        "tenantId", "Es gibt noch keine Firma.");

                var wer = await WerEntscheidetAsync(stammdaten);

                var eintrag = Absence.Record(
                    firma.Id, person, art, erster, letzter,
                    recordedBy: wer,
                    note: Note);

                // The new entry is checked against every stored absence of this person; Add and
                // SaveChangesAsync run only if EnsureNoOverlap returns normally.
                var bereits = await abwesenheiten.ListAsync(employeeId: person);
                AbsenceRules.EnsureNoOverlap(bereits, eintrag);

                abwesenheiten.Add(eintrag);
                await abwesenheiten.SaveChangesAsync();
            });
        });

        if (!erfolg)
        {
            return;
        }

        // After success only the last day and the note are cleared; employee, first day and kind
        // stay for the next entry.
        NewLastDay = null;
        Note = null;
        await LoadAsync();
        Status = $"Erfasst: {ArtText(art)}, {Tag(erster)} bis {Tag(letzter)}.";
    }

    private async Task EntscheideAsync(bool genehmigen)
    {
        // The selection is copied to a local, so the closure works on the row that passed the
        // check even if Selected changes during the awaits.
        var zeile = Selected;
        if (zeile is null || !zeile.IsOpen)
        {
            Error = "Erst einen offenen Antrag auswählen.";
            return;
        }

        var erfolg = await RunAsync(async () =>
        {
            await _host!.Scopes.UseAsync(async dienste =>
            {
                var abwesenheiten = dienste.GetRequiredService<IAbsenceStore>();
                var stammdaten = dienste.GetRequiredService<IMasterDataStore>();
                var uhr = dienste.GetRequiredService<TimeProvider>();

                var wer = await WerEntscheidetAsync(stammdaten);
                // The entity is looked up again by id inside this scope, because the row is only a
                // display copy.
                var eintrag = await abwesenheiten.FindAsync(zeile.Id)
                    ?? throw new Oblevan.Core.Exceptions.ValidationException(
                        "id", "Diese Abwesenheit gibt es nicht mehr.");

                if (genehmigen)
                {
                    // Both decisions record the owner from WerEntscheidetAsync and the UTC time of
                    // the injected TimeProvider.
                    eintrag.Approve(wer, uhr.GetUtcNow());
                }
                else
                {
                    eintrag.Reject(wer, uhr.GetUtcNow());
                }

                await abwesenheiten.SaveChangesAsync();
            });
        });

        if (!erfolg)
        {
            return;
        }

        // The selection is cleared before reloading, so the decided row is not selected again.
        Selected = null;
        await LoadAsync();
        Status = genehmigen ? "Genehmigt." : "Abgelehnt.";
    }

    /// <summary>
    /// Ermittelt den Entscheider: den ersten aktiven Eigentümer.
    /// </summary>
    /// <remarks>
    /// Im Einzelplatz gibt es genau einen Entscheider - den Eigentümer. Statt
    /// diesen Satz zehnmal zu schreiben, steht er hier einmal; wer nur eine
    /// Abwesenheit <em>lesen</em> will, ruft ihn gar nicht erst auf.
    /// </remarks>
    private static async Task<Guid> WerEntscheidetAsync(IMasterDataStore stammdaten)
    {
        // IsActive is checked again on top of includeInactive false, and Role is compared
        // ordinally, so only the exact text "Owner" matches; the first such person in list order
        // decides.
        var personen = await stammdaten.ListEmployeesAsync(includeInactive: false);
        return personen.FirstOrDefault(person =>
            person.IsActive && string.Equals(person.Role, "Owner", StringComparison.Ordinal))?.Id
            ?? throw new Oblevan.Core.Exceptions.ValidationException(
                "decidedBy",
                "Im Einzelplatz entscheidet der Eigentümer. Diese Installation hat keinen aktiven Eigentümer - bitte auf der Seite „Mitarbeiter“ einen anlegen.");
    }

    private static AbsenceRow Zeile(
        Absence abwesenheit,
        IReadOnlyDictionary<Guid, string> personen,
        WorkCalendar kalender)
    {
        // Working days come from AbsenceRules with the company calendar, while Days is read from
        // the entity, so one absence can show for example "3 Tage" but "2 Arbeitstage".
        var arbeitstage = AbsenceRules.WorkingDays(abwesenheit, kalender);
        return new AbsenceRow(
            Id: abwesenheit.Id,
            Employee: personen.GetValueOrDefault(abwesenheit.EmployeeId, "unbekannt"),
            Kind: ArtText(abwesenheit.Kind),
            From: Tag(abwesenheit.FirstDay),
            To: Tag(abwesenheit.LastDay),
            Days: abwesenheit.Days == 1 ? "1 Tag" : $"{abwesenheit.Days} Tage",
            WorkingDays: arbeitstage == 1 ? "1 Arbeitstag" : $"{arbeitstage} Arbeitstage",
            Note: abwesenheit.Note ?? string.Empty,
            Status: StandText(abwesenheit.Status),
            DecidedBy: abwesenheit.DecidedBy is { } wer
                ? personen.GetValueOrDefault(wer, "unbekannt")
                : "–",
            IsOpen: abwesenheit.IsOpen);
    }

    /// <summary>
    /// Fixed pattern of two-digit day, two-digit month and four-digit year, separated by dots.
    /// </summary>
    private static string Tag(DateOnly tag) =>
        tag.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.CurrentCulture);

    /// <summary>
    /// Kind codes other than the two known ones are shown unchanged.
    /// </summary>
    private static string ArtText(string kind) => kind switch
    {
        "vacation" => "Urlaub",
        "sickness" => "Krankmeldung",
        _ => kind,
    };

    /// <summary>
    /// Status codes other than the three known ones are shown unchanged.
    /// </summary>
    private static string StandText(string status) => status switch
    {
        "submitted" => "Offen",
        "approved" => "Genehmigt",
        "rejected" => "Abgelehnt",
        _ => status,
    };
}
