/*
 * Binds, unbinds and hands over devices, and swaps a package file with the bound device, using a
 * service scope from the host for each action. LoadCoreAsync reads the devices and employees in
 * one scope, fills Items and the id-to-name map, and rebuilds the employee options. Each command
 * runs its service call through RunAsync. When that reports success, the command reloads through
 * LoadAsync before it sets Status, so the list and the hint show the new state. The file commands
 * get a picker from a factory on each call and stop with an Error message when it yields none.
 */
using System.Collections.ObjectModel;
using Oblevan.Core.Constants;
using Oblevan.Core.Entities;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;
using Oblevan.Core.Sync;
using Oblevan.Desktop.Data;
using Oblevan.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace Oblevan.Desktop.ViewModels;

/// <summary>
/// Geraete: binden, loesen, uebergeben und der Austausch der Arbeitszeiten mit dem Handy.
/// Der Austausch ist ein Paket - <see cref="IExchangeFileService"/> serialisiert es,
/// <see cref="ISyncService"/> spielt es ein. Nach dem Einspielen nennt die Seite die Zahlen.
/// </summary>
public sealed partial class DevicesViewModel : PageViewModel
{
    private readonly DesktopHost _host;
    /// <summary>
    /// Called anew by each file command rather than stored once; a null result stops that command
    /// with an Error message.
    /// </summary>
    private readonly Func<IDateiauswahl?> _auswahl;
    /// <summary>
    /// Employee id to name, rebuilt on every load from all employees, inactive ones included, so
    /// the hint can still name them.
    /// </summary>
    private readonly Dictionary<Guid, string> _personen = [];

    public override string Title => "Geräte";
    public override string Description => "Welches Handy dazugehört - und der Austausch der Zeiten.";

    /// <summary>Die bekannten Plattformen.</summary>
    public IReadOnlyList<string> Plattformen { get; } =
        new ReadOnlyCollection<string>([.. DevicePlatforms.All.OrderBy(plattform => plattform, StringComparer.Ordinal)]);

    /// <summary>
    /// Alle gebundenen (aktiven) Geraete. Sind es mehrere, nennt der Hinweis alle.
    /// </summary>
    public IReadOnlyList<Device> Gebundene
    {
        get
        {
            // Recomputed on each read from Items: with three devices of which two are active, the
            // list holds those two.
            return new ReadOnlyCollection<Device>([.. Items.Where(geraet => geraet.IsActive)]);
        }
    }

    /// <summary>Das erste aktive Geraet ohne Person - oder <c>null</c>, wenn keines.</summary>
    public Device? Gebundenes => Items.FirstOrDefault(geraet => geraet.IsActive && !geraet.EmployeeId.HasValue);

    /// <summary>Ob es eine Meldung zu zeigen gibt.</summary>
    public bool HasMeldung => !string.IsNullOrWhiteSpace(Meldung);

    /// <summary>Ein Satz ueber den Stand.</summary>
    public string GebundenHinweis
    {
        get
        {
            IReadOnlyList<Device> gebundene = Gebundene;
            // With no active device, the hint is a fixed sentence.
            if (gebundene.Count == 0)
            {
                return "Es ist kein Gerät gebunden. Solange kann nichts ausgetauscht werden.";
            }

            // Each entry reads as name, platform in brackets, and the person or the business.
            IEnumerable<string> namen = gebundene.Select(geraet => $"{geraet.Name} ({geraet.Platform}) für {Person(geraet.EmployeeId)}");
            // With two or more devices, the hint gives the count and all entries joined by commas.
            if (gebundene.Count != 1)
            {
                return $"{gebundene.Count} Geräte gebunden: {string.Join(", ", namen)}.";
            }

            // With exactly one device, the hint adds its OwnedFrom date in the current culture's
            // short date format.
            return $"Gebunden: {namen.First()}, seit {gebundene[0].OwnedFrom:d}.";
        }
    }

    /// <summary>
    /// A null id, or an id not loaded into the map, falls back to the business wording.
    /// </summary>
    private string Person(Guid? employeeId)
        => employeeId.HasValue && _personen.TryGetValue(employeeId.Value, out string? name) ? name : "den Betrieb";

    public DevicesViewModel()
    {
        _host = null!;
        // Without a host the factory yields no picker, so both file commands stop with their Error
        // message.
        _auswahl = static () => null;
    }

    public DevicesViewModel(DesktopHost? host, Func<IDateiauswahl?>? auswahl = null)
    {
        // The host is declared nullable but is required; null throws ArgumentNullException.
        ArgumentNullException.ThrowIfNull(host);
        _host = host;
        // A missing factory is replaced by one that yields no picker.
        _auswahl = auswahl ?? (static () => null);
    }

