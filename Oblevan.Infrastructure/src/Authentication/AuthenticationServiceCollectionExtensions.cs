/*
 * Registers the password hasher as a single shared instance and the authentication store once per
 * scope, then returns the same collection so registrations can be chained.
 */
using Oblevan.Core.Interfaces;
using Oblevan.Infrastructure.Security;
using Microsoft.Extensions.DependencyInjection;

namespace Oblevan.Infrastructure.Authentication;

public static class AuthenticationServiceCollectionExtensions
{
    public static IServiceCollection AddOblevanAuthenticationCore(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.AddSingleton<IPasswordHasher, IdentityPasswordHasher>();
        services.AddScoped<IAuthenticationStore, AuthStore>();
        return services;
    }
}
