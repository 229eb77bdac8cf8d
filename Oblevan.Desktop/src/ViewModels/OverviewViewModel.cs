/*
 * Shows the state of this computer: the company name, the bound device, the number of open
 * conflicts and the counts of employees, customers and projects. LoadCoreAsync runs inside
 * RunAsync, so any exception ends up in Error rather than escaping. Each query runs in its own
 * scope obtained from the host, and the results are written in order: device, conflicts, then the
 * three counts one after another. The refresh command goes through LoadAsync, which does nothing
 * while the page is locked.
 */
using Oblevan.Core.Entities;
using Oblevan.Core.Interfaces;
using Oblevan.Desktop.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;

namespace Oblevan.Desktop.ViewModels;

/// <summary>Die Übersicht: der Zustand dieses Rechners und die Mahnung zur Sicherung.</summary>
public sealed partial class OverviewViewModel : PageViewModel
{
    /// <summary>
    /// This is null only after the design-time constructor, yet loading dereferences it with !, so
    /// only instances built with a host can load.
    /// </summary>
    private readonly DesktopHost? _host;

    /// <summary>Der Name der Firma.</summary>
    [ObservableProperty]
    private string _companyName = string.Empty;

    /// <summary>Das gebundene Gerät.</summary>
    [ObservableProperty]
    private string _device = "keines gebunden";

    /// <summary>Die offenen Konflikte.</summary>
    [ObservableProperty]
    private string _openConflicts = "keine";

    /// <summary>Die Zahl der Mitarbeiter.</summary>
    [ObservableProperty]
    private string _employeeSummary = string.Empty;

    /// <summary>Die Zahl der Kunden.</summary>
    [ObservableProperty]
    private string _customerSummary = string.Empty;

    /// <summary>Die Zahl der Projekte.</summary>
    [ObservableProperty]
    private string _projectSummary = string.Empty;

    /// <summary>Der Entwurfszeit-Konstruktor.</summary>
    public OverviewViewModel()
    {
    }

    /// <summary>Erstellt die Übersicht für einen eingerichteten Rechner.</summary>
    public OverviewViewModel(DesktopHost host)
    {
        ArgumentNullException.ThrowIfNull(host);

        _host = host;
        // Setting the name here lets it appear before the first load; LoadCoreAsync sets it again
        // from the host.
        CompanyName = host.CompanyName ?? "keine Firma";
    }

    public override string Title => "Übersicht";

    public override string Description => "Der Zustand dieses Rechners.";

    public string Folder => _host?.Folder ?? string.Empty;

    /// <summary>Die Mahnung: der Bestand des Handys gehört dem Rechner, auf den er synchronisiert wird.</summary>
    public string Reminder =>
        "Dieser Rechner ist die Sicherung: Der Bestand des Handys steht hier erst, wenn die Datei eingelesen " +
        "wurde. Was seit dem letzten Einlesen nur auf dem Handy liegt, ist bei Verlust des Handys verloren.";

    /// <summary>Lädt die Zahlen des Rechners.</summary>
    protected override Task LoadCoreAsync() => RunAsync(async () =>
    {
        CompanyName = _host!.CompanyName ?? "keine Firma";

        // Each query gets its own scope through UseAsync, and the sync service is resolved from
        // that scope.
        Device = await _host.Scopes.UseAsync(async dienste =>
        {
            var aktiv = await dienste.GetRequiredService<ISyncService>().FindBoundDeviceAsync();
            // The binding date is converted to local time before formatting, so it shows the local
            // calendar day.
            return aktiv is null
                ? "keines gebunden"
                : $"{aktiv.Name} ({aktiv.DeviceKey}), seit {aktiv.OwnedFrom.ToLocalTime():dd.MM.yyyy}";
        });

        OpenConflicts = await _host.Scopes.UseAsync(async dienste =>
        {
            var konflikte = await dienste.GetRequiredService<ISyncService>().ListConflictsAsync(false);
            // A count of 0 gives "keine" and 1 gives the singular; any other count, such as 3,
            // gives "3 offene Fälle".
            return konflikte.Count switch
            {
                0 => "keine",
                1 => "ein offener Fall",
                var anzahl => $"{anzahl} offene Fälle"
            };
        });

        // The three counts are awaited in sequence, and each list call is passed true.
        EmployeeSummary = await ZaehlenAsync<Employee>(geraet => geraet.ListEmployeesAsync(true));
        CustomerSummary = await ZaehlenAsync<Customer>(geraet => geraet.ListCustomersAsync(true));
        ProjectSummary = await ZaehlenAsync<Project>(geraet => geraet.ListProjectsAsync(true));
    });

    /// <summary>Zählt eine Liste des Rechners.</summary>
    private async Task<string> ZaehlenAsync<T>(System.Func<IMasterDataStore, Task<System.Collections.Generic.IReadOnlyList<T>>> liste)
    {
        return await _host!.Scopes.UseAsync(async dienste =>
        {
            var geraet = dienste.GetRequiredService<IMasterDataStore>();

            // Only the size of the list is kept, formatted with the current culture.
            return (await liste(geraet)).Count.ToString(System.Globalization.CultureInfo.CurrentCulture);
        });
    }

    /// <summary>Aktualisiert die Zahlen.</summary>
    [RelayCommand]
    private Task AktualisierenAsync() => LoadAsync();
}
