namespace Oblevan.Core.Interfaces;

/// <summary>
/// Supplies the current tenant. Database adapters have no built-in tenant filter
/// (readme §4.6), so tenant isolation is enforced in the application layer.
/// </summary>
public interface ITenantContext
{
    /// <summary>The tenant of the current request/process.</summary>
    Guid? TenantId { get; }
}
