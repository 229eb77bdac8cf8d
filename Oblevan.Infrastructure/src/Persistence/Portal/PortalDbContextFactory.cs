/*
 * Builds a PortalDbContext from the configured provider and connection string. It refuses when
 * either value is blank and throws when the provider is neither "sqlite" nor "mssql". Each call
 * returns a new context that the caller must dispose.
 */
using Microsoft.EntityFrameworkCore;

namespace Oblevan.Infrastructure.Persistence.Portal;

/// <summary>
/// Stellt den Portal-<see cref="PortalDbContext"/> zusammen. Ein unbekannter Anbieter ist ein
/// Fehler der Einrichtung und fuehrt zu einer Ausnahme.
/// </summary>
public sealed class PortalDbContextFactory(PortalDatabaseState state)
{
    private readonly PortalDatabaseState _state = state ?? throw new ArgumentNullException(nameof(state));

    public bool IsConfigured => _state.IsConfigured;

    public PortalDbContext Create()
    {
        // This check runs before the provider switch, so a blank provider is reported as missing
        // configuration rather than as an unknown provider.
        if (!IsConfigured)
        {
            throw new InvalidOperationException(
                "Die Portal-Datenbank ist nicht eingerichtet (Oblevan:Database:Provider und "
                + "ConnectionStrings:DefaultConnection fehlen).");
        }

        DbContextOptionsBuilder<PortalDbContext> optionsBuilder = new();

        // Plain == compares ordinally and case-sensitively, so "SQLite" or "MSSQL" falls through
        // to the exception below.
        if (_state.Provider == "sqlite")
        {
            optionsBuilder.UseSqlite(_state.ConnectionString);
        }
        else if (_state.Provider == "mssql")
        {
            optionsBuilder.UseSqlServer(_state.ConnectionString);
        }
        else
        {
            throw new InvalidOperationException(
                $"Unbekannter Datenbankanbieter '{_state.Provider}'. Erlaubt: {string.Join(", ", DatabaseProviders.All)}");
        }

        return new PortalDbContext(optionsBuilder.Options);
    }
}
