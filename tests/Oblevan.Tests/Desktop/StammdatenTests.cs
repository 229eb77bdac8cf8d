/*
 * Runs the master data pages for employees, customers and projects through full cycles of create,
 * change, deactivate and reactivate. The employee test also covers the single seat of the Solo
 * edition, the customer test a customer number used twice in one tenant, and the project test site
 * addresses, the customer's address and a site's wifi and location signals. Each test builds on
 * its own earlier steps on one page instance.
 */
namespace Oblevan.Tests.Desktop;

using Microsoft.Extensions.DependencyInjection;
using Oblevan.Core.Interfaces;
using Oblevan.Desktop.ViewModels;

/// <summary>Mitarbeiter, Kunden und Projekte.</summary>
public class StammdatenTests
{
    [Fact]
    public async Task Mitarbeiter_anlegen_aendern_stilllegen_aufnehmen_und_der_Platz_in_Solo()
    {
        using var rechner = new Rechner();
        var seite = rechner.Geladen<EmployeesViewModel>();
        // After setup the owner is the only employee.
        var inhaberin = Assert.Single(seite.Items);

        // In Solo belegt die Inhaberin den einen Platz. "Neu" nach der Auswahl meldet den neuen Titel.
        seite.Selected = inhaberin;
        var gemeldet = new List<string?>();
        // Records the name of every property the page reports as changed, so the title change
        // after "Neu" can be checked.
        seite.PropertyChanged += (_, e) => gemeldet.Add(e.PropertyName);
        seite.NeuCommand.Execute(null);
        Assert.Contains(nameof(seite.EditorTitel), gemeldet);
        seite.Name = "Ben Berger";
        // Refused, because the owner already holds the one seat.
        await seite.SpeichernCommand.ExecuteAsync(null);
        Assert.Contains("Ihre Lizenz umfasst", seite.Error);
        Assert.Single(seite.Items);

        seite.Selected = inhaberin;
        // Deactivating the owner frees the seat, so the next save of a new person is expected to
        // pass.
        await seite.StilllegenCommand.ExecuteAsync(null);

        seite.Name = "Ben Berger";
        seite.Email = "ben@meier.example";
        seite.Role = "TeamLead";
        seite.WeeklyHours = "20";
        seite.VacationDays = "15";
        await seite.SpeichernCommand.ExecuteAsync(null);
        Assert.False(seite.HasError, seite.Error);

        seite.Selected = seite.Items.Single(person => person.Name == "Ben Berger");
        seite.Name = "Ben Berger-Meier";
        // An empty field clears the hours to null while the other fields keep their values, the
        // vacation days staying at 15.
        seite.WeeklyHours = "";
        await seite.SpeichernCommand.ExecuteAsync(null);
        var ben = seite.Items.Single(person => person.Name == "Ben Berger-Meier");
        Assert.Equal(("ben@meier.example", "TeamLead", null, 15m), (ben.Email, ben.Role, ben.WeeklyHours, ben.VacationDays));

        // Text that is not a number is refused.
        seite.WeeklyHours = "viel";
        await seite.SpeichernCommand.ExecuteAsync(null);
        Assert.True(seite.HasError);

        seite.Selected = ben;
        await seite.StilllegenCommand.ExecuteAsync(null);
        // The employee list keeps deactivated people, so the entry is still found, with IsActive
        // false.
        Assert.False(seite.Items.Single(person => person.Id == ben.Id).IsActive);
        seite.Selected = seite.Items.Single(person => person.Id == inhaberin.Id);
        await seite.AufnehmenCommand.ExecuteAsync(null);
        Assert.True(seite.Items.Single(person => person.Id == inhaberin.Id).IsActive);
    }

