/*
 * SQL Server subclass of AppDbContext; its typed options let it be registered separately.
 */
using Oblevan.Core.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Oblevan.Infrastructure.Persistence.SqlServer;

public class SqlServerAppDbContext : AppDbContext
{
    public SqlServerAppDbContext(DbContextOptions<SqlServerAppDbContext> options, ITenantContext tenantContext)
        : base(options, tenantContext)
    {
    }
}