    protected override Task LoadCoreAsync()
        => RunAsync(async () =>
        {
            (IReadOnlyList<Device> geraete, IReadOnlyList<Employee> personen) = await _host.Scopes.UseAsync(async dienste =>
            {
                // Devices and employees are read in the same scope, one after the other.
                IReadOnlyList<Device> g = await dienste.GetRequiredService<ISyncService>().ListDevicesAsync(true);
                IReadOnlyList<Employee> p = await dienste.GetRequiredService<IMasterDataStore>().ListEmployeesAsync(includeInactive: true);
                return (g, p);
            });

            // Items gets a new collection instead of being changed in place, so its setter raises
            // the change notice.
            Items = [.. geraete];
            // Cleared first so that employees no longer returned drop out of the map.
            _personen.Clear();
            foreach (Employee person in personen)
            {
                _personen[person.Id] = person.Name;
            }

            // Zur Auswahl stehen der Betrieb und die aktiven Personen.
            List<FilterOption> optionen =
            [
                new(null, "Betrieb (ohne Person)"),
            ];
            // Only active employees are offered; the first option, with a null id, stands for the
            // business.
            optionen.AddRange(personen.Where(person => person.IsActive)
                .Select(person => new FilterOption(person.Id, person.Name)));
            Employees = new ReadOnlyCollection<FilterOption>(optionen);

            // Keeps the current choice when its Id is still among the options, otherwise falls
            // back to the business option.
            if (Employee is null || !Employees.Any(option => option.Id == Employee.Id))
            {
                Employee = Employees[0];
            }

            // Both properties are computed from Items and the map, so they have no generated
            // notice and are raised here.
            OnPropertyChanged(nameof(Gebundene));
            OnPropertyChanged(nameof(GebundenHinweis));
        }, null);

    [RelayCommand]
    private async Task BindenAsync()
    {
        // Binds with the form fields; a null employee id means the device goes to the business.
        if (await RunAsync(() => _host.Scopes.UseAsync(async dienste => await dienste.GetRequiredService<ISyncService>()
                .BindDeviceAsync(Key, Name, Platform, null, Employee?.Id))))
        {
            // Reloads before setting Status so that the hint names the new device.
            await LoadAsync();
            Status = "Das Gerät ist gebunden.";
        }
    }

    [RelayCommand]
    private async Task LoesenAsync()
    {
        if (Selected is null)
        {
            Error = "Erst ein Gerät auswählen.";
            return;
        }

        // Taken into a local so that the call uses the device selected when the command started.
        Device geraet = Selected;
        // Only a null reason gets the default text; an empty string is passed on as it is.
        if (await RunAsync(() => _host.Scopes.UseAsync(async dienste => await dienste.GetRequiredService<ISyncService>()
                .UnbindDeviceAsync(geraet.Id, UnbindReason ?? "Vom Einzelplatz gelöst."))))
        {
            await LoadAsync();
            Status = "Das Gerät ist gelöst.";
        }
    }

    [RelayCommand]
    private async Task UebergebenAsync()
    {
        // Uses the separate handover fields, not the bind form, with the employee from the shared
        // choice.
        if (await RunAsync(() => _host.Scopes.UseAsync(async dienste => await dienste.GetRequiredService<ISyncService>()
                .HandoverDeviceAsync(HandoverKey, HandoverName, HandoverPlatform,
                    HandoverRecords, HandoverMinutes, Employee?.Id))))
        {
            await LoadAsync();
            Status = "Die Übergabe ist gebucht.";
        }
    }

