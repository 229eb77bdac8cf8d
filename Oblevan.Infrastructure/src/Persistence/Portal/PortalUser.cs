using Oblevan.Core.Accounts;

namespace Oblevan.Infrastructure.Persistence.Portal;

/// <summary>
/// Ein Benutzerkonto, mit dem man sich beim Portal anmeldet.
/// </summary>
public sealed class PortalUser
{
    /// <summary>
    /// EF-Core-Konstruktor - <b>nicht</b> <see cref="Create"/>, keine Pruefung.
    /// </summary>
    private PortalUser()
    {
    }

    private PortalUser(Guid id, string email, string passwordHash, DateTimeOffset createdAt)
    {
        Id = id;
        Email = email;
        PasswordHash = passwordHash;
        CreatedAt = createdAt;
        // New accounts start active. Deactivate is the only other writer of IsActive and never
        // sets it back to true.
        IsActive = true;
    }

    public Guid Id { get; private set; }

    public string Email { get; private set; } = string.Empty;

    public string PasswordHash { get; private set; } = string.Empty;

    /// <summary>
    /// Der Zeitpunkt der Erstellung.
    /// </summary>
    public DateTimeOffset CreatedAt { get; private set; }

    /// <summary>
    /// Der letzte erfolgreiche Login, falls vorhanden.
    /// </summary>
    public DateTimeOffset? LastLoginAt { get; private set; }

    public bool IsActive { get; private set; }

    public static PortalUser Create(
        string email,
        string passwordHash,
        DateTimeOffset createdAt,
        Guid? id = default)
    {
        // Both values must be non-blank before normalization runs.
        ArgumentException.ThrowIfNullOrWhiteSpace(email);
        ArgumentException.ThrowIfNullOrWhiteSpace(passwordHash);

        // The address is stored in normalized form, so lookups should pass their input through
        // NormalizeEmail to match.
        return new PortalUser(
            id ?? Guid.NewGuid(),
            NormalizeEmail(email),
            passwordHash,
            createdAt);
    }

    /// <summary>
    /// Die einheitliche Schreibweise der Adresse - <b>nur</b> eine an
    /// <see cref="EmailAddress.Normalize"/> durchgereichte Bezeichnung.
    /// </summary>
    public static string NormalizeEmail(string email) => EmailAddress.Normalize(email);

    /// <summary>
    /// The login time is recorded regardless of IsActive.
    /// </summary>
    public void RecordLogin(DateTimeOffset now) => LastLoginAt = now;

    /// <summary>
    /// Only the hash is replaced; this user's refresh tokens are not revoked here.
    /// </summary>
    public void ChangePassword(string passwordHash)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(passwordHash);
        PasswordHash = passwordHash;
    }

    public void Deactivate() => IsActive = false;
}
