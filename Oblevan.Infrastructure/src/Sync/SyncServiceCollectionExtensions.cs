using System;
using Oblevan.Core.Interfaces;
using Oblevan.Core.Services;
using Oblevan.Core.Sync;
using Oblevan.Infrastructure.Security;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Oblevan.Infrastructure.Sync;

/// <summary>
/// Registriert den Abgleich der Zeiten und seine Helfer in der
/// Abhaengigkeitseinspritzung. Die Vertraege, die ihr entsprechen, leben in
/// <c>Oblevan.Core</c> (<see cref="ISyncEngine"/>, <see cref="ISyncService"/>).
/// </summary>
public static class SyncServiceCollectionExtensions
{
    /// <summary>
    /// Registriert den Abgleich und seine Helfer.
    /// </summary>
    /// <param name="services">Der Dienstkatalog.</param>
    /// <param name="configuration">Die Einstellungen mit <c>Integrity:SecretKey</c>.</param>
    public static IServiceCollection AddOblevanSync(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // The key is read once, at registration. The signing service keeps that copy for the life
        // of the container, so a later change to Integrity:SecretKey takes effect only after
        // registering again.
        return services.AddOblevanSync(IntegrityKey.Read(configuration));
    }

    /// <summary>
    /// Registriert den Abgleich und seine Helfer mit einem bereits eingelesenen
    /// Schluessel.
    /// </summary>
    /// <param name="services">Der Dienstkatalog.</param>
    /// <param name="integrityKey">Der Signaturschluessel.</param>
    public static IServiceCollection AddOblevanSync(
        this IServiceCollection services,
        byte[] integrityKey)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(integrityKey);

        // This registers a finished instance, not a type, so a key shorter than 32 bytes throws
        // while services are registered, before any request is served.
        services.AddSingleton<IIntegrityService>(new HmacIntegrityService(integrityKey));
        // Die Berechnung ist reine Rechenlast ohne Zustand.
        services.AddSingleton<TimeCalculationService>();
        services.AddSingleton<ISyncEngine, SyncEngine>();
        // Die Austauschdatei — Abgleich ohne Netzwerk.
        services.AddSingleton<IExchangeFileService, ExchangeFileService>();
        // Scoped, so each scope gets its own sync service, unlike the singletons above.
        services.AddScoped<ISyncService, SyncService>();
        return services;
    }
}
