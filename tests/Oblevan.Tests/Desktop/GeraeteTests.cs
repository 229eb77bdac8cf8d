/*
 * Exercises the devices page: binding, unbinding and handing over a phone, and exchanging files
 * with it through Rechner's file dialog. The handover test first imports records from the old
 * phone so the counts entered for the handover can be checked against them. The file test sends
 * successive phone files, each broken in a different way, and reads the page's report or error
 * after each.
 */
namespace Oblevan.Tests.Desktop;

using Microsoft.Extensions.DependencyInjection;
using Oblevan.Core.Interfaces;
using Oblevan.Core.Sync;
using Oblevan.Desktop.ViewModels;

/// <summary>Die Seite Geraete: binden, loesen, uebergeben und der Austausch der Dateien.</summary>
public class GeraeteTests
{
    [Fact]
    public async Task Ein_Telefon_binden_loesen_und_an_ein_neues_uebergeben()
    {
        using var rechner = new Rechner();
        var seite = rechner.Geladen<DevicesViewModel>();
        // With nothing bound the page starts with a hint saying so.
        Assert.StartsWith("Es ist kein Gerät gebunden", seite.GebundenHinweis);

        seite.Key = "phone-1";
        seite.Name = "Handy Werkstatt";
        seite.Platform = "ios";
        seite.Employee = seite.Employees[0];
        await seite.BindenCommand.ExecuteAsync(null);
        var geraet = Assert.Single(seite.Items);
        // The key entered in lower case is stored in upper case, and the new device is active.
        Assert.Equal(("PHONE-1", "ios", true), (geraet.DeviceKey, geraet.Platform, geraet.IsActive));
        Assert.Contains("Handy Werkstatt (ios) für den Betrieb", seite.GebundenHinweis);

        seite.Selected = geraet;
        seite.UnbindReason = "verloren";
        await seite.LoesenCommand.ExecuteAsync(null);
        // Unbinding keeps the device in the list, only inactive.
        Assert.False(Assert.Single(seite.Items).IsActive);

        // Uebergabe: erst was das alte Telefon gebracht hat, dann das neue.
        var alt = rechner.Telefon("PHONE-2");
        // The old phone delivers two stamps eight hours apart, giving 2 records and 480 minutes.
        rechner.Einlesen(rechner.DateiVomTelefon(alt,
            [rechner.Stempel("ClockIn", "2026-11-02T07:00:00Z"), rechner.Stempel("ClockOut", "2026-11-02T15:00:00Z")]));
        // The reload brings in the phone bound through the service; the employee is chosen again
        // afterwards.
        await seite.LoadAsync();
        seite.Employee = seite.Employees[0];
        seite.HandoverKey = "PHONE-3";
        seite.HandoverName = "Neues Handy";
        seite.HandoverPlatform = "android";
        seite.HandoverRecords = 3;
        // Three records against the two delivered is refused as not yet taken over.
        await seite.UebergebenCommand.ExecuteAsync(null);
        Assert.StartsWith("Der Bestand ist noch nicht uebernommen", seite.Error);

        seite.HandoverRecords = 2;
        seite.HandoverMinutes = 480;
        await seite.UebergebenCommand.ExecuteAsync(null);
        Assert.False(seite.HasError, seite.Error);
        // After the handover only the new phone is active and the old one is deactivated.
        Assert.Equal(["PHONE-3"], seite.Items.Where(g => g.IsActive).Select(g => g.DeviceKey));
        Assert.False(seite.Items.Single(g => g.DeviceKey == "PHONE-2").IsActive);
    }

    [Fact]
    public async Task Die_Stammdatendatei_bereitstellen_und_die_Datei_des_Telefons_einlesen()
    {
        using var rechner = new Rechner();
        var telefon = rechner.Telefon("PHONE-1");
        var seite = rechner.Geladen<DevicesViewModel>();

        await seite.BereitstellenCommand.ExecuteAsync(null);
        // The offered file name begins with the device key.
        Assert.StartsWith("oblevan-fuer-PHONE-1-", rechner.Dateien.Name);
        var dateien = rechner.Dienste(d => Task.FromResult(d.GetRequiredService<IExchangeFileService>()));
        ExchangePackage fuersTelefon = dateien.Deserialize(System.Text.Encoding.UTF8.GetString(rechner.Dateien.Inhalt));
        Assert.Equal(("to_device", "Anna Meier"), (fuersTelefon.Direction, fuersTelefon.Employees.Single().Name));

        var kommen = rechner.Stempel("ClockIn", "2026-11-02T07:00:00Z");
        rechner.Dateien.Zulesen = rechner.DateiVomTelefon(telefon,
            [kommen, rechner.Stempel("ClockOut", "2026-11-02T15:00:00Z"), rechner.Stempel("Kaffee", "2026-11-02T09:00:00Z")]);
        await seite.EinlesenCommand.ExecuteAsync(null);
        Assert.StartsWith("2 uebernommen, 0 schon bekannt, 1 abgewiesen, 0 Konflikt(e)", seite.Meldung);

        // The same stamp again counts as already known; a copy with a new id two days in the
        // future is counted as a conflict.
        rechner.Dateien.Zulesen = rechner.DateiVomTelefon(telefon, [kommen, kommen with { Id = Guid.NewGuid(), EventTimestamp = new DateTimeOffset(DateTime.UtcNow.Date.AddDays(2)) }]);
        await seite.EinlesenCommand.ExecuteAsync(null);
        Assert.StartsWith("0 uebernommen, 1 schon bekannt, 0 abgewiesen, 1 Konflikt(e)", seite.Meldung);

        // Changing the content of the signed file makes the signature check fail.
        rechner.Dateien.Zulesen = rechner.Dateien.Zulesen.Replace("ClockIn", "ClockOut");
        await seite.EinlesenCommand.ExecuteAsync(null);
        Assert.Contains("Signatur", seite.Error);

        ExchangePackage zurueck = dateien.Deserialize(rechner.DateiVomTelefon(telefon, [kommen]));
        // Moving the period start one second earlier no longer matches the ownership period the
        // desktop issued for the device.
        rechner.Dateien.Zulesen = dateien.Serialize(zurueck with { Period = new ExchangePeriod(zurueck.Period.From!.Value.AddSeconds(-1), null) });
        await seite.EinlesenCommand.ExecuteAsync(null);
        Assert.Contains("anderen Besitzzeitraum", seite.Error);

        // Text that is not JSON is refused as no exchange file.
        rechner.Dateien.Zulesen = "kein json";
        await seite.EinlesenCommand.ExecuteAsync(null);
        Assert.Contains("keine Oblevan-Austauschdatei", seite.Error);
    }
}
