using Oblevan.Core.Interfaces;

namespace Oblevan.Infrastructure.Persistence;

/// <summary>
/// Stellt den aktiven Betrieb für ein Nutzungsszenario bereit.
/// </summary>
public sealed class TenantContext : ITenantContext
{
    /// <summary>
    /// Die aktuelle Bedienungskennung, falls eine vorhanden ist.
    /// </summary>
    public Guid? TenantId { get; private set; }

    /// <summary>
    /// Zeigt an, ob eine Kennung bereits gesetzt wurde.
    /// </summary>
    public bool IsResolved => TenantId.HasValue;

    /// <summary>
    /// Setzt die Bedienungskennung.
    /// </summary>
    /// <param name="tenantId">Die fachliche Kennung des Nutzungsszenario.</param>
    public void Set(Guid tenantId)
    {
        // An empty Guid is rejected so IsResolved is true only for a real id; Clear is the way
        // back to no tenant.
        if (tenantId == Guid.Empty)
        {
            throw new ArgumentException("Die Kennung des Betriebs darf nicht leer sein.", nameof(tenantId));
        }

        TenantId = tenantId;
    }

    /// <summary>
    /// Hebt die Bedienungskennung für den Prozess auf.
    /// </summary>
    public void Clear() => TenantId = null;
}
