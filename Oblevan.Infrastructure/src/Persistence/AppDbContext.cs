using System.Linq.Expressions;
using Oblevan.Core.Entities;
using Oblevan.Core.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Oblevan.Infrastructure.Persistence;

/// <summary>
/// Der gemeinsame, anbieterunabhaengige Kern des Datenbankkontexts. Die
/// Anbieter leiten von ihm ab.
/// </summary>
public abstract class AppDbContext : DbContext
{
    private readonly ITenantContext _tenantContext;

    /// <summary>
    /// Every context needs a tenant context, because the query filter reads from it.
    /// </summary>
    protected AppDbContext(DbContextOptions options, ITenantContext tenantContext) : base(options)
    {
        ArgumentNullException.ThrowIfNull(tenantContext);
        _tenantContext = tenantContext;
    }

    public DbSet<Tenant> Tenants => Set<Tenant>();
    public DbSet<Employee> Employees => Set<Employee>();
    public DbSet<Customer> Customers => Set<Customer>();
    public DbSet<Project> Projects => Set<Project>();
    public DbSet<ProjectSiteSignal> ProjectSiteSignals => Set<ProjectSiteSignal>();
    public DbSet<TenantHoliday> TenantHolidays => Set<TenantHoliday>();
    public DbSet<TimeRecord> TimeRecords => Set<TimeRecord>();
    public DbSet<Absence> Absences => Set<Absence>();
    public DbSet<AuditLogEntry> AuditLog => Set<AuditLogEntry>();
    public DbSet<AppUser> AppUsers => Set<AppUser>();
    public DbSet<RefreshToken> RefreshTokens => Set<RefreshToken>();
    public DbSet<Device> Devices => Set<Device>();
    public DbSet<SyncConflict> SyncConflicts => Set<SyncConflict>();

    /// <summary>
    /// Die Firma der laufenden Anforderung; ohne Firma <see cref="Guid.Empty"/>.
    /// </summary>
    public Guid CurrentTenantId => _tenantContext.TenantId ?? Guid.Empty;

    /// <summary>
    /// Baut das Modell aus den Konfigurationen dieser Baugruppe, setzt den
    /// Firmenfilter und die Schreibweise der Namen.
    /// </summary>
    /// <param name="modelBuilder">Der Modellbauer.</param>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        ArgumentNullException.ThrowIfNull(modelBuilder);
        base.OnModelCreating(modelBuilder);

        // Configurations are applied first, so the tenant filter and the names below see every
        // entity type they define.
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(AppDbContext).Assembly);

        ApplyTenantFilter(modelBuilder);

        // Die Namen zuletzt, damit sie fuer alle Tabellen gelten.
        NamingConvention.ApplySnakeCase(modelBuilder);
    }

    /// <summary>
    /// Beschraenkt jede firmenbezogene Tabelle auf die laufende Firma.
    /// </summary>
    /// <param name="modelBuilder">Der Modellbauer.</param>
    private void ApplyTenantFilter(ModelBuilder modelBuilder)
    {
        foreach (var entityType in modelBuilder.Model.GetEntityTypes())
        {
            // Only types implementing ITenantScoped get a filter; all other tables are read
            // unfiltered.
            if (typeof(ITenantScoped).IsAssignableFrom(entityType.ClrType))
            {
                var parameter = Expression.Parameter(entityType.ClrType, "eintrag");
                var spalte = Expression.Property(parameter, nameof(ITenantScoped.TenantId));
                // The filter reads CurrentTenantId from this context instance rather than a fixed
                // value. EF Core therefore evaluates it on each query, and one cached model serves
                // every tenant. Without a tenant the comparison uses Guid.Empty.
                var zustand = Expression.Property(
                    Expression.Constant(this, typeof(AppDbContext)), nameof(CurrentTenantId));

                var filter = Expression.Lambda(
                    Expression.Equal(spalte, zustand), parameter);

                // There is one filter per type. A query lifts it only through IgnoreQueryFilters.
                modelBuilder.Entity(entityType.ClrType).HasQueryFilter(filter);
            }
        }
    }
}
