using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Oblevan.Infrastructure.Persistence;

/// <summary>
/// Bringt die Datenbank beim Start auf den Stand der Migrationen, sofern
/// die Einstellungen es verlangen.
/// </summary>
public static class DatabaseInitializer
{
    /// <summary>
    /// Wendet die Migrationen an, sofern die Einstellungen es verlangen.
    /// </summary>
    /// <param name="services">Der Dienstanbieter.</param>
    /// <param name="cancellationToken">Das Abbruchsignal.</param>
    /// <returns>True, wenn Migrationen angewendet wurden.</returns>
    public static async Task<bool> ApplyMigrationsAsync(
        this IServiceProvider services,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(services);

        var options = services.GetService<DatabaseOptions>();
        // Without registered DatabaseOptions nothing is migrated and the method returns false.
        if (options is null || !options.ApplyMigrationsOnStartup)
        {
            return false;
        }

        // The context comes from a scope of its own, so it is disposed after migrating and never
        // taken from the root provider.
        await using var scope = services.CreateAsyncScope();
        var ctx = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        await ctx.Database.MigrateAsync(cancellationToken);
        return true;
    }
}
