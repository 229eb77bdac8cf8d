using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Oblevan.Infrastructure.Persistence.Portal;

/// <summary>
/// Fabrik fuer die Design-Werkzeuge (<c>dotnet ef migrations add</c>).
///
/// Der Anbieter ist fest auf Microsoft SQL Server gelegt; die Verbindungszeichenfolge ist ein
/// Platzhalter fuer eine lokale Entwicklungsdatenbank.
/// </summary>
public sealed class PortalDesignTimeDbContextFactory : IDesignTimeDbContextFactory<PortalDbContext>
{
    private const string Platzhalter =
        "Server=localhost;Database=oblevan_portal;User Id=oblevan;Password=oblevan;TrustServerCertificate=True";

    /// <summary>
    /// The args are ignored. The provider is always SQL Server, whatever Oblevan:Database:Provider
    /// says at runtime.
    /// </summary>
    public PortalDbContext CreateDbContext(string[] args)
    {
        DbContextOptionsBuilder<PortalDbContext> optionsBuilder = new();
        optionsBuilder.UseSqlServer(Platzhalter);

        return new PortalDbContext(optionsBuilder.Options);
    }
}
