/*
 * Tests setup, master data, time records and the audit log against the SQLite file from Betrieb.
 * xUnit builds a new instance for each test, so every test starts from a freshly set-up company.
 * Data is written in one Mit call and read back in later ones, so each read goes through a new
 * scope. The last test also follows how creating records and renaming an employee show up in the
 * audit log.
 */
namespace Oblevan.Tests.Infrastructure;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Oblevan.Core.Entities;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;
using Oblevan.Core.Services;
using Oblevan.Core.Setup;
using Oblevan.Infrastructure.Persistence;

/// <summary>Einrichtung, Stammdaten, Zeiten und Protokoll auf der SQLite-Datei.</summary>
public sealed class SpeicherTests : IDisposable
{
    private readonly Betrieb _betrieb = new();

    public void Dispose() => _betrieb.Dispose();

    [Fact]
    public void Die_eingerichtete_Firma_wird_gelesen_und_eine_zweite_abgewiesen()
    {
        Tenant? firma = _betrieb.Mit(d => d.GetRequiredService<IMasterDataStore>().FindCompanyAsync());
        Assert.Equal("Muster GmbH", firma!.Name);
        // A company set up without rules gets 40 weekly hours.
        Assert.Equal(40m, firma.WorkRules.WeeklyHours);
        Assert.False(_betrieb.Mit(d => d.GetRequiredService<ISetupService>().IsRequiredAsync()));
        // A second setup is refused with ConflictException while a company already exists.
        Assert.Throws<ConflictException>(() => _betrieb.Mit(d =>
            d.GetRequiredService<ISetupService>().CreateAsync(new CompanySetup("Zweite", "Jemand"))));
    }

    [Fact]
    public void Stammdaten_mit_und_ohne_stillgelegte()
    {
        _betrieb.Mit(async d =>
        {
            var stammdaten = d.GetRequiredService<IMasterDataStore>();
            // The deactivated customer has an address, so the full read can check that the address
            // was stored.
            var alt = Customer.Create(_betrieb.FirmaId, "Altkunde", "K-1");
            alt.SetAddress("Hauptstr. 1", "80331", "München");
            alt.Deactivate();
            stammdaten.AddCustomer(alt);
            stammdaten.AddCustomer(Customer.Create(_betrieb.FirmaId, "Neukunde", "K-2"));
            await stammdaten.SaveChangesAsync();
            return 0;
        });

        // false leaves out deactivated customers, and true includes them.
        var aktiv = _betrieb.Mit(d => d.GetRequiredService<IMasterDataStore>().ListCustomersAsync(false));
        var alle = _betrieb.Mit(d => d.GetRequiredService<IMasterDataStore>().ListCustomersAsync(true));
        Assert.Equal(["Neukunde"], aktiv.Select(k => k.Name));
        Assert.Equal(2, alle.Count);
        Assert.Equal("München", alle.Single(k => k.Name == "Altkunde").Address.City);
        // The number lookup also finds K-1, which belongs to the deactivated customer.
        Assert.True(_betrieb.Mit(d => d.GetRequiredService<IMasterDataStore>().CustomerNumberExistsAsync("K-1")));
    }

    [Fact]
    public void Zeiten_werden_nach_Zeitraum_Person_und_Projekt_gelesen_und_das_Protokoll_schreibt_mit()
    {
        var projekt = Guid.NewGuid();
        _betrieb.Mit(async d =>
        {
            var zeiten = d.GetRequiredService<ITimeRecordStore>();
            // Records are added out of time order. 16:00+01:00 is 15:00Z and 08:00+01:00 is 07:00Z
            // on 2 March. The third record, 08:00+02:00, is 06:00Z on 1 April, which falls after
            // the March range ends.
            zeiten.Add(TimeRecord.Create(_betrieb.FirmaId, _betrieb.InhaberId, "ClockOut", DateTimeOffset.Parse("2026-03-02T16:00:00+01:00")));
            zeiten.Add(TimeRecord.Create(_betrieb.FirmaId, _betrieb.InhaberId, "ClockIn", DateTimeOffset.Parse("2026-03-02T08:00:00+01:00"), projectId: projekt));
            zeiten.Add(TimeRecord.Create(_betrieb.FirmaId, _betrieb.InhaberId, "ClockIn", DateTimeOffset.Parse("2026-04-01T08:00:00+02:00")));
            await zeiten.SaveChangesAsync();
            return 0;
        });

        var maerz = _betrieb.Mit(d => d.GetRequiredService<ITimeRecordStore>().ListAsync(
            new TimeRecordQuery(DateTimeOffset.Parse("2026-03-01T00:00:00Z"), DateTimeOffset.Parse("2026-04-01T00:00:00Z"), _betrieb.InhaberId)));
        // The result comes back in time order, not insertion order.
        Assert.Equal(["ClockIn", "ClockOut"], maerz.Select(z => z.EventType));
        // Only ProjectId is set, so no date range or person narrows this query.
        var imProjekt = _betrieb.Mit(d => d.GetRequiredService<ITimeRecordStore>().ListAsync(new TimeRecordQuery(ProjectId: projekt)));
        Assert.Single(imProjekt);
        // Listing by person without a range returns all three of the owner's records.
        Assert.Equal(3, _betrieb.Mit(d => d.GetRequiredService<ITimeRecordStore>().ListAsync(_betrieb.InhaberId)).Count);

        // Jede angelegte Zeit hat ihren Eintrag im Protokoll, die Eintraege selbst keinen.
        var protokoll = _betrieb.Mit(d => d.GetRequiredService<AppDbContext>().AuditLog.ToListAsync());
        var zeitEintraege = protokoll.Where(e => e.EntityType == nameof(TimeRecord)).ToList();
        Assert.Equal(3, zeitEintraege.Count);
        Assert.All(zeitEintraege, e => Assert.Equal("Created", e.Action));
        Assert.All(zeitEintraege, e => Assert.Equal(_betrieb.FirmaId, e.TenantId));
        // maerz[0] is the ClockIn, and the new values of its Created entry contain the event type.
        Assert.Contains("ClockIn", zeitEintraege.First(e => e.EntityId == maerz[0].Id).NewValues);
        Assert.DoesNotContain(protokoll, e => e.EntityType == nameof(AuditLogEntry));

        // Eine Aenderung schreibt die alten und neuen Werte.
        _betrieb.Mit(async d =>
        {
            var stammdaten = d.GetRequiredService<IMasterDataStore>();
            (await stammdaten.FindEmployeeAsync(_betrieb.InhaberId))!.Rename("Inge Neu");
            await stammdaten.SaveChangesAsync();
            return 0;
        });
        // Exactly one Updated entry is expected for the employee.
        var aenderung = _betrieb.Mit(d => d.GetRequiredService<AppDbContext>().AuditLog
            .Where(e => e.EntityId == _betrieb.InhaberId && e.Action == "Updated").SingleAsync());
        Assert.Contains("Inge Inhaber", aenderung.OldValues);
        Assert.Contains("Inge Neu", aenderung.NewValues);
    }
}
