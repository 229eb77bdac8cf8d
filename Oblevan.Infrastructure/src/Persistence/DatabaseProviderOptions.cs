using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Oblevan.Infrastructure.Persistence;

/// <summary>
/// Verbindet einen Kontext mit dem gewaehlten Datenbankanbieter. Hier stehen
/// die einzigen anbieterabhaengigen Aufrufe; alles andere ist
/// anbieterunabhaengig.
/// </summary>
public static class DatabaseProviderOptions
{
    /// <summary>
    /// Setzt den Anbieter fuer einen Kontext, der zu ihm passen muss.
    /// </summary>
    /// <param name="builder">Der Optionsbauer.</param>
    /// <param name="provider">Der Anbieter.</param>
    /// <param name="connectionString">Die Verbindungszeichenfolge.</param>
    /// <returns>Derselbe Optionsbauer.</returns>
    public static DbContextOptionsBuilder<TContext> UseOblevanProvider<TContext>(
        this DbContextOptionsBuilder<TContext> builder,
        string provider,
        string connectionString) where TContext : AppDbContext
    {
        // ContextTypeFor throws for an unknown provider before the type check. After it, a pairing
        // such as "sqlite" with SqlServerAppDbContext is rejected, because each provider has its
        // own context type.
        var expected = ContextTypeFor(provider);
        if (typeof(TContext) != expected)
        {
            throw new InvalidOperationException(
                $"Der Kontext '{typeof(TContext).Name}' passt nicht zum Anbieter '{provider}'. " +
                $"Erwartet wird {expected.Name}.");
        }

        // SetProvider also replaces the model cache key factory. EF Core otherwise caches the
        // model per context type, so a context type used with both providers through the overload
        // below could reuse a model built for the other provider.
        SetProvider(builder, provider, connectionString);
        return builder;
    }

    /// <summary>
    /// Setzt den Anbieter ohne Pruefung des Kontexttyps.
    /// </summary>
    /// <param name="builder">Der Optionsbauer.</param>
    /// <param name="provider">Der Anbieter.</param>
    /// <param name="connectionString">Die Verbindungszeichenfolge.</param>
    /// <returns>Derselbe Optionsbauer.</returns>
    public static DbContextOptionsBuilder UseOblevanProvider(
        this DbContextOptionsBuilder builder,
        string provider,
        string connectionString)
    {
        // There is no type check here; the caller must pair the context and the provider.
        SetProvider(builder, provider, connectionString);
        return builder;
    }

    /// <summary>
    /// Liefert den Kontexttyp zu einem Anbieter.
    /// </summary>
    /// <param name="provider">Der Anbieter.</param>
    /// <returns>Der Kontexttyp dieses Anbieters.</returns>
    internal static Type ContextTypeFor(string provider) => provider switch
    {
        DatabaseProviders.Sqlite => typeof(Sqlite.SqliteAppDbContext),
        DatabaseProviders.SqlServer => typeof(SqlServer.SqlServerAppDbContext),
        _ => throw new InvalidOperationException(
                $"Unbekannter Datenbankanbieter '{provider}'. Erlaubt: {string.Join(", ", DatabaseProviders.All)}"),
    };

    /// <summary>
    /// Setzt den Anbieter und die Modell-Cache-Schluessel.
    /// </summary>
    /// <param name="builder">Der Optionsbauer.</param>
    /// <param name="provider">Der Anbieter.</param>
    /// <param name="connectionString">Die Verbindungszeichenfolge.</param>
    private static void SetProvider(DbContextOptionsBuilder builder, string provider, string connectionString)
    {
        ArgumentNullException.ThrowIfNull(builder);
        // A blank connection string throws before any provider is set.
        ArgumentException.ThrowIfNullOrWhiteSpace(connectionString);

        // The match is ordinal, the same as IsKnown.
        if (provider == DatabaseProviders.Sqlite)
        {
            builder.UseSqlite(connectionString);
        }
        else if (provider == DatabaseProviders.SqlServer)
        {
            builder.UseSqlServer(connectionString);
        }
        else
        {
            throw new InvalidOperationException(
                $"Unbekannter Datenbankanbieter '{provider}'. Erlaubt: {string.Join(", ", DatabaseProviders.All)}");
        }

        // Der Modell-Cache wird je Anbieter getrennt gefuehrt.
        builder.ReplaceService<IModelCacheKeyFactory, ProviderModelCacheKeyFactory>();
    }
}
