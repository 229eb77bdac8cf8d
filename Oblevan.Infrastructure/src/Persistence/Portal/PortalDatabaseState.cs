using Microsoft.Extensions.Configuration;

namespace Oblevan.Infrastructure.Persistence.Portal;

/// <summary>
/// Die Zusammenstellung aus Oblevan:Database:Provider und ConnectionStrings:DefaultConnection fuer die Portal-Datenbank.
/// </summary>
public sealed class PortalDatabaseState
{
    public PortalDatabaseState(IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        // Missing keys become empty strings, so neither property is ever null. Values are not
        // trimmed or lowercased, and the factory compares Provider exactly.
        Provider = configuration["Oblevan:Database:Provider"] ?? string.Empty;
        ConnectionString = configuration["ConnectionStrings:DefaultConnection"] ?? string.Empty;
    }

    public string Provider { get; }

    public string ConnectionString { get; }

    /// <summary>
    /// Eingerichtet ist die Datenbank nur, wenn Anbieter und Verbindung beide angegeben sind.
    /// </summary>
    public bool IsConfigured =>
        !string.IsNullOrWhiteSpace(Provider)
        && !string.IsNullOrWhiteSpace(ConnectionString);
}
