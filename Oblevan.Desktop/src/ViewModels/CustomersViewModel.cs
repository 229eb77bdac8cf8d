/*
 * Backs a customer page: it lists active customers and provides an editor that creates, changes,
 * deactivates or reactivates a customer. Every data action opens a fresh service scope from the
 * host and uses the master-data store resolved there. Only when RunAsync reports success do the
 * commands reload the list and set Status. Choosing a customer copies its values into the editable
 * fields, Neu clears them, and SpeichernAsync creates a customer when Selected is null and updates
 * one otherwise.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Oblevan.Core.Entities;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;
using Oblevan.Desktop.Data;
using Oblevan.Desktop.ViewModels;

using Microsoft.Extensions.DependencyInjection;

using System.Collections.ObjectModel;

namespace Oblevan.Desktop.ViewModels;

public sealed partial class CustomersViewModel : PageViewModel
{
    private readonly DesktopHost? _host;

    [ObservableProperty] private ObservableCollection<Customer> _items = new();
    [ObservableProperty] private Customer? _selected;
    [ObservableProperty] private string _name = string.Empty;
    [ObservableProperty] private string? _number;
    [ObservableProperty] private string? _email;
    [ObservableProperty] private string? _phone;
    [ObservableProperty] private string? _note;

    public AddressViewModel Address { get; } = new();

    /// <summary>
    /// The parameter is nullable, but a null host is rejected here, so this constructor always
    /// leaves a usable host for the data methods.
    /// </summary>
    public CustomersViewModel(DesktopHost? host)
    {
        ArgumentNullException.ThrowIfNull(host);
        _host = host;
    }

    /// <summary>
    /// Leaves _host unset, so only the host-taking constructor supports loading and the commands.
    /// </summary>
    public CustomersViewModel() { }

    public override string Title => "Kunden";
    public override string Description => "Auftraggeber, auf deren Projekte Zeiten gebucht werden.";

    /// <summary>
    /// This computed property has no generated change notification, so LoadCoreAsync and
    /// OnSelectedChanged raise it themselves.
    /// </summary>
    public string EditorTitel => Selected is null ? "Neuen Kunden anlegen" : $"Kunde ändern: {Selected.Name}";

    protected override Task LoadCoreAsync() => RunAsync(async () =>
    {
        // Nur aktive in der Übersicht — eine stillgelegte ist tot.
        var liste = await _host!.Scopes.UseAsync(
            dienste => dienste.GetRequiredService<IMasterDataStore>().ListCustomersAsync(includeInactive: false));
        // A new collection is assigned instead of changing the old one, so the change notification
        // comes from the Items setter.
        Items = new ObservableCollection<Customer>(liste);
        OnPropertyChanged(nameof(EditorTitel));
    });

    [RelayCommand]
    private void Neu()
    {
        // Setting Selected to null makes OnSelectedChanged leave the fields alone, so the lines
        // below clear them.
        Selected = null;
        Name = string.Empty;
        Number = null;
        Email = null;
        Phone = null;
        Note = null;
        Address.Clear();
    }

    [RelayCommand]
    private async Task SpeichernAsync()
    {
        if (await RunAsync(async () =>
        {
            await _host!.Scopes.UseAsync(async dienste =>
            {
                var stammdaten = dienste.GetRequiredService<IMasterDataStore>();

                // A blank number skips the check, and the current customer's id is passed so its
                // own number does not count as a duplicate.
                if (!string.IsNullOrWhiteSpace(Number) &&
                    await stammdaten.CustomerNumberExistsAsync(Number, Selected?.Id))
                {
                    throw new ValidationException("number", "Diese Kundennummer gibt es in diesem Betrieb schon.");
                }

                // The address is converted once and shared by the create and update branches.
                Core.Entities.Address anschrift = Address.ToAddress();

                if (Selected is null)
                {
                    // New customers go to the host's current company, which must have a value
                    // here.
                    Customer neu = Customer.Create(_host!.CompanyId!.Value, Name, Number, Email, Phone);
                    neu.SetAddress(anschrift.Street, anschrift.PostalCode, anschrift.City,
                                   anschrift.Latitude, anschrift.Longitude);
                    neu.SetNote(Note);
                    stammdaten.AddCustomer(neu);
                }
                else
                {
                    // The customer is loaded again in this scope, because Selected came from an
                    // earlier load and is not the record this store saves.
                    Customer akte = await stammdaten.FindCustomerAsync(Selected.Id)
                                    ?? throw new ValidationException("customerId", "Der Kunde steht nicht mehr im Bestand.");
                    akte.Rename(Name);
                    akte.SetNumber(Number);
                    akte.SetContact(Email, Phone);
                    akte.SetAddress(anschrift.Street, anschrift.PostalCode, anschrift.City,
                                    anschrift.Latitude, anschrift.Longitude);
                    akte.SetNote(Note);
                }

                // One save commits the changes from either branch.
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
        if (Selected is null) { Error = "Erst einen Kunden auswählen."; return; }

        if (await RunAsync(async () =>
        {
            await _host!.Scopes.UseAsync(async dienste =>
            {
                // If the customer is no longer found, nothing is deactivated, but the save still
                // runs.
                var stammdaten = dienste.GetRequiredService<IMasterDataStore>();
                (await stammdaten.FindCustomerAsync(Selected.Id))?.Deactivate();
                await stammdaten.SaveChangesAsync();
            });
        }))
        {
            // The editor is cleared because the reload lists only active customers and no longer
            // includes this one.
            Neu();
            await LoadAsync();
            Status = "Der Kunde ist deaktiviert.";
        }
    }

    [RelayCommand]
    private async Task AufnehmenAsync()
    {
        if (Selected is null) { Error = "Erst einen Kunden auswählen."; return; }

        if (await RunAsync(async () =>
        {
            await _host!.Scopes.UseAsync(async dienste =>
            {
                var stammdaten = dienste.GetRequiredService<IMasterDataStore>();
                (await stammdaten.FindCustomerAsync(Selected.Id))?.Activate();
                await stammdaten.SaveChangesAsync();
            });
        }))
        {
            await LoadAsync();
            Status = "Der Kunde ist wieder aktiviert.";
        }
    }

    partial void OnSelectedChanged(Customer? value)
    {
        // A null selection leaves the fields as they are; Neu clears them itself. Only the editor
        // title changes.
        if (value is null) { OnPropertyChanged(nameof(EditorTitel)); return; }
        // Copies the chosen customer into the editable fields so that SpeichernAsync writes these
        // values back.
        Name = value.Name;
        Number = value.Number;
        Email = value.Email;
        Phone = value.Phone;
        Note = value.Note;
        Address.Load(value.Address);
        OnPropertyChanged(nameof(EditorTitel));
    }
}
