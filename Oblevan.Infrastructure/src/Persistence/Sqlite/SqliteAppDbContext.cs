/*
 * Gives SQLite its own context type over the shared AppDbContext, and lets design-time tooling
 * build one from a fixed local data source when host services cannot supply it.
 */
using Oblevan.Core.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Oblevan.Infrastructure.Persistence.Sqlite;

public class SqliteAppDbContext : AppDbContext
{
    public SqliteAppDbContext(DbContextOptions<SqliteAppDbContext> options, ITenantContext tenantContext)
        : base(options, tenantContext)
    {
    }
}

/// <summary>Nur <c>dotnet ef</c> — Fallback, falls Host-Services nicht aufloesbar sind.</summary>
public sealed class SqliteDesignTimeDbContextFactory : IDesignTimeDbContextFactory<SqliteAppDbContext>
{
    private const string Platzhalter = "Data Source=oblevan-design.db";

    public SqliteAppDbContext CreateDbContext(string[] args)
    {
        var builder = new DbContextOptionsBuilder<SqliteAppDbContext>();
        // The provider key and placeholder data source go to the shared setup helper, whose result
        // supplies the options.
        var configured = DatabaseProviderOptions.UseOblevanProvider<SqliteAppDbContext>(builder, "sqlite", Platzhalter);
        // Design time has no request, so a newly created TenantContext is passed.
        return new SqliteAppDbContext(configured.Options, new TenantContext());
    }
}
