namespace Oblevan.Tests.Infrastructure;

using Microsoft.Extensions.DependencyInjection;
using Oblevan.Core.Entities;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;
using Oblevan.Core.Sync;

/// <summary>Die Austauschdatei und das Einspielen der Datei eines Telefons.</summary>
public sealed class AustauschTests : IDisposable
{
    private readonly Betrieb _betrieb = new();
    private readonly Device _geraet;

    public AustauschTests()
    {
        _geraet = _betrieb.Mit(d => d.GetRequiredService<ISyncService>().BindDeviceAsync(
            "PHONE-1", "Telefon Inge", "android", DateTimeOffset.Parse("2026-01-01T00:00:00Z"), _betrieb.InhaberId));
    }

    public void Dispose() => _betrieb.Dispose();

    /// <summary>Die Datei, wie das Telefon sie fuer den Desktop schreibt.</summary>
    private ExchangePackage VomTelefon(params IncomingTimeRecord[] zeiten) => new(
        ExchangePackage.CurrentFormatVersion, "to_desktop", _betrieb.FirmaId, _geraet.DeviceKey, "Muster GmbH",
        DateTimeOffset.Parse("2026-03-03T06:00:00Z"), new ExchangePeriod(_geraet.OwnedFrom, null),
        [], [], [], zeiten, new ExchangeSummary(0, 0, 0, zeiten.Length, 0), []);

    private IncomingTimeRecord Zeit(Guid id, string art, string zeitpunkt) =>
        new(id, _betrieb.InhaberId, art, DateTimeOffset.Parse(zeitpunkt), "mobile_app", null, null, 0, null,
            DateTimeOffset.Parse("2026-03-02T18:00:00Z"));

    [Fact]
    public void Die_Stammdatendatei_wird_gelesen_wie_geschrieben_und_eine_geaenderte_abgewiesen()
    {
        var dateien = _betrieb.Mit(d => Task.FromResult(d.GetRequiredService<IExchangeFileService>()));
        ExchangePackage paket = _betrieb.Mit(d => d.GetRequiredService<ISyncService>().BuildDevicePackageAsync("PHONE-1"));
        string datei = dateien.Serialize(paket);

        ExchangePackage gelesen = dateien.Deserialize(datei);
        Assert.Equal(paket.Canonical(), gelesen.Canonical());
        Assert.Equal("Inge Inhaber", Assert.Single(gelesen.Employees).Name);

        Assert.Throws<ValidationException>(() => dateien.Deserialize(datei.Replace("Inge Inhaber", "Inge Inhabar")));
        Assert.Throws<ValidationException>(() => dateien.Deserialize("kein json"));
    }

    [Fact]
    public void Die_Datei_des_Telefons_bringt_neue_Zeiten_und_eine_geaenderte_oeffnet_einen_Konflikt()
    {
        Guid kommen = Guid.NewGuid();
        var dateien = _betrieb.Mit(d => Task.FromResult(d.GetRequiredService<IExchangeFileService>()));
        string datei = dateien.Serialize(VomTelefon(
            Zeit(kommen, "ClockIn", "2026-03-02T07:00:00Z"), Zeit(Guid.NewGuid(), "ClockOut", "2026-03-02T15:00:00Z")));

        SyncOutcome erst = _betrieb.Mit(d => d.GetRequiredService<ISyncService>().ApplyPackageAsync(dateien.Deserialize(datei)));
        Assert.Equal(2, erst.AcceptedCount);
        Assert.Equal(2, _betrieb.Mit(d => d.GetRequiredService<ITimeRecordStore>().ListAsync(_betrieb.InhaberId)).Count);

        SyncOutcome wieder = _betrieb.Mit(d => d.GetRequiredService<ISyncService>().ApplyPackageAsync(dateien.Deserialize(datei)));
        Assert.Equal(2, wieder.AlreadyKnownCount);

        SyncOutcome geaendert = _betrieb.Mit(d => d.GetRequiredService<ISyncService>().ApplyPackageAsync(
            VomTelefon(Zeit(kommen, "ClockIn", "2026-03-02T06:30:00Z"))));
        Assert.Equal(1, geaendert.ConflictCount);
        SyncConflict konflikt = Assert.Single(_betrieb.Mit(d => d.GetRequiredService<ISyncService>().ListConflictsAsync(false)));
        Assert.Equal(kommen, konflikt.EntityId);
    }
}
