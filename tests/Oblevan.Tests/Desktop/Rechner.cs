namespace Oblevan.Tests.Desktop;

using Microsoft.Extensions.DependencyInjection;
using Oblevan.Core.Entities;
using Oblevan.Core.Interfaces;
using Oblevan.Core.Sync;
using Oblevan.Desktop.Data;
using Oblevan.Desktop.Services;
using Oblevan.Desktop.ViewModels;

/// <summary>
/// The desktop on a temporary data folder, started through DesktopHost.Start and joined by
/// MainWindowViewModel as App does, with a file dialog and a clipboard of the test's own.
/// </summary>
public sealed class Rechner : IDisposable
{
    private readonly string _ordner = Path.Combine(Path.GetTempPath(), "oblevan-desktop-" + Guid.NewGuid().ToString("N"));
    private readonly LicenceActivation? _aktivierung;

    public Rechner(bool einrichten = true, LicenceActivation? aktivierung = null, Action<string>? vorDemStart = null)
    {
        _aktivierung = aktivierung;
        vorDemStart?.Invoke(Path.Combine(_ordner, "Oblevan"));
        Starten();
        if (einrichten)
        {
            var einrichtung = Seite<SetupViewModel>();
            einrichtung.CompanyName = "Malerbetrieb Meier";
            einrichtung.OwnerName = "Anna Meier";
            einrichtung.AnlegenCommand.ExecuteAsync(null).GetAwaiter().GetResult();
        }
    }

    public DesktopHost Host { get; private set; } = null!;

    public MainWindowViewModel Fenster { get; private set; } = null!;

    public Dateiauswahl Dateien { get; } = new();

    public Zwischenablage Ablage { get; } = new();

    public Guid InhaberId => Dienste(d => d.GetRequiredService<IMasterDataStore>().ListEmployeesAsync(true)).First().Id;

    public T Seite<T>() where T : PageViewModel => Fenster.Pages.OfType<T>().Single();

    /// <summary>Die Seite, frisch geladen, wie beim Oeffnen im Fenster.</summary>
    public T Geladen<T>(string? edition = null) where T : PageViewModel
    {
        T seite = Seite<T>();
        if (edition is not null)
        {
            seite.UseEdition(edition);
        }

        seite.LoadAsync().GetAwaiter().GetResult();
        return seite;
    }

    public T Dienste<T>(Func<IServiceProvider, Task<T>> arbeit) => Host.Scopes.UseAsync(arbeit).GetAwaiter().GetResult();

    /// <summary>Das Programm beenden und auf demselben Ordner wieder starten.</summary>
    public void Neustart()
    {
        Host.Dispose();
        Starten();
    }

    /// <summary>Das Telefon des Betriebs (ohne Person), gebunden zu einer Zeit mit Ticks unter einer Mikrosekunde.</summary>
    public Device Telefon(string schluessel) => Dienste(d => d.GetRequiredService<ISyncService>()
        .BindDeviceAsync(schluessel, "Telefon " + schluessel, "android", DateTimeOffset.Parse("2026-10-01T06:00:00.1234567Z")));

    /// <summary>
    /// Die Datei, die das Telefon fuer den Desktop schreibt, signiert mit dem Schluessel dieser Installation;
    /// sie gibt den Besitzzeitraum zurueck, den die Datei des Desktops fuer das Geraet nennt.
    /// </summary>
    public string DateiVomTelefon(Device geraet, IncomingTimeRecord[] zeiten, ExchangeAbsence[]? abwesenheiten = null)
    {
        ExchangePeriod zeitraum = Dienste(d => d.GetRequiredService<ISyncService>().BuildDevicePackageAsync(geraet.DeviceKey)).Period;
        var paket = new ExchangePackage(ExchangePackage.CurrentFormatVersion, "to_desktop", geraet.TenantId, geraet.DeviceKey,
            Host.CompanyName!, DateTimeOffset.Parse("2026-12-01T06:00:00Z"), zeitraum,
            [], [], [], zeiten, new ExchangeSummary(0, 0, 0, zeiten.Length, 0), [], abwesenheiten);
        return Dienste(d => Task.FromResult(d.GetRequiredService<IExchangeFileService>().Serialize(paket)));
    }

    /// <summary>Liest die Datei ein, wie die Seite Geraete es tut.</summary>
    public SyncOutcome Einlesen(string datei) => Dienste(d => d.GetRequiredService<ISyncService>()
        .ApplyPackageAsync(d.GetRequiredService<IExchangeFileService>().Deserialize(datei)));

    /// <summary>Ein Stempel der Inhaberin, wie das Telefon ihn schreibt.</summary>
    public IncomingTimeRecord Stempel(string art, string zeit, Guid? projekt = null, Guid? id = null) =>
        new(id ?? Guid.NewGuid(), InhaberId, art, DateTimeOffset.Parse(zeit), "mobile_app", null, projekt, 0, null,
            DateTimeOffset.Parse("2026-12-01T06:00:00Z"));

    public void Dispose()
    {
        Host.Dispose();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(_ordner, recursive: true);
    }

    private void Starten()
    {
        Host = DesktopHost.Start(_ordner, _aktivierung);
        Fenster = new MainWindowViewModel(Host);
        Fenster.SetDateiauswahl(Dateien);
        Fenster.SetZwischenablage(Ablage);
    }

    /// <summary>A file dialog that keeps what is saved and hands out what the test puts in.</summary>
    public sealed class Dateiauswahl : IDateiauswahl
    {
        public string? Zulesen { get; set; }

        public string? Name { get; private set; }

        public byte[] Inhalt { get; private set; } = [];

        public Task<string?> LesenAsync() => Task.FromResult(Zulesen);

        public Task<bool> SchreibenAsync(string vorschlag, string inhalt) =>
            SchreibenAsync(vorschlag, System.Text.Encoding.UTF8.GetBytes(inhalt));

        public Task<bool> SchreibenAsync(string vorschlag, ReadOnlyMemory<byte> inhalt)
        {
            Name = vorschlag;
            Inhalt = inhalt.ToArray();
            return Task.FromResult(true);
        }
    }

    public sealed class Zwischenablage : IZwischenablage
    {
        public string? Text { get; private set; }

        public Task KopiereAsync(string text)
        {
            Text = text;
            return Task.CompletedTask;
        }
    }
}
