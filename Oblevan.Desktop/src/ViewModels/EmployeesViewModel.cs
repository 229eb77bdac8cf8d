/*
 * Backs the employee page: it lists the firm's employees, fills an editor from the selected one,
 * and saves, deactivates or reactivates through the master-data store. Each store action asks
 * `DesktopHost` for a fresh service scope and ends with `SaveChangesAsync`. The host's `RunAsync`
 * wraps each action, and its result decides whether the page reloads and shows a status. Hours and
 * vacation days are edited as text, checked before saving and stored as null when left empty.
 */
using System.Collections.ObjectModel;
using Oblevan.Core.Constants;
using Oblevan.Core.Entities;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;
using Oblevan.Core.Licensing;
using Oblevan.Desktop.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace Oblevan.Desktop.ViewModels;

/// The employee master data.
///
/// Every employee counts against the licence - the seat check runs when one
/// is added or activated again. Hours and vacation days left empty follow
/// the firm's rules.
public sealed partial class EmployeesViewModel : PageViewModel
{
    private readonly DesktopHost _host;

    [ObservableProperty] private ObservableCollection<Employee> _items = [];
    [ObservableProperty] private Employee? _selected;

    [ObservableProperty] private string _name = string.Empty;
    [ObservableProperty] private string? _email;
    [ObservableProperty] private string _role = "Member";
    [ObservableProperty] private string? _weeklyHours;
    [ObservableProperty] private string? _vacationDays;
    [ObservableProperty] private string _companyRules = string.Empty;

    public EmployeesViewModel(DesktopHost host)
    {
        ArgumentNullException.ThrowIfNull(host);
        _host = host;
    }

    /// <summary>
    /// Leaves `_host` unset, so loading and every store command need the other constructor.
    /// </summary>
    public EmployeesViewModel()
    {
        _host = null!;
    }

    public override string Title => "Mitarbeiter";
    public override string Description => "Wer im Betrieb arbeitet und welche Rolle er hat.";

    /// <summary>
    /// Sorted with the ordinal comparer, so the order is by character code and does not change with
    /// the user's culture.
    /// </summary>
    public IReadOnlyList<string> Rollen { get; } = [.. Roles.All.OrderBy(rolle => rolle, StringComparer.Ordinal)];

    public string EditorTitel => Selected is null
        ? "Neuen Mitarbeiter anlegen"
        : "Mitarbeiter ändern: " + Selected.Name;

    protected override Task LoadCoreAsync() => RunAsync(async () =>
    {
        var firma = await _host.FindCompanyAsync();

        // Uses the same `ListEmployeesAsync(true)` call as the seat check.
        var liste = await _host.Scopes.UseAsync(async dienste =>
            await dienste.GetRequiredService<IMasterDataStore>().ListEmployeesAsync(true));

        Items = new ObservableCollection<Employee>(liste);
        // The firm's values are shown with trailing zeros trimmed: with `0.##`, 38.50 hours prints
        // as "38.5" and 40 as "40"; with `0.#`, 30.0 days prints as "30".
        CompanyRules = firma is null
            ? string.Empty
            : $"Leer lassen heißt: wie die Firma - {firma.WorkRules.WeeklyHours:0.##} Stunden je "
              + $"Woche und {firma.WorkRules.VacationDays:0.#} Urlaubstage.";
        OnPropertyChanged(nameof(EditorTitel));
    });

    /// <summary>
    /// Empty text gives null, meaning the employee takes the firm's value. Otherwise the result of
    /// `Zahlen.LiesDezimal` is passed through unchanged.
    /// </summary>
    private static decimal? Abweichend(string? text) =>
        string.IsNullOrWhiteSpace(text) ? null : Zahlen.LiesDezimal(text);

    /// <summary>Leer oder als Zahl lesbar.</summary>
    private static bool IstLesbar(string? text) =>
        string.IsNullOrWhiteSpace(text) || Zahlen.LiesDezimal(text) is not null;

    [RelayCommand]
    private void Neu()
    {
        Selected = null;
        Name = string.Empty;
        Email = null;
        Role = "Member";
        WeeklyHours = null;
        VacationDays = null;
    }

