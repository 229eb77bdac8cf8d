using Microsoft.Extensions.Configuration;

namespace Oblevan.Infrastructure.Persistence;

/// <summary>
/// Die Datenbankwahl einer Installation: ein Anbieter, seine Verbindung und
/// ob die Migrationen beim Start angewendet werden.
/// </summary>
public sealed class DatabaseOptions
{
    /// <summary>
    /// Der Abschnitt der Einstellungen.
    /// </summary>
    public const string SectionName = "Oblevan:Database";

    /// <summary>
    /// Der Schluessel des Anbieters.
    /// </summary>
    public const string ProviderKey = "Oblevan:Database:Provider";

    /// <summary>
    /// Der Schluessel der Verbindungszeichenfolge.
    /// </summary>
    public const string ConnectionStringKey = "ConnectionStrings:DefaultConnection";

    /// <summary>
    /// Der Schluessel des Schalters fuer die Migrationen beim Start.
    /// </summary>
    public const string ApplyMigrationsOnStartupKey = "Oblevan:Database:ApplyMigrationsOnStartup";

    /// <summary>
    /// Der Anbieter, einer aus <see cref="DatabaseProviders.All"/>.
    /// </summary>
    public string Provider { get; set; } = string.Empty;

    /// <summary>
    /// Die Verbindungszeichenfolge.
    /// </summary>
    public string ConnectionString { get; set; } = string.Empty;

    /// <summary>
    /// Ob die Migrationen beim Start angewendet werden.
    /// </summary>
    public bool ApplyMigrationsOnStartup { get; set; }

    /// <summary>
    /// Liest die Datenbankwahl aus den Einstellungen. Ein fehlender oder
    /// unbekannter Anbieter und eine fehlende Verbindung sind Fehler; der
    /// Schalter fuer die Migrationen ist ohne gueltigen Wert aus.
    /// </summary>
    /// <param name="configuration">Die Einstellungen.</param>
    public static DatabaseOptions Read(IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        // IsKnown compares ordinally: "sqlite" and "mssql" pass, while "SQLite" fails.
        var provider = configuration[ProviderKey];
        if (string.IsNullOrWhiteSpace(provider))
        {
            throw new InvalidOperationException(
                $"'{ProviderKey}' fehlt. Erlaubt: " + string.Join(", ", DatabaseProviders.All));
        }

        // The provider is checked before the connection string, so a wrong provider is reported
        // first.
        if (!DatabaseProviders.IsKnown(provider))
        {
            throw new InvalidOperationException(
                $"Unbekannter Datenbankanbieter '{provider}' in '{ProviderKey}'. " +
                $"Erlaubt: {string.Join(", ", DatabaseProviders.All)}");
        }

        // The connection string lies outside SectionName, under
        // ConnectionStrings:DefaultConnection.
        var connectionString = configuration[ConnectionStringKey];
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new InvalidOperationException(
                $"'{ConnectionStringKey}' fehlt fuer den Anbieter '{provider}'.");
        }

        var switch_ = configuration[ApplyMigrationsOnStartupKey];
        // bool.TryParse ignores case, so "true" and "TRUE" switch migrations on. "1", "yes", a
        // typo or a missing key leave them off without an error.
        var applyMigrationsOnStartup = bool.TryParse(switch_, out var switchValue) && switchValue;

        return new DatabaseOptions
        {
            Provider = provider,
            ConnectionString = connectionString,
            ApplyMigrationsOnStartup = applyMigrationsOnStartup,
        };
    }
}
