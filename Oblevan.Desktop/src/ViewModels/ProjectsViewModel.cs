/*
 * Backs the projects page: it loads projects and customers through a scoped IMasterDataStore,
 * shows the selected project in editor fields, and saves, deactivates or reactivates it. Choosing
 * a project in Selected fills the editor and starts loading that project's site signals (Wi-Fi or
 * location markers). Signal loads are chained through _signalLaden so they run one after another,
 * and a result for a project that is no longer selected is dropped. Each command opens its own
 * scope via _host.Scopes.UseAsync, changes entities fetched there and ends with SaveChangesAsync.
 * Follow-up reloads run only when RunAsync reports success.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Oblevan.Core.Entities;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;
using Oblevan.Desktop.Data;
using Microsoft.Extensions.DependencyInjection;

namespace Oblevan.Desktop.ViewModels;

public sealed partial class ProjectsViewModel : PageViewModel
{
    /// <summary>
    /// Null only when the designer constructor was used. The commands dereference it with !, so a
    /// designer instance must not run them.
    /// </summary>
    private readonly DesktopHost? _host;

    [ObservableProperty]
    private ObservableCollection<Project> _items = [];

    [ObservableProperty]
    private ObservableCollection<Customer> _customers = [];

    [ObservableProperty]
    private Project? _selected;

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string? _code;

    [ObservableProperty]
    private bool _atCustomer;

    [ObservableProperty]
    private Customer? _customer;

    /// <summary>Der Ort, an dem gearbeitet wird. Eigener Datensatz und eigene Zeilen im Editor.</summary>
    public AddressViewModel Address { get; } = new();

    /// <summary>
    /// Wo und womit der Ort zu erkennen ist. Steht das Projekt gewählt, wird die Liste
    /// aus der Datenbank nachgezogen; das Anlegen und das Deaktivieren brauchen das Projekt
    /// schon auf der Platte, also nach dem Speichern.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<ProjectSiteSignal> _signals = [];

    [ObservableProperty]
    private ProjectSiteSignal? _selectedSignal;

    [ObservableProperty]
    private string? _newSsid;

    [ObservableProperty]
    private string? _newBssid;

    [ObservableProperty]
    private string? _newLatitude;

    [ObservableProperty]
    private string? _newLongitude;

    [ObservableProperty]
    private string? _newRadius;

    /// <summary>
    /// Tail of the signal-load chain. Each new load awaits the task stored here, so there is always
    /// at most one query per project switch running at a time.
    /// </summary>
    private Task _signalLaden = Task.CompletedTask;

    public ProjectsViewModel(DesktopHost host)
    {
        ArgumentNullException.ThrowIfNull(host);
        _host = host;
    }

    /// <summary>Nur für den Designer, ohne Host.</summary>
    public ProjectsViewModel()
    {
    }

    public override string Title => "Projekte";
    public override string Description => "Worauf gearbeitet wird - einem Kunden zugeordnet oder ohne.";
    public string EditorTitel => Selected is null ? "Neues Projekt anlegen" : $"Projekt ändern: {Selected.Name}";

    protected override Task LoadCoreAsync() =>
        RunAsync(async () =>
        {
            // Both lists are read in one scope and handed out as a tuple, so the scope is closed
            // before the collections are built.
            var (projects, customers) = await _host!.Scopes.UseAsync(async dienste =>
            {
                var stammdaten = dienste.GetRequiredService<IMasterDataStore>();
                var projekte = await stammdaten.ListProjectsAsync(true);
                var kunden = await stammdaten.ListCustomersAsync(false);
                return (projekte, kunden);
            });

            // A fresh collection is filled and then assigned, so bound views see one Items change
            // instead of one notification per added project.
            var liste = new ObservableCollection<Project>();
            foreach (var projekt in projects)
            {
                liste.Add(projekt);
            }

            Items = liste;

            var kundenliste = new ObservableCollection<Customer>();
            foreach (var kunde in customers)
            {
                kundenliste.Add(kunde);
            }

            Customers = kundenliste;

            // Customers now holds new instances, so Customer is matched again by id; the old
            // reference would not be found in the new list.
            if (Selected is not null)
            {
                Customer = Customers.FirstOrDefault(kunde => kunde.Id == Selected.CustomerId);
            }

            // EditorTitel is computed and has no generated notification, so it is raised by hand
            // here and in OnSelectedChanged.
            OnPropertyChanged(nameof(EditorTitel));
        });

    [RelayCommand]
    private void Neu()
    {
        // Clearing Selected runs OnSelectedChanged, which empties Signals and updates the title
        // before the fields are reset.
        Selected = null;
        Name = string.Empty;
        Code = null;
        Customer = null;
        AtCustomer = false;
        Address.Clear();
    }

    /// <summary>Übernimmt die Anschrift des gewählten Kunden. Gespeichert wird das erst mit dem Projekt.</summary>
    [RelayCommand]
    private void Kundenadresse()
    {
        if (Customer is not { } kunde)
        {
            Error = "Erst einen Kunden wählen.";
            return;
        }

        // Only the editor is filled. AtCustomer = true makes SpeichernAsync store the customer's
        // address rather than the editor's.
        Address.Load(kunde.Address);
        AtCustomer = true;
    }

    [RelayCommand]
    private async Task SpeichernAsync()
    {
        var gespeichert = await RunAsync(async () =>
        {
            await _host!.Scopes.UseAsync(async dienste =>
            {
                var stammdaten = dienste.GetRequiredService<IMasterDataStore>();

                // A blank code skips the check. Passing Selected?.Id excludes the project being
                // edited, so keeping its own code is not a clash, while a new project passes null.
                if (!string.IsNullOrWhiteSpace(Code) && await stammdaten.ProjectCodeExistsAsync(Code, Selected?.Id))
                {
                    throw new ValidationException("code", "Diese Projektnummer gibt es in diesem Betrieb schon.");
                }

                // Am Kundenort gilt der Ort des Kunden; sonst was im Editor steht.
                var beiKunden = AtCustomer ? Customer : null;
                // Example: AtCustomer is true but no customer is chosen; beiKunden is null, so the
                // editor address is saved and SetAtCustomer(false) is written.
                var anschrift = beiKunden?.Address ?? Address.ToAddress();

                if (Selected is null)
                {
                    var projekt = Project.Create(_host.CompanyId!.Value, Name, Customer?.Id, Code);
                    projekt.SetAddress(anschrift.Street, anschrift.PostalCode, anschrift.City, anschrift.Latitude, anschrift.Longitude);
                    projekt.SetAtCustomer(beiKunden is not null);
                    stammdaten.AddProject(projekt);
                }
                else
                {
                    // Selected comes from an earlier load, so the project is fetched again through
                    // this scope's store, and SaveChangesAsync then writes the changes made to
                    // that instance.
                    var projekt = await stammdaten.FindProjectAsync(Selected.Id);
                    if (projekt is null)
                    {
                        throw new ValidationException("projectId", "Das Projekt steht nicht mehr im Bestand.");
                    }

                    projekt.Rename(Name);
                    projekt.SetCode(Code);
                    projekt.AssignCustomer(Customer?.Id);
                    projekt.SetAddress(anschrift.Street, anschrift.PostalCode, anschrift.City, anschrift.Latitude, anschrift.Longitude);
                    projekt.SetAtCustomer(beiKunden is not null);
                }

                // The editor then shows the address actually stored, for example the customer's
                // when saving at the customer's site.
                Address.Load(anschrift);
                await stammdaten.SaveChangesAsync();
            });
        });

        if (gespeichert)
        {
            // The project list is reloaded first, then the signals of the still-selected project.
            await LoadAsync();
            await LoadSignalsAsync();
            Status = "Gespeichert.";
        }
    }

    [RelayCommand]
    private async Task StilllegenAsync()
    {
        if (Selected is null)
        {
            Error = "Erst ein Projekt auswählen.";
            return;
        }

        if (await RunAsync(async () =>
        {
            await _host!.Scopes.UseAsync(async dienste =>
            {
                var stammdaten = dienste.GetRequiredService<IMasterDataStore>();
                var projekt = await stammdaten.FindProjectAsync(Selected.Id);
                // A project that no longer exists is skipped, and the save still runs.
                projekt?.Deactivate();
                await stammdaten.SaveChangesAsync();
            });
        }))
        {
            // After deactivation the selection and editor are cleared; reactivation below keeps
            // the project selected.
            Neu();
            await LoadAsync();
            Status = "Das Projekt ist deaktiviert.";
        }
    }

    [RelayCommand]
    private async Task AufnehmenAsync()
    {
        if (Selected is null)
        {
            Error = "Erst ein Projekt auswählen.";
            return;
        }

        if (await RunAsync(async () =>
        {
            await _host!.Scopes.UseAsync(async dienste =>
            {
                var stammdaten = dienste.GetRequiredService<IMasterDataStore>();
                var projekt = await stammdaten.FindProjectAsync(Selected.Id);
                projekt?.Activate();
                await stammdaten.SaveChangesAsync();
            });
        }))
        {
            await LoadAsync();
            Status = "Das Projekt ist wieder aktiviert.";
        }
    }

    /// <summary>
    /// Lädt die Signale neu, sobald das Projekt gewählt ist. Die Abfragen laufen
    /// hintereinander über eigene Scopes.
    /// </summary>
    private Task LoadSignalsAsync()
    {
        // The selection is captured now, so a later change of Selected does not alter which
        // project this load queries.
        var projekt = Selected;
        if (projekt is null)
        {
            Signals = [];
            _signalLaden = Task.CompletedTask;
            return Task.CompletedTask;
        }

        // The new load awaits the previous one, and the field is replaced with the new task, so
        // the next caller queues behind it.
        _signalLaden = LadeSignaleAsync(_signalLaden, projekt);
        return _signalLaden;
    }

    private async Task LadeSignaleAsync(Task vorher, Project projekt)
    {
        await vorher;
        await RunAsync(async () =>
        {
            var liste = await _host!.Scopes.UseAsync(dienste =>
                dienste.GetRequiredService<IMasterDataStore>().ListSiteSignalsAsync(projekt.Id, includeInactive: true));

            // A list that arrives after another project, or none, was selected is dropped, so it
            // never replaces the list of the current selection.
            if (Selected?.Id != projekt.Id)
            {
                return;
            }

            var ergebnis = new ObservableCollection<ProjectSiteSignal>();
            foreach (var signal in liste)
            {
                ergebnis.Add(signal);
            }

            Signals = ergebnis;
        });
    }

    [RelayCommand]
    private async Task WlanHinzufuegenAsync()
    {
        if (Selected is not { } projekt)
        {
            Error = "Erst ein Projekt auswählen.";
            return;
        }

        await SignalAnlegenAsync(() =>
            ProjectSiteSignal.CreateWifi(_host!.CompanyId!.Value, projekt.Id, NewSsid ?? string.Empty, NewBssid));
    }

    [RelayCommand]
    private async Task StandortHinzufuegenAsync()
    {
        if (Selected is not { } projekt)
        {
            Error = "Erst ein Projekt auswählen.";
            return;
        }

        // Both coordinates must come back from Zahlen.Lies; otherwise nothing is created and only
        // Error is set.
        if (Zahlen.Lies(NewLatitude) is not { } breite || Zahlen.Lies(NewLongitude) is not { } laenge)
        {
            Error = "Für einen Standort werden Breitengrad und Längengrad gebraucht.";
            return;
        }

        // If Zahlen.Lies yields null for the radius, DefaultRadiusMeters is used; otherwise its
        // value is cast to int.
        var radius = (int?)Zahlen.Lies(NewRadius) ?? ProjectSiteSignal.DefaultRadiusMeters;

        await SignalAnlegenAsync(() =>
            ProjectSiteSignal.CreateGeo(_host!.CompanyId!.Value, projekt.Id, breite, laenge, radius));
    }

    /// <summary>Übernimmt den Ort aus der Anschrift als Standort-Signal. Gespeichert wird es mit dem Knopf.</summary>
    [RelayCommand]
    private void AdresseAlsStandort()
    {
        // The coordinates are copied as text into the input fields. Nothing is stored until
        // StandortHinzufuegenAsync runs.
        if (Address.Latitude is null || Address.Longitude is null)
        {
            Error = "In der Anschrift stehen noch keine Koordinaten.";
            return;
        }

        NewLatitude = Address.Latitude;
        NewLongitude = Address.Longitude;
        // ??= keeps a radius the user already typed. The invariant culture makes the default's
        // text independent of the UI culture.
        NewRadius ??= ProjectSiteSignal.DefaultRadiusMeters.ToString(CultureInfo.InvariantCulture);
    }

    [RelayCommand]
    private async Task SignalDeaktivierenAsync()
    {
        if (SelectedSignal is not { } signal)
        {
            Error = "Erst ein Signal auswählen.";
            return;
        }

        if (await RunAsync(async () =>
        {
            await _host!.Scopes.UseAsync(async dienste =>
            {
                var stammdaten = dienste.GetRequiredService<IMasterDataStore>();
                // The signal is fetched again in this scope; one that has disappeared is skipped
                // before saving.
                var aktuell = await stammdaten.FindSiteSignalAsync(signal.Id);
                aktuell?.Deactivate();
                await stammdaten.SaveChangesAsync();
            });
        }))
        {
            // Only the signal list is reloaded; the project list stays as it is.
            await LoadSignalsAsync();
            Status = "Das Signal ist deaktiviert.";
        }
    }

    private async Task SignalAnlegenAsync(Func<ProjectSiteSignal> bauen)
    {
        ArgumentNullException.ThrowIfNull(bauen);

        if (await RunAsync(async () =>
        {
            await _host!.Scopes.UseAsync(async dienste =>
            {
                var stammdaten = dienste.GetRequiredService<IMasterDataStore>();
                // The factory is called inside the scope, so an exception from CreateWifi or
                // CreateGeo goes through the same RunAsync call as the save.
                stammdaten.AddSiteSignal(bauen());
                await stammdaten.SaveChangesAsync();
            });
        }))
        {
            // The inputs are cleared only after a successful save, so a failed entry stays in the
            // fields for correction.
            NewSsid = null;
            NewBssid = null;
            NewLatitude = null;
            NewLongitude = null;
            NewRadius = null;
            await LoadSignalsAsync();
            Status = "Das Signal ist gespeichert.";
        }
    }

    /// <summary>
    /// Generated hook of the Selected property; it runs on every assignment, including the one made
    /// in Neu.
    /// </summary>
    partial void OnSelectedChanged(Project? value)
    {
        if (value is null)
        {
            Signals = [];
            OnPropertyChanged(nameof(EditorTitel));
            return;
        }

        Name = value.Name;
        Code = value.Code;
        // The customer is looked up by id in the current Customers list and becomes null when that
        // list holds no match.
        Customer = Customers.FirstOrDefault(kunde => kunde.Id == value.CustomerId);
        AtCustomer = value.AtCustomer;
        Address.Load(value.Address);
        // Bewusst ohne await: das Zeichen muss zurückkommen, die Antwort liegt dann später an.
        LoadSignalsAsync();
        OnPropertyChanged(nameof(EditorTitel));
    }
}
