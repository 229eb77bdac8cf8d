using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using MsLogger = Microsoft.Extensions.Logging.ILogger;

namespace Oblevan.Infrastructure.Persistence.Portal;

/// <summary>
/// Verdrahtung der Portal-Datenbank.
/// </summary>
public static class PortalPersistenceServiceCollectionExtensions
{
    public static IServiceCollection AddOblevanPortalPersistence(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        // The configuration is read once here; later changes are not seen by the state or the
        // factory.
        services.AddSingleton(new PortalDatabaseState(configuration));
        // A singleton is enough because the factory holds only the state and builds a fresh
        // context on each call.
        services.AddSingleton<PortalDbContextFactory>();

        return services;
    }

    /// <summary>
    /// Zieht die Portal-Datenbank auf den Stand der Migrationsdateien. Ist die Datenbank nicht
    /// eingerichtet, wird eine Warnung geschrieben und <c>false</c> kommt zurueck, damit der Host die
    /// Kontoendpunkte mit <c>503</c> beantwortet. Schlaegt die Migration fehl, wird der Fehler
    /// protokolliert und ebenfalls <c>false</c> zurueckgegeben.
    /// </summary>
    public static async Task<bool> MigratePortalDatabaseAsync(
        this IServiceProvider provider,
        MsLogger logger,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(provider);
        ArgumentNullException.ThrowIfNull(logger);

        PortalDbContextFactory factory = provider.GetRequiredService<PortalDbContextFactory>();

        // This is checked before Create, which would throw on the same condition.
        if (!factory.IsConfigured)
        {
            logger.LogWarning(
                "Portal-Datenbank nicht eingerichtet - Kontoendpunkte antworten mit 503. Es fehlt {Schluessel}.",
                "ConnectionStrings:DefaultConnection");
            return false;
        }

        // Every exception, cancellation included, is caught below and turned into false, so the
        // caller gets false instead of an exception.
        try
        {
            // The context is disposed when the block ends, whether migration succeeds or fails.
            await using PortalDbContext context = factory.Create();
            await context.Database.MigrateAsync(cancellationToken);
            return true;
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Migration der Portal-Datenbank fehlgeschlagen.");
            return false;
        }
    }
}
