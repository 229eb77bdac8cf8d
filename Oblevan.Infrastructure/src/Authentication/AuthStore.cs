/*
 * Answers sign-in lookups on one EF Core context: users by normalized name or by id, and refresh
 * tokens by hash or as a user's active set. For the active set, unrevoked tokens are loaded first
 * and the IsActive check then runs in memory. The employee lookup bypasses global query filters
 * and checks the tenant id explicitly instead. Add and AddAuditEntry only stage entities, so a
 * token and its audit entry are both written by a later SaveChangesAsync call.
 */
namespace Oblevan.Infrastructure.Authentication;

using Oblevan.Core.Entities;
using Oblevan.Core.Interfaces;
using Oblevan.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

/// <summary>
/// Der Authentifizierungsspeicher einer EF-Core-<see cref="AppDbContext"/>.
/// </summary>
public sealed class AuthStore : IAuthenticationStore
{
    private readonly AppDbContext _context;

    /// <inheritdoc />
    public AuthStore(AppDbContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        _context = context;
    }

    /// <inheritdoc />
    public Task<AppUser?> FindUserAsync(string userName, CancellationToken cancellationToken = default)
    {
        // The query compares the stored user name with this normalized form, so a user is found
        // only if the stored value was normalized the same way.
        var name = AppUser.Normalize(userName);
        return _context.AppUsers.FirstOrDefaultAsync(u => u.UserName == name, cancellationToken);
    }

    /// <inheritdoc />
    public Task<AppUser?> FindUserByIdAsync(Guid appUserId, CancellationToken cancellationToken = default)
        => _context.AppUsers.FirstOrDefaultAsync(u => u.Id == appUserId, cancellationToken);

    /// <inheritdoc />
    public Task<Employee?> FindEmployeeAsync(
        Guid employeeId, Guid tenantId, CancellationToken cancellationToken = default)
        => _context.Employees.IgnoreQueryFilters()
            .FirstOrDefaultAsync(e => e.Id == employeeId && e.TenantId == tenantId, cancellationToken);

    /// <inheritdoc />
    public Task<RefreshToken?> FindTokenAsync(string tokenHash, CancellationToken cancellationToken = default)
        => _context.RefreshTokens.FirstOrDefaultAsync(t => t.TokenHash == tokenHash, cancellationToken);

    /// <inheritdoc />
    public async Task<IReadOnlyList<RefreshToken>> ListActiveTokensAsync(
        Guid appUserId, DateTimeOffset now, CancellationToken cancellationToken = default)
    {
        // Die Aktiv-Bedingung umfasst die Laufzeit, die nicht als Teil der Abfrage
        // übersetzt wird.
        return (await _context.RefreshTokens
                .Where(t => t.AppUserId == appUserId && t.RevokedAt == null)
                .ToListAsync(cancellationToken))
            .Where(t => t.IsActive(now))
            .ToList();
    }

    /// <inheritdoc />
    public void Add(RefreshToken token)
    {
        ArgumentNullException.ThrowIfNull(token);
        _context.RefreshTokens.Add(token);
    }

    /// <inheritdoc />
    public void AddAuditEntry(AuditLogEntry entry)
    {
        // Audit entries join the same pending changes as any staged token and are lost if
        // SaveChangesAsync is never called.
        ArgumentNullException.ThrowIfNull(entry);
        _context.AuditLog.Add(entry);
    }

    /// <inheritdoc />
    public Task SaveChangesAsync(CancellationToken cancellationToken = default)
        => _context.SaveChangesAsync(cancellationToken);
}