    [RelayCommand]
    private async Task SpeichernAsync()
    {
        // This check must come first. `Abweichend` turns unreadable text into null as well, so
        // "abc" would otherwise be saved as if the field were empty.
        if (!IstLesbar(WeeklyHours) || !IstLesbar(VacationDays))
        {
            Error = "Sollstunden und Urlaubsanspruch müssen Zahlen sein - oder leer bleiben.";
            return;
        }

        if (await RunAsync(async () =>
        {
            await _host.Scopes.UseAsync(async dienste =>
            {
                var stammdaten = dienste.GetRequiredService<IMasterDataStore>();

                if (Selected is null)
                {
                    // The check runs before the new employee is created, so it counts only the
                    // employees already in the store.
                    SeatRules.EnsureRoom(_host.Licence, await stammdaten.ListEmployeesAsync(true),
                        DateTimeOffset.UtcNow);

                    // Needs `_host.CompanyId` to be set; a null id throws here, before anything is
                    // added.
                    var neu = Employee.Create(_host.CompanyId!.Value, Name, Role, Email);
                    neu.SetWorkRules(Abweichend(WeeklyHours), Abweichend(VacationDays));
                    stammdaten.AddEmployee(neu);
                }
                else
                {
                    // The employee is read again in this scope instead of editing `Selected`,
                    // which came from an earlier scope. The edits below are saved by the single
                    // `SaveChangesAsync` that both branches share.
                    var vorhanden = await stammdaten.FindEmployeeAsync(Selected.Id)
                        ?? throw new ValidationException(
                            "employeeId", "Der Mitarbeiter steht nicht mehr im Bestand.");

                    vorhanden.Rename(Name);
                    vorhanden.SetEmail(Email);
                    vorhanden.AssignRole(Role);
                    vorhanden.SetWorkRules(Abweichend(WeeklyHours), Abweichend(VacationDays));
                }

                await stammdaten.SaveChangesAsync();
            });
        }))
        {
            await LoadAsync();
            Status = "Gespeichert.";
        }
    }

    [RelayCommand]
    private async Task StilllegenAsync()
    {
        if (Selected is null) { Error = "Erst einen Mitarbeiter auswählen."; return; }

        if (await RunAsync(async () =>
        {
            await _host.Scopes.UseAsync(async dienste =>
            {
                // If the employee is no longer found, nothing is deactivated, yet the save still
                // runs and the success message still appears.
                var stammdaten = dienste.GetRequiredService<IMasterDataStore>();
                (await stammdaten.FindEmployeeAsync(Selected.Id))?.Deactivate();
                await stammdaten.SaveChangesAsync();
            });
        }))
        {
            // Clears the selection and the fields before reloading, so the editor returns to "new
            // employee".
            Neu();
            await LoadAsync();
            Status = "Der Mitarbeiter ist deaktiviert.";
        }
    }

    [RelayCommand]
    private async Task AufnehmenAsync()
    {
        if (Selected is null) { Error = "Erst einen Mitarbeiter auswählen."; return; }

        if (await RunAsync(async () =>
        {
            await _host.Scopes.UseAsync(async dienste =>
            {
                var stammdaten = dienste.GetRequiredService<IMasterDataStore>();

                // the seat check
                SeatRules.EnsureRoom(_host.Licence, await stammdaten.ListEmployeesAsync(true),
                    DateTimeOffset.UtcNow);

                (await stammdaten.FindEmployeeAsync(Selected.Id))?.Activate();
                // Unlike the deactivate command, this keeps the selection and the editor fields
                // after reloading.
                await stammdaten.SaveChangesAsync();
            });
        }))
        {
            await LoadAsync();
            Status = "Der Mitarbeiter ist wieder aktiviert.";
        }
    }

    partial void OnSelectedChanged(Employee? value)
    {
        // A null selection leaves the fields as they are, because Neu clears them itself; only
        // the editor title changes.
        if (value is null)
        {
            OnPropertyChanged(nameof(EditorTitel));
            return;
        }

        Name = value.Name;
        Email = value.Email;
        Role = value.Role;
        // The stored numbers are turned back into text, so saving without changes reads them
        // through `IstLesbar` and `Abweichend` again.
        WeeklyHours = Zahlen.SchreibDezimal(value.WeeklyHours);
        VacationDays = Zahlen.SchreibDezimal(value.VacationDays);
        OnPropertyChanged(nameof(EditorTitel));
    }
}
