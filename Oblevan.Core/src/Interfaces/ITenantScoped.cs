namespace Oblevan.Core.Interfaces;

/// <summary>Marks entities that belong to exactly one tenant.</summary>
public interface ITenantScoped
{
    /// <summary>
    /// Non-nullable, unlike ITenantContext.TenantId, which may be unset.
    /// </summary>
    Guid TenantId { get; }
}
