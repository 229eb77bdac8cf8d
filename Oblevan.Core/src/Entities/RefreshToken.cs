using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;

namespace Oblevan.Core.Entities;

/// <summary>
/// Langlebiges Geheimnis für die Neuausstellung von Zugriffschips.
/// </summary>
/// <remarks>
/// <para>
/// Ein Zugriffschip ist kurz und kennt keinen Widerruf. Nach einem
/// Passwortwechsel, einer Sperrung oder einem vermuteten Missbrauch muss eine Sitzung
/// aber <i>jetzt</i> wirkungslos werden. Dafür ist eine serverseitig erfasste Spur
/// nötig, gegen die eingelöst wird und die sich zurücknehmen lässt.
/// </para>
/// <para>
/// Derselbe Kennsatz kehrt <i>niemals</i> zurück, jede Einlösung schreibt einen neuen:
/// Kommt ein alter Kennsatz wieder, ist er in fremde Hände geraten, und die mit ihm
/// begonnene Sitzung wird vollständig zurückgenommen.
/// </para>
/// <para>
/// Gespeichert wird nur der digitale Fingerabdruck des Kennsatzes. Liest die Datenbank
/// mit, bleibt der Kennsatz dennoch unbrauchbar.
/// </para>
/// <para>
/// Der Betrieb (Mandant) gehört zur Spur: Alle Betriebe liegen in einer gemeinsamen
/// Speicherung, und der Kennsatz selbst verrät nicht, zu welchem Betrieb er gehört.
/// </para>
/// </remarks>
public class RefreshToken : IAuditable
{
    /// <summary>
    /// Länge des digitalen Fingerabdrucks in Hexadezimalzeichen.
    /// </summary>
    private const int HashLength = 64;

    /// <summary>
    /// These are the fixed reasons. Revoke also accepts any other text, so readers must not assume
    /// only these three appear.
    /// </summary>
    public const string ReasonRotated = "Rotation";
    public const string ReasonLoggedOut = "Abmeldung";
    public const string ReasonReuseDetected = "Erneute Vorlage";

    /// <summary>
    /// Digitaler Fingerabdruck des Kennsatzes, 64 Hexadezimalzeichen.
    /// </summary>
    /// <remarks>
    /// Auffindungsschlüssel, nicht Geheimnis: Der Kennsatz ist schon in sich ein
    /// kryptografischer Zufallswert. Die Länge wird hier geprüft.
    /// </remarks>
    public string TokenHash { get; private set; } = string.Empty;

    // EF Core
    private RefreshToken() { }

    private RefreshToken(
        Guid id, Guid tenantId, Guid appUserId, string tokenHash,
        DateTimeOffset createdAt, DateTimeOffset expiresAt, string? createdFromIp)
    {
        Id = id;
        TenantId = tenantId;
        AppUserId = appUserId;
        TokenHash = tokenHash;
        CreatedAt = createdAt;
        ExpiresAt = expiresAt;
        CreatedFromIp = createdFromIp;
    }

    public Guid Id { get; private set; }
    public Guid TenantId { get; private set; }
    public Guid AppUserId { get; private set; }
    public DateTimeOffset CreatedAt { get; private set; }
    public DateTimeOffset ExpiresAt { get; private set; }

    /// <summary>
    /// Wann die Spur entwertet wurde. <c>null</c> heißt: noch nicht entwertet.
    /// </summary>
    public DateTimeOffset? RevokedAt { get; private set; }

    /// <summary>
    /// Warum sie entwertet wurde, als offener Text: Rotation, Abmeldung, erneute Vorlage
    /// oder eine kurze Angabe zur Zurücknahme.
    /// </summary>
    public string? RevokedReason { get; private set; }

    public string? CreatedFromIp { get; private set; }

    public static RefreshToken Create(
        Guid appUserId, Guid tenantId, string tokenHash, DateTimeOffset expiresAt,
        DateTimeOffset? now = null, string? createdFromIp = null)
    {
        if (appUserId == Guid.Empty)
            throw new ValidationException(nameof(appUserId), "AppUserId ist erforderlich.");

        if (tenantId == Guid.Empty)
            throw new ValidationException(nameof(tenantId), "TenantId ist erforderlich.");

        // 64 hexadecimal characters carry 32 bytes. Null and wrong lengths are rejected before
        // anything is stored.
        if (tokenHash is null || tokenHash.Length != HashLength)
            throw new ValidationException(nameof(tokenHash),
                $"TokenHash muss ein Hexadezimalwert mit {HashLength} Zeichen sein.");

        // The same instant becomes CreatedAt and is the baseline for the expiry check.
        var createdAt = now ?? DateTimeOffset.UtcNow;

        // Expiry must be strictly later. An expiresAt equal to the issue time is rejected.
        if (expiresAt <= createdAt)
            throw new ValidationException(nameof(expiresAt), "Der Ablauf muss nach der Ausgabe liegen.");

        // A blank IP is stored as null, and any other IP is trimmed.
        return new RefreshToken(Guid.NewGuid(), tenantId, appUserId, tokenHash, createdAt, expiresAt,
            string.IsNullOrWhiteSpace(createdFromIp) ? null : createdFromIp.Trim());
    }

    /// <summary>
    /// Noch einlösbar: weder entwertet noch abgelaufen.
    /// </summary>
    public bool IsActive(DateTimeOffset now) => RevokedAt is null && ExpiresAt > now;

    /// <summary>
    /// This ignores revocation. A revoked token can be unexpired and still not active. ExpiresAt
    /// equal to now counts as expired, matching IsActive.
    /// </summary>
    public bool IsExpired(DateTimeOffset now) => ExpiresAt <= now;

    /// <summary>
    /// Nimmt die Spur zurück, ohne sie zu löschen. Erneut aufgerufen ändert sich nichts,
    /// der erste Grund zählt.
    /// </summary>
    public void Revoke(string reason, DateTimeOffset? now = null)
    {
        // The first revocation wins. A later "Erneute Vorlage" does not overwrite an earlier
        // "Rotation", and RevokedAt keeps its first value.
        if (RevokedAt is not null)
            return;

        RevokedAt = now ?? DateTimeOffset.UtcNow;
        // A blank reason is stored as "ohne Angabe", so RevokedReason is never null once RevokedAt
        // is set.
        RevokedReason = string.IsNullOrWhiteSpace(reason) ? "ohne Angabe" : reason.Trim();
    }
}
