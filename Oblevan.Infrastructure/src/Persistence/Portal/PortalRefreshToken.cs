namespace Oblevan.Infrastructure.Persistence.Portal;

/// <summary>
/// Ein erneuerbarer Sitzungsschluessel des Portals, gespeichert nur als Hashwert.
/// </summary>
public sealed class PortalRefreshToken
{
    public const string ReasonUnknown = "ohne Angabe";
    public const string ReasonRotated = "Rotation";
    public const string ReasonLoggedOut = "Abmeldung";
    public const string ReasonReuseDetected = "Erneute Vorlage";

    /// <summary>
    /// Das Stueck wurde bei einem <b>Kennwortwechsel</b> beendet.
    /// </summary>
    public const string ReasonPasswordChanged = "Kennwortwechsel";

    public string TokenHash { get; private set; } = string.Empty;

    private PortalRefreshToken()
    {
    }

    private PortalRefreshToken(
        Guid id,
        Guid portalUserId,
        string tokenHash,
        DateTimeOffset createdAt,
        DateTimeOffset expiresAt)
    {
        Id = id;
        PortalUserId = portalUserId;
        TokenHash = tokenHash;
        CreatedAt = createdAt;
        ExpiresAt = expiresAt;
    }

    public Guid Id { get; private set; }

    public Guid PortalUserId { get; private set; }

    public DateTimeOffset CreatedAt { get; private set; }

    public DateTimeOffset ExpiresAt { get; private set; }

    public DateTimeOffset? RevokedAt { get; private set; }

    public string? RevokedReason { get; private set; }

    public static PortalRefreshToken Create(
        Guid portalUserId,
        string tokenHash,
        DateTimeOffset createdAt,
        DateTimeOffset expiresAt)
    {
        // Only the hash is checked here; the expiry is taken as given.
        ArgumentException.ThrowIfNullOrWhiteSpace(tokenHash);
        return new PortalRefreshToken(Guid.NewGuid(), portalUserId, tokenHash, createdAt, expiresAt);
    }

    /// <summary>
    /// Active means not revoked and expiring strictly after now. At ExpiresAt == now the token is
    /// already inactive, matching IsExpired.
    /// </summary>
    public bool IsActive(DateTimeOffset now) => RevokedAt is null && ExpiresAt > now;

    /// <summary>
    /// Ob das Stueck altersbedingt nicht mehr einloesbar ist - <c>false</c> spricht nichts ueber den
    /// Widerruf aus, den prueft ein Aufrufer ohnehin unabhaengig davon.
    /// </summary>
    public bool IsExpired(DateTimeOffset now) => ExpiresAt <= now;

    public void Revoke(string reason, DateTimeOffset now)
    {
        // Revocation happens once. A later call keeps the first time and reason, so a logout
        // cannot overwrite a reuse or password-change reason.
        if (RevokedAt is not null)
        {
            return;
        }

        RevokedAt = now;
        // A null or blank reason is stored as ReasonUnknown; any other reason is trimmed.
        RevokedReason = string.IsNullOrWhiteSpace(reason) ? ReasonUnknown : reason.Trim();
    }
}
