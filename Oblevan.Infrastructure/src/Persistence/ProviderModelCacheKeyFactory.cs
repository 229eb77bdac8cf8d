/*
 * Keys EF Core's model cache by context type, provider name and design-time flag, so one context
 * type used with different providers gets separate models.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Oblevan.Infrastructure.Persistence;

internal sealed class ProviderModelCacheKeyFactory : IModelCacheKeyFactory
{
    public object Create(DbContext context) => Create(context, false);

    public object Create(DbContext context, bool designTime)
    {
        ArgumentNullException.ThrowIfNull(context);
        return new ModelCacheKey(context.GetType(), context.Database.ProviderName, designTime);
    }

    /// <summary>
    /// Record struct gives value equality over all three fields.
    /// </summary>
    private readonly record struct ModelCacheKey(Type ContextType, string ProviderName, bool DesignTime);
}
