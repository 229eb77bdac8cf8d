/*
 * Runs a piece of work inside a fresh dependency-injection scope and disposes the scope when the
 * work ends, in synchronous and asynchronous forms. Services resolved from the provider handed to
 * the delegate belong to that scope and must not be kept after the call.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Oblevan.Desktop.Data;

public sealed class ServiceScopes(IServiceProvider services)
{
    private readonly IServiceProvider _dienste =
        services ?? throw new ArgumentNullException(nameof(services));

    public T Use<T>(Func<IServiceProvider, T> arbeit)
    {
        ArgumentNullException.ThrowIfNull(arbeit);
        using IServiceScope bereich = _dienste.CreateScope();
        return arbeit(bereich.ServiceProvider);
    }

    public async Task<T> UseAsync<T>(Func<IServiceProvider, Task<T>> arbeit)
    {
        ArgumentNullException.ThrowIfNull(arbeit);
        using IServiceScope bereich = _dienste.CreateScope();
        // Awaiting here keeps the scope alive until the task completes. With
        // ConfigureAwait(false), the disposal may then run off the caller's context.
        return await arbeit(bereich.ServiceProvider).ConfigureAwait(false);
    }

    public void Use(Action<IServiceProvider> arbeit)
    {
        ArgumentNullException.ThrowIfNull(arbeit);
        using IServiceScope bereich = _dienste.CreateScope();
        arbeit(bereich.ServiceProvider);
    }

    public async Task UseAsync(Func<IServiceProvider, Task> arbeit)
    {
        ArgumentNullException.ThrowIfNull(arbeit);
        using IServiceScope bereich = _dienste.CreateScope();
        await arbeit(bereich.ServiceProvider).ConfigureAwait(false);
    }
}
