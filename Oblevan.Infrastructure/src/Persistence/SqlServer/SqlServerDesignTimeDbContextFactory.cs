/*
 * Factory used by EF Core design-time tools: it builds SqlServerAppDbContext with provider
 * "mssql", the connection string Platzhalter and a new TenantContext with no tenant set, and it
 * ignores args.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Oblevan.Infrastructure.Persistence.SqlServer;

public sealed class SqlServerDesignTimeDbContextFactory : IDesignTimeDbContextFactory<SqlServerAppDbContext>
{
    private const string Platzhalter = "Server=localhost;Database=oblevan;User Id=oblevan;Password=oblevan;TrustServerCertificate=True";

    public SqlServerAppDbContext CreateDbContext(string[] args)
    {
        var builder = new DbContextOptionsBuilder<SqlServerAppDbContext>();
        DatabaseProviderOptions.UseOblevanProvider(builder, "mssql", Platzhalter);
        return new SqlServerAppDbContext(builder.Options, new TenantContext());
    }
}