    [Fact]
    public async Task Kunden_anlegen_aendern_stilllegen_aufnehmen_und_eine_Nummer_nur_einmal()
    {
        using var rechner = new Rechner();
        var seite = rechner.Geladen<CustomersViewModel>();
        seite.Name = "Bäckerei Huber";
        seite.Number = "K-100";
        seite.Email = "huber@example.org";
        seite.Phone = "089 123";
        seite.Address.Street = "Marktplatz 1";
        seite.Address.City = "Freising";
        await seite.SpeichernCommand.ExecuteAsync(null);
        var huber = Assert.Single(seite.Items);
        Assert.Equal(("K-100", "huber@example.org", "Freising"), (huber.Number, huber.Email, huber.Address.City));

        seite.NeuCommand.Execute(null);
        seite.Name = "Huber Zwei";
        // The number is already used by the first customer, so the save is refused.
        seite.Number = "K-100";
        await seite.SpeichernCommand.ExecuteAsync(null);
        Assert.Equal("Diese Kundennummer gibt es in diesem Betrieb schon.", seite.Error);

        seite.Selected = huber;
        seite.Name = "Bäckerei Huber GmbH";
        await seite.SpeichernCommand.ExecuteAsync(null);
        Assert.Equal("Bäckerei Huber GmbH", Assert.Single(seite.Items).Name);

        seite.Selected = seite.Items[0];
        await seite.StilllegenCommand.ExecuteAsync(null);
        // Deactivated customers leave the list, unlike employees and projects.
        Assert.Empty(seite.Items);

        // Die Liste zeigt nur aktive Kunden; aufgenommen wird der Kunde, wie er im Bestand steht.
        seite.Selected = rechner.Dienste(d => d.GetRequiredService<IMasterDataStore>().FindCustomerAsync(huber.Id));
        await seite.AufnehmenCommand.ExecuteAsync(null);
        Assert.Single(seite.Items);
    }

    [Fact]
    public async Task Projekt_beim_Kunden_oder_eigene_Baustelle_mit_WLAN_und_Standort()
    {
        using var rechner = new Rechner();
        var kunden = rechner.Geladen<CustomersViewModel>();
        kunden.Name = "Bäckerei Huber";
        kunden.Address.Street = "Marktplatz 1";
        kunden.Address.City = "Freising";
        await kunden.SpeichernCommand.ExecuteAsync(null);

        var seite = rechner.Geladen<ProjectsViewModel>();
        seite.Name = "Laden streichen";
        seite.Code = "P-1";
        seite.Customer = Assert.Single(seite.Customers);
        // Copies the chosen customer's address into the project, which then counts as at the
        // customer.
        seite.KundenadresseCommand.Execute(null);
        await seite.SpeichernCommand.ExecuteAsync(null);
        var laden = Assert.Single(seite.Items);
        Assert.Equal((true, "Freising"), (laden.AtCustomer, laden.Address.City));
        Assert.Equal("Gespeichert.", seite.Status);

        seite.NeuCommand.Execute(null);
        seite.Name = "Neubau Nord";
        seite.Code = "P-2";
        seite.Address.Street = "Feldweg 3";
        // Latitude with a decimal comma and longitude with a dot are both accepted; the latitude
        // is stored as 48.40.
        seite.Address.Latitude = "48,40";
        seite.Address.Longitude = "11.74";
        await seite.SpeichernCommand.ExecuteAsync(null);
        var neubau = seite.Items.Single(projekt => projekt.Code == "P-2");
        Assert.Equal((false, 48.40), (neubau.AtCustomer, neubau.Address.Latitude));

        seite.Selected = neubau;
        seite.NewSsid = "Baustelle-Nord";
        await seite.WlanHinzufuegenCommand.ExecuteAsync(null);
        // Takes the site's coordinates into the new location fields, written with a dot, and the
        // test expects a radius of 75.
        seite.AdresseAlsStandortCommand.Execute(null);
        Assert.Equal(("48.4", "11.74", "75"), (seite.NewLatitude, seite.NewLongitude, seite.NewRadius));
        await seite.StandortHinzufuegenCommand.ExecuteAsync(null);
        // One wifi and one location signal.
        Assert.Equal(2, seite.Signals.Count);

        seite.SelectedSignal = seite.Signals.Single(signal => signal.Kind == "wifi");
        // Deactivating the wifi signal leaves only the location signal active.
        await seite.SignalDeaktivierenCommand.ExecuteAsync(null);
        Assert.Equal(["geo"], seite.Signals.Where(signal => signal.IsActive).Select(signal => signal.Kind));

        seite.Selected = seite.Items.Single(projekt => projekt.Code == "P-1");
        await seite.StilllegenCommand.ExecuteAsync(null);
        Assert.False(seite.Items.Single(projekt => projekt.Code == "P-1").IsActive);
        // The project is picked again from the current list before reactivating it.
        seite.Selected = seite.Items.Single(projekt => projekt.Code == "P-1");
        await seite.AufnehmenCommand.ExecuteAsync(null);
        Assert.True(seite.Items.Single(projekt => projekt.Code == "P-1").IsActive);
    }
}
