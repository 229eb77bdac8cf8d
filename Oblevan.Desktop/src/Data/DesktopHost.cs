/*
 * Builds and owns the desktop's dependency-injection container and exposes the licence, the
 * integrity key and the active company to the UI. Start reads the integrity key and the licence
 * from the local folder and registers persistence, sync and the tenant and user services. It then
 * applies migrations synchronously and picks up an existing company. The tenant id lives in the
 * TenantContext singleton, which LoadCompany, UseCompany and SetupAsync set, so later scopes work
 * inside that company. CheckLicenceAsync replaces the in-memory licence state, saves it and raises
 * LicenceStandChanged, and Dispose tears down the container.
 */
using Oblevan.Core.Entities;
using Oblevan.Core.Interfaces;
using Oblevan.Core.Licensing;
using Oblevan.Core.Services;
using Oblevan.Core.Setup;
using Oblevan.Infrastructure.Persistence;
using Oblevan.Infrastructure.Sync;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;
using System.Text;

namespace Oblevan.Desktop.Data;

/// <summary>
/// Die Verdrahtung des Desktops: Datenbank, Lizenz, Einrichtung und Firma.
/// </summary>
public sealed class DesktopHost : IDisposable
{
    /// <summary>
    /// Root container, disposed in Dispose, which also disposes the disposable services the
    /// container created.
    /// </summary>
    private readonly ServiceProvider _dienste;

    /// <summary>
    /// Private, so instances come only from Start, which sets Scopes, the key, the licence and its
    /// state through the object initializer before LoadCompany runs.
    /// </summary>
    private DesktopHost(ServiceProvider dienste, string folder, string edition, Guid? companyId, string? companyName, LicenceActivation? activation)
    {
        _dienste = dienste;
        Folder = folder;
        Edition = edition;
        CompanyId = companyId;
        CompanyName = companyName;
        Activation = activation;
    }

    /// <summary>
    /// Null when Start got no activation; CheckLicenceAsync then returns false without asking the
    /// server.
    /// </summary>
    private LicenceActivation? Activation { get; }

    /// <summary>
    /// Der lokale Integritaetsschluessel dieser Installation.
    /// </summary>
    public string IntegrityKey { get; private set; } = string.Empty;

    public string Folder { get; }

    public string IntegrityKeyFile => LocalIntegrityKey.Pfad(Folder);

    public string Edition { get; }

    public Licence Licence { get; private init; } = Licence.None;

    /// <summary>
    /// Starts from the state loaded from the folder and is replaced only by a successful
    /// CheckLicenceAsync.
    /// </summary>
    public LicenceStand LicenceStand { get; private set; } = LicenceStand.Unknown;

    public event Action? LicenceStandChanged;

    /// <summary>Die Lizenzanzeige fuer den Kopf.</summary>
    public string LicenceAnzeige => LicenceStand.IsChecked || LicenceStand.IsSuspended
        ? Licence.Describe(DateTimeOffset.UtcNow) + " · " + LicenceStand.Anzeige
        : Licence.Describe(DateTimeOffset.UtcNow);

    public bool IsLicenceSuspended => LicenceStand.IsSuspended;

    public Guid? CompanyId { get; private set; }

    public string? CompanyName { get; private set; }

    /// <summary>Ob noch keine Firma eingerichtet ist</summary>
    public bool SetupRequired => CompanyId is null;

    /// <summary>
    /// Null until Start's object initializer assigns it, so nothing may use it before then.
    /// </summary>
    public ServiceScopes Scopes { get; private set; } = null!;

    public static DesktopHost Start(string? baseFolder = null, LicenceActivation? activation = null)
    {
        var optionen = DesktopDatabase.Options(baseFolder);
        var ordner = DesktopDatabase.Folder(baseFolder);

        // Den Integritaetsschluessel vor dem Dienstcontainer lesen: die
        // Synchronisation bekommt ihn als Bytes.
        var schluessel = LocalIntegrityKey.Lesen(ordner);
        // UTF-8 bytes of the key string, the form that AddOblevanSync takes.
        var integritaet = Encoding.UTF8.GetBytes(schluessel);
        var schein = LocalLicence.Load(ordner);
        // The edition is evaluated once against the current UTC time, so it stays fixed for the
        // host's lifetime.
        var edition = schein.Edition(DateTimeOffset.UtcNow);

        var dienste = new ServiceCollection();
        dienste.AddOblevanPersistence(optionen);
        dienste.AddOblevanSync(integritaet);
        dienste.AddSingleton<TenantContext>();
        // Forwarding to the concrete singleton means code that asks for ITenantContext sees the id
        // that TenantContext.Set stores.
        dienste.AddSingleton<ITenantContext>(sp => sp.GetRequiredService<TenantContext>());
        dienste.AddSingleton<CurrentUserService>();
        dienste.AddSingleton<ICurrentUserService>(sp => sp.GetRequiredService<CurrentUserService>());

        var container = dienste.BuildServiceProvider();
        // Migrations finish, blocking the calling thread, before LoadCompany queries Tenants.
        DatabaseInitializer.ApplyMigrationsAsync(container).GetAwaiter().GetResult();

        var host = new DesktopHost(container, ordner, edition, null, null, activation)
        {
            Scopes = new ServiceScopes(container),
            IntegrityKey = schluessel,
            Licence = schein,
            LicenceStand = LocalLicenceState.Load(ordner, schein),
        };
        // With no tenant row, CompanyId stays null and SetupRequired is true.
        host.LoadCompany();
        return host;
    }

