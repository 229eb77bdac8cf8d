namespace Oblevan.Infrastructure.Persistence.Configurations;

using Oblevan.Core.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

/// <summary>Die Firma: Anschrift und Arbeitsregeln sind Wertobjekte in ihren Spalten.</summary>
internal sealed class TenantConfiguration : IEntityTypeConfiguration<Tenant>
{
    public void Configure(EntityTypeBuilder<Tenant> builder)
    {
        builder.ComplexProperty(tenant => tenant.Address);
        builder.ComplexProperty(tenant => tenant.WorkRules);
    }
}

/// <summary>Der Kunde: die Anschrift ist ein Wertobjekt in seinen Spalten.</summary>
internal sealed class CustomerConfiguration : IEntityTypeConfiguration<Customer>
{
    public void Configure(EntityTypeBuilder<Customer> builder) => builder.ComplexProperty(customer => customer.Address);
}

/// <summary>Das Projekt: die Anschrift der Baustelle ist ein Wertobjekt in seinen Spalten.</summary>
internal sealed class ProjectConfiguration : IEntityTypeConfiguration<Project>
{
    public void Configure(EntityTypeBuilder<Project> builder) => builder.ComplexProperty(project => project.Address);
}
