using Oblevan.Core.Entities;

namespace Oblevan.Core.Interfaces;

/// <summary>
///     <b>Der Speicher für Anmeldung und Token.</b>
/// </summary>
public interface IAuthenticationStore
{
    /// <summary>Ein Konto nach seinem Anmeldenamen.</summary>
    Task<AppUser?> FindUserAsync(string userName, CancellationToken cancellationToken = default);

    /// <summary>Ein Konto nach seiner Kennung.</summary>
    Task<AppUser?> FindUserByIdAsync(Guid appUserId, CancellationToken cancellationToken = default);

    /// <summary>
    ///     Die Person eines Kontos in ihrem Mandanten.
    /// </summary>
    Task<Employee?> FindEmployeeAsync(Guid employeeId, Guid tenantId, CancellationToken cancellationToken = default);

    /// <summary>Ein Token nach seinem Hash.</summary>
    Task<RefreshToken?> FindTokenAsync(string tokenHash, CancellationToken cancellationToken = default);

    /// <summary>
    ///     Alle Token des Kontos, die zum Zeitpunkt <paramref name="now" /> aktiv sind.
    /// </summary>
    Task<IReadOnlyList<RefreshToken>> ListActiveTokensAsync(Guid appUserId, DateTimeOffset now,
        CancellationToken cancellationToken = default);

    /// <summary>Trägt einen Token vor.</summary>
    void Add(RefreshToken token);

    /// <summary>Trägt einen Protokolleintrag vor.</summary>
    void AddAuditEntry(AuditLogEntry entry);

    /// <summary>Sichert die Änderungen.</summary>
    Task SaveChangesAsync(CancellationToken cancellationToken = default);
}
