/*
 * Builds the service provider for infrastructure tests. It uses a SQLite database in a fresh
 * temporary folder, migrates it and sets up the company "Muster GmbH" with owner "Inge Inhaber".
 * It then sets that company on the tenant context. Mit runs each piece of test work in its own
 * scope and blocks on it. Dispose releases the provider and connections before deleting the
 * folder.
 */
namespace Oblevan.Tests.Infrastructure;

using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Oblevan.Core.Interfaces;
using Oblevan.Core.Setup;
using Oblevan.Infrastructure.Persistence;
using Oblevan.Infrastructure.Sync;

/// <summary>
/// Persistence and sync on a SQLite file in a temporary folder, joined as DesktopHost joins them,
/// with a company set up and set on the TenantContext.
/// </summary>
public sealed class Betrieb : IDisposable
{
    /// <summary>
    /// Passed to the sync registration as UTF-8 bytes.
    /// </summary>
    public const string Schluessel = "ein-schluessel-nur-fuer-diesen-test-0123456789";

    /// <summary>
    /// A new folder per instance gives each test its own database file.
    /// </summary>
    private readonly string _ordner = Path.Combine(Path.GetTempPath(), "oblevan-test-" + Guid.NewGuid().ToString("N"));
    private readonly ServiceProvider _dienste;

    public Betrieb()
    {
        var dienste = new ServiceCollection();
        dienste.AddOblevanPersistence(LocalDatabase.Options(_ordner));
        dienste.AddOblevanSync(Encoding.UTF8.GetBytes(Schluessel));
        dienste.AddSingleton<TenantContext>();
        // The interface resolves to the same singleton, so the Set call below is what
        // ITenantContext reports.
        dienste.AddSingleton<ITenantContext>(sp => sp.GetRequiredService<TenantContext>());
        dienste.AddSingleton<CurrentUserService>();
        dienste.AddSingleton<ICurrentUserService>(sp => sp.GetRequiredService<CurrentUserService>());
        _dienste = dienste.BuildServiceProvider();
        // Migrations must run before setup, which writes into the tables.
        _dienste.ApplyMigrationsAsync().GetAwaiter().GetResult();

        var ergebnis = Mit(d => d.GetRequiredService<ISetupService>().CreateAsync(new CompanySetup("Muster GmbH", "Inge Inhaber")));
        FirmaId = ergebnis.Company.Id;
        InhaberId = ergebnis.Owner.Id;
        // The tenant can only be set once setup has produced the company id. Later work through
        // Mit then runs for this company.
        _dienste.GetRequiredService<TenantContext>().Set(FirmaId);
    }

    public Guid FirmaId { get; }

    public Guid InhaberId { get; }

    /// <summary>Eine Arbeit in einem eigenen Bereich, wie ServiceScopes.UseAsync.</summary>
    public T Mit<T>(Func<IServiceProvider, Task<T>> arbeit)
    {
        using IServiceScope bereich = _dienste.CreateScope();
        // The scope is disposed only after the task completes. GetResult rethrows the original
        // exception, so Assert.Throws sees it unwrapped.
        return arbeit(bereich.ServiceProvider).GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        _dienste.Dispose();
        // Pooled connections can keep the database file open, which would block deleting the
        // folder.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(_ordner, recursive: true);
    }
}