    [RelayCommand]
    private async Task BereitstellenAsync()
    {
        IDateiauswahl? auswahl = _auswahl();
        if (auswahl is null)
        {
            Error = "Die Dateiauswahl steht noch nicht bereit.";
            return;
        }

        // Replaced inside the scope by a name with the device key and a timestamp once a package
        // is built.
        string vorschlag = "oblevan-austausch.oblevan";
        bool geschrieben = false;
        if (await RunAsync(async () =>
        {
            string? inhalt = null;
            await _host.Scopes.UseAsync(async dienste =>
            {
                ISyncService abgleich = dienste.GetRequiredService<ISyncService>();
                IExchangeFileService dateien = dienste.GetRequiredService<IExchangeFileService>();
                // Without a bound device, a ValidationException on deviceKey ends the action
                // before any file is written.
                Device? geraet = await abgleich.FindBoundDeviceAsync();
                if (geraet is null)
                {
                    throw new ValidationException("deviceKey", "Es ist kein Gerät gebunden.");
                }

                ExchangePackage paket = await abgleich.BuildDevicePackageAsync(geraet.DeviceKey);
                // Local time as year, month, day, hour and minute digits, formatted invariantly so
                // the name does not depend on the culture.
                string datum = DateTime.Now.ToString("yyyyMMdd-HHmm", System.Globalization.CultureInfo.InvariantCulture);
                inhalt = dateien.Serialize(paket);
                // With device key abc the name becomes oblevan-fuer-abc-, then the timestamp, then
                // .oblevan.
                vorschlag = $"oblevan-fuer-{geraet.DeviceKey}-{datum}.oblevan";
            });
            // Writing happens after the scope is closed; a false result from the picker leads to
            // the cancelled status below.
            geschrieben = inhalt is not null && await auswahl.SchreibenAsync(vorschlag, inhalt);
        }))
        {
            // Set only when RunAsync reports success; otherwise Status stays as it was.
            Status = geschrieben
                ? $"Die Datei {vorschlag} ist geschrieben. Auf das Handy kopieren und dort einlesen."
                : "Abgebrochen.";
        }
    }

    [RelayCommand]
    private async Task EinlesenAsync()
    {
        IDateiauswahl? auswahl = _auswahl();
        if (auswahl is null)
        {
            Error = "Die Dateiauswahl steht noch nicht bereit.";
            return;
        }

        if (await RunAsync(async () =>
        {
            // Empty or whitespace content ends the action without applying anything and leaves
            // Meldung unchanged, but the page still reloads.
            string? inhalt = await auswahl.LesenAsync();
            if (string.IsNullOrWhiteSpace(inhalt))
            {
                return;
            }

            // Deserializing and applying share one scope; an error in either ends the action
            // before Meldung is set.
            SyncOutcome ergebnis = await _host.Scopes.UseAsync(async dienste =>
            {
                IExchangeFileService dateien = dienste.GetRequiredService<IExchangeFileService>();
                return await dienste.GetRequiredService<ISyncService>()
                    .ApplyPackageAsync(dateien.Deserialize(inhalt!));
            });
            // Setting Meldung also raises HasMeldung through its attribute.
            Meldung = Beschreibe(ergebnis);
        }))
        {
            await LoadAsync();
        }
    }

    /// <summary>
    /// Die Zahlen des Einspielens. Uebernommen, schon bekannt, abgewiesen und Konflikte sind
    /// verschiedene Dinge - sie werden nicht zu einer Zahl zusammengezogen.
    /// </summary>
    private static string Beschreibe(SyncOutcome ergebnis)
    {
        // A null outcome throws instead of printing empty counts.
        ArgumentNullException.ThrowIfNull(ergebnis);
        return $"{ergebnis.AcceptedCount} uebernommen, {ergebnis.AlreadyKnownCount} schon bekannt, "
            + $"{ergebnis.RejectedCount} abgewiesen, {ergebnis.ConflictCount} Konflikt(e) - "
            + "Konflikte stehen auf der Seite Konflikte zur Entscheidung.";
    }

    /// <summary>
    /// Copies the selected device into the bind form; clearing the selection leaves the fields as
    /// they were.
    /// </summary>
    partial void OnSelectedChanged(Device? value)
    {
        if (value is null)
        {
            return;
        }

        Key = value.DeviceKey;
        Name = value.Name;
        Platform = value.Platform;
    }

    [ObservableProperty]
    private ObservableCollection<Device> _items = [];

    [ObservableProperty]
    private Device? _selected;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMeldung))]
    private string? _meldung;

    [ObservableProperty]
    private string _key = string.Empty;

    [ObservableProperty]
    private string _name = string.Empty;

    /// <summary>
    /// The bind form starts with android as its platform.
    /// </summary>
    [ObservableProperty]
    private string _platform = "android";

    /// <summary>Die Person, die das Geraet bekommt - leer heisst <c>null</c>, also der Betrieb.</summary>
    [ObservableProperty]
    private FilterOption? _employee;

    [ObservableProperty]
    private IReadOnlyList<FilterOption> _employees = [];

    [ObservableProperty]
    private string? _unbindReason;

    // Die Uebergabe eines Geraets.
    [ObservableProperty]
    private string _handoverKey = string.Empty;

    [ObservableProperty]
    private string _handoverName = string.Empty;

    [ObservableProperty]
    private string _handoverPlatform = "android";

    /// <summary>
    /// Count passed unchanged to the handover call along with the minutes below.
    /// </summary>
    [ObservableProperty]
    private int _handoverRecords;

    [ObservableProperty]
    private long _handoverMinutes;
}
