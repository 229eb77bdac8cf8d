/*
 * Registers the data access services in a dependency injection container. The IConfiguration
 * overload reads DatabaseOptions and hands them to the options overload. That overload registers
 * the options, the tenant and user context, the audit interceptor, the stores, export and setup,
 * and then exactly one provider-specific DbContext. Concrete and interface registrations of
 * TenantContext and CurrentUserService resolve to one instance per scope, so a tenant set on
 * TenantContext is seen through ITenantContext. AppDbContext is forwarded to whichever provider
 * context was chosen.
 */
using Oblevan.Core.Export;
using Oblevan.Core.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Oblevan.Infrastructure.Absences;
using Oblevan.Infrastructure.Export;
using Oblevan.Infrastructure.MasterData;
using Oblevan.Infrastructure.Persistence.Interceptors;
using Oblevan.Infrastructure.Persistence.Sqlite;
using Oblevan.Infrastructure.Persistence.SqlServer;
using Oblevan.Infrastructure.Setup;
using Oblevan.Infrastructure.TimeTracking;

namespace Oblevan.Infrastructure.Persistence;

/// <summary>
/// Registriert Datenbankkontext, Datenzugriffe und Mehrbetriebefähigkeit.
/// </summary>
public static class PersistenceServiceCollectionExtensions
{
    /// <summary>
    /// Registriert den vollständigen Datenzugriff gemäß Konfiguration.
    /// </summary>
    /// <param name="services">Der zu ergänzende Dienstcontainer.</param>
    /// <param name="configuration">Die Anwendungskonfiguration.</param>
    /// <returns>Der ergänzte Dienstcontainer.</returns>
    public static IServiceCollection AddOblevanPersistence(this IServiceCollection services, IConfiguration configuration)
    {
        // Only configuration is checked here; services is checked by the overload called next.
        ArgumentNullException.ThrowIfNull(configuration);
        return services.AddOblevanPersistence(DatabaseOptions.Read(configuration));
    }

    /// <summary>
    /// Registriert den vollständigen Datenzugriff mit übergebenen Optionen.
    /// </summary>
    /// <param name="services">Der zu ergänzende Dienstcontainer.</param>
    /// <param name="options">Die Datenbankoptionen.</param>
    /// <returns>Der ergänzte Dienstcontainer.</returns>
    public static IServiceCollection AddOblevanPersistence(this IServiceCollection services, DatabaseOptions options)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(options);

        // The same options object is shared for the whole lifetime of the container.
        services.AddSingleton(options);
        services.AddScoped<TenantContext>();
        // The factory returns the scoped TenantContext instead of creating a second instance, so
        // setting and reading the tenant happen on the same object.
        services.AddScoped<ITenantContext>(sp => sp.GetRequiredService<TenantContext>());
        services.AddScoped<CurrentUserService>();
        services.AddScoped<ICurrentUserService>(sp => sp.GetRequiredService<CurrentUserService>());
        services.AddScoped<AuditInterceptor>();
        services.AddScoped<IMasterDataStore, MasterDataStore>();
        services.AddScoped<ITimeRecordStore, TimeRecordStore>();
        services.AddScoped<IAbsenceStore, AbsenceStore>();
        services.AddScoped<IExportService, TimeExportService>();
        // TryAdd keeps a TimeProvider that was registered earlier.
        services.TryAddSingleton(TimeProvider.System);
        // GetService yields null when no IPasswordHasher is registered, and that null is passed to
        // SetupService.
        services.AddScoped<ISetupService>(sp => new SetupService(sp.GetRequiredService<IMasterDataStore>(), sp.GetService<IPasswordHasher>()));

        var contextType = DatabaseProviderOptions.ContextTypeFor(options.Provider);
        // Every context type other than SqliteAppDbContext falls to the SQL Server branch.
        if (contextType == typeof(SqliteAppDbContext))
        {
            // Scoped options make the builder callback run per scope, so the scoped
            // AuditInterceptor comes from the same scope as the context.
            services.AddDbContext<SqliteAppDbContext>((sp, builder) =>
                ConfigureContext(builder, options, sp), contextLifetime: ServiceLifetime.Scoped, optionsLifetime: ServiceLifetime.Scoped);
            // AppDbContext resolves to the same scoped SqliteAppDbContext instance.
            services.AddScoped<AppDbContext>(sp => sp.GetRequiredService<SqliteAppDbContext>());
        }
        else
        {
            services.AddDbContext<SqlServerAppDbContext>((sp, builder) =>
                ConfigureContext(builder, options, sp), contextLifetime: ServiceLifetime.Scoped, optionsLifetime: ServiceLifetime.Scoped);
            services.AddScoped<AppDbContext>(sp => sp.GetRequiredService<SqlServerAppDbContext>());
        }

        return services;
    }

    /// <summary>
    /// Applies provider and connection string first, then attaches the audit interceptor from the
    /// given scope.
    /// </summary>
    private static void ConfigureContext(DbContextOptionsBuilder builder, DatabaseOptions options, IServiceProvider serviceProvider)
    {
        DatabaseProviderOptions.UseOblevanProvider(builder, options.Provider, options.ConnectionString);
        builder.AddInterceptors(serviceProvider.GetRequiredService<AuditInterceptor>());
    }
}
