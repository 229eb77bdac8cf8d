/*
 * Holds a named holiday date for one tenant. Create checks the tenant and the date, and Rename
 * changes only the name; both pass the name through NamePruefen, so a stored name is never blank
 * and never padded.
 */
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;

namespace Oblevan.Core.Entities;

public class TenantHoliday : IAuditable, ITenantScoped
{
    public string Name { get; private set; } = string.Empty;

    // EF Core
    private TenantHoliday() { }

    private TenantHoliday(Guid id, Guid tenantId, DateOnly day, string name, DateTimeOffset createdAt)
    {
        Id = id;
        TenantId = tenantId;
        Day = day;
        Name = name;
        CreatedAt = createdAt;
    }

    public Guid Id { get; private set; }
    public Guid TenantId { get; private set; }
    public DateOnly Day { get; private set; }
    public DateTimeOffset CreatedAt { get; private set; }
    public DateTimeOffset? UpdatedAt { get; private set; }

    public static TenantHoliday Create(Guid tenantId, DateOnly day, string name)
    {
        if (tenantId == Guid.Empty)
            throw new ValidationException(nameof(tenantId), "TenantId ist erforderlich.");

        // default(DateOnly) is 0001-01-01, and that value counts as a missing date.
        if (day == default)
            throw new ValidationException(nameof(day), "Datum ist erforderlich.");

        // UpdatedAt stays null until the first Rename.
        return new TenantHoliday(Guid.NewGuid(), tenantId, day, NamePruefen(name), DateTimeOffset.UtcNow);
    }

    public void Rename(string name)
    {
        // A rejected name throws here, before UpdatedAt changes, so the entity stays as it was.
        Name = NamePruefen(name);
        UpdatedAt = DateTimeOffset.UtcNow;
    }

    private static string NamePruefen(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ValidationException(nameof(name), "Name ist erforderlich.");

        // For example, " Ostern " is stored as "Ostern".
        return name.Trim();
    }
}