    /// <summary>
    /// Fragt den Lizenzserver nach dem Stand der Lizenz.
    /// Liefert false, wo nichts zu fragen war oder der Server die Lizenz nicht
    /// kennt — der letzte Stand bleibt dann stehen.
    /// </summary>
    public async Task<bool> CheckLicenceAsync(HttpClient? client = null, CancellationToken cancellationToken = default)
    {
        if (Activation is null || Licence.IsEmpty)
        {
            return false;
        }

        var antwort = await Activation.AskAsync(Licence, client, cancellationToken);
        // A null or unknown answer leaves both the in-memory state and the saved state as they
        // were.
        if (antwort is null || !antwort.Known)
        {
            return false;
        }

        var stand = new LicenceStand(antwort.State, antwort.CheckedAt);
        LicenceStand = stand;
        // Stored in the folder before the handlers of LicenceStandChanged run.
        LocalLicenceState.Save(Folder, Licence, stand);
        LicenceStandChanged?.Invoke();
        return true;
    }

    /// <summary>Legt die Firma an</summary>
    public async Task<SetupOutcome> SetupAsync(CompanySetup setup)
    {
        ArgumentNullException.ThrowIfNull(setup);

        var ergebnis = await Scopes.UseAsync(async dienste =>
            await dienste.GetRequiredService<ISetupService>().CreateAsync(setup));

        // Nach der Einrichtung gilt die neue Firma.
        UseCompany(ergebnis.Company.Id, ergebnis.Company.Name);
        return ergebnis;
    }

    /// <summary>Die Firma, falls schon eine eingerichtet ist</summary>
    public async Task<Tenant?> FindCompanyAsync()
    {
        return await Scopes.UseAsync(async dienste => await dienste.GetRequiredService<IMasterDataStore>().FindCompanyAsync());
    }

    /// <summary>Aendert die Grunddaten und ersetzt den Feiertagsbestand</summary>
    public async Task<Tenant> SaveCompanyAsync(string name, Address address, decimal weeklyHours, decimal vacationDays, string holidayRegion, IReadOnlyList<Holiday> holidays)
    {
        ArgumentNullException.ThrowIfNull(address);
        ArgumentNullException.ThrowIfNull(holidays);

        var company = await Scopes.UseAsync(async dienste =>
        {
            var stammdaten = dienste.GetRequiredService<IMasterDataStore>();
            var gefunden = await stammdaten.FindCompanyAsync();
            // Throws InvalidOperationException when no company exists; nothing has been changed or
            // saved at that point.
            var betrieb = gefunden ?? throw new InvalidOperationException("Es gibt keine Firma. Erst einrichten.");

            betrieb.Rename(name);
            betrieb.SetAddress(address.Street, address.PostalCode, address.City, address.Latitude, address.Longitude);
            betrieb.SetWorkRules(weeklyHours, vacationDays);
            betrieb.SetHolidayRegion(holidayRegion);

            // Einmal gegen den Kalender pruefen, bevor irgendetwas geloescht wird.
            new Oblevan.Core.Services.WorkCalendar(betrieb.HolidayRegion, null).EnsureValid(holidays);

            // All stored company holidays are removed and the given list is added, so an empty
            // list leaves none. Both changes are written by the single SaveChangesAsync below.
            foreach (var eintrag in await stammdaten.ListCompanyHolidaysAsync())
            {
                stammdaten.RemoveCompanyHoliday(eintrag);
            }

            foreach (var holiday in holidays)
            {
                stammdaten.AddCompanyHoliday(TenantHoliday.Create(betrieb.Id, holiday.Day, holiday.Name));
            }

            await stammdaten.SaveChangesAsync();
            return betrieb;
        });

        // Only the name is refreshed; the id and the tenant context stay as they were.
        CompanyName = company.Name;
        return company;
    }

    /// <summary>
    /// Die Firma ist bekannt: ab hier arbeitet jeder Bereich in ihr.
    /// </summary>
    public void UseCompany(Guid companyId, string companyName)
    {
        // Checked first, so a blank name throws before CompanyId or the tenant context change.
        ArgumentException.ThrowIfNullOrWhiteSpace(companyName);

        CompanyId = companyId;
        CompanyName = companyName;

        // TenantContext is a singleton, so setting it in one scope applies to every later scope of
        // the container.
        Scopes.Use(dienste => dienste.GetRequiredService<TenantContext>().Set(companyId));
    }

    public void Dispose() => _dienste.Dispose();

    private void LoadCompany()
    {
        var company = Scopes.Use(dienste =>
        {
            // Takes the first tenant row found, with no ordering.
            var company = dienste.GetRequiredService<AppDbContext>().Tenants.FirstOrDefault();

            // Die Datenbank ist genau einer Firma zugeordnet
            if (company is not null)
            {
                dienste.GetRequiredService<TenantContext>().Set(company.Id);
            }

            return company;
        });

        if (company is not null)
        {
            CompanyId = company.Id;
            CompanyName = company.Name;
        }
    }
}
