/*
 * Reads and stages master data through an EF Core AppDbContext. It covers the company, users,
 * employees, customers, projects, project site signals and company holidays. The Add and Remove
 * methods only track changes in the context, and nothing is written until SaveChangesAsync runs,
 * so a caller can stage several objects and then save them once. List methods drop inactive rows
 * unless includeInactive is true, and they return a fixed order. The tenant context is read only
 * by FindCompanyAsync.
 */
using Oblevan.Core.Entities;
using Oblevan.Core.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Oblevan.Infrastructure.MasterData;

public sealed class MasterDataStore : IMasterDataStore
{
    private readonly Persistence.AppDbContext _context;
    private readonly ITenantContext _tenantContext;

    public MasterDataStore(Persistence.AppDbContext context, ITenantContext tenantContext)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(tenantContext);
        _context = context;
        _tenantContext = tenantContext;
    }

    /// <summary>
    /// Eine Installation trägt genau einen Mandanten. Darum sagt "leer" hier nicht
    /// nur, ob schon etwas angelegt wurde, sondern ob dieser Betrieb schon steht.
    /// </summary>
    public async Task<bool> IsEmptyAsync(CancellationToken cancellationToken = default)
    {
        // Any tenant row at all counts as not empty, whichever tenant the tenant context points
        // to.
        return !await _context.Tenants.AnyAsync(cancellationToken);
    }

    public Task<Tenant?> FindCompanyAsync(CancellationToken cancellationToken = default)
    {
        // With no tenant id, no query runs and an already completed task with null is returned.
        if (_tenantContext.TenantId is not { } betrieb)
        {
            return Task.FromResult<Tenant?>(null);
        }

        return _context.Tenants.FirstOrDefaultAsync(t => t.Id == betrieb, cancellationToken);
    }

    public void AddCompany(Tenant company)
    {
        ArgumentNullException.ThrowIfNull(company);
        _context.Tenants.Add(company);
    }

    public void AddUser(AppUser user)
    {
        ArgumentNullException.ThrowIfNull(user);
        _context.AppUsers.Add(user);
    }

    public async Task<IReadOnlyList<Employee>> ListEmployeesAsync(
        bool includeInactive, CancellationToken cancellationToken = default)
    {
        // When includeInactive is true, the condition keeps every row. Sorting by name runs in the
        // database, so the order follows that database's string comparison.
        return await _context.Employees
            .Where(e => includeInactive || e.IsActive)
            .OrderBy(e => e.Name)
            .ToListAsync(cancellationToken);
    }

    public Task<Employee?> FindEmployeeAsync(Guid id, CancellationToken cancellationToken = default)
    {
        return _context.Employees.FirstOrDefaultAsync(e => e.Id == id, cancellationToken);
    }

    public void AddEmployee(Employee employee)
    {
        ArgumentNullException.ThrowIfNull(employee);
        _context.Employees.Add(employee);
    }

    public async Task<IReadOnlyList<Customer>> ListCustomersAsync(
        bool includeInactive, CancellationToken cancellationToken = default)
    {
        return await _context.Customers
            .Where(c => includeInactive || c.IsActive)
            .OrderBy(c => c.Name)
            .ToListAsync(cancellationToken);
    }

    public Task<Customer?> FindCustomerAsync(Guid id, CancellationToken cancellationToken = default)
    {
        return _context.Customers.FirstOrDefaultAsync(c => c.Id == id, cancellationToken);
    }

    /// <summary>
    /// The input goes through Customer.NormalizeNumber before it is compared with the stored
    /// Number. A null result counts as not existing, and no query runs.
    /// </summary>
    public Task<bool> CustomerNumberExistsAsync(
        string number, Guid? exceptId = null, CancellationToken cancellationToken = default)
    {
        var nummer = Customer.NormalizeNumber(number);
        if (nummer is null)
        {
            return Task.FromResult(false);
        }

        // exceptId leaves out the record being edited, so saving a customer with its own unchanged
        // number does not count as a duplicate.
        return _context.Customers.AnyAsync(
            c => c.Number == nummer && (exceptId == null || c.Id != exceptId), cancellationToken);
    }

    public void AddCustomer(Customer customer)
    {
        ArgumentNullException.ThrowIfNull(customer);
        _context.Customers.Add(customer);
    }

    public async Task<IReadOnlyList<Project>> ListProjectsAsync(
        bool includeInactive, CancellationToken cancellationToken = default)
    {
        return await _context.Projects
            .Where(p => includeInactive || p.IsActive)
            .OrderBy(p => p.Name)
            .ToListAsync(cancellationToken);
    }

    public Task<Project?> FindProjectAsync(Guid id, CancellationToken cancellationToken = default)
    {
        return _context.Projects.FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
    }

    public Task<bool> ProjectCodeExistsAsync(
        string code, Guid? exceptId = null, CancellationToken cancellationToken = default)
    {
        // Works the same way as the customer number check: the code is normalized first, a null
        // result returns false, and exceptId leaves out the project being edited.
        var nummer = Project.NormalizeCode(code);
        if (nummer is null)
        {
            return Task.FromResult(false);
        }

        return _context.Projects.AnyAsync(
            p => p.Code == nummer && (exceptId == null || p.Id != exceptId), cancellationToken);
    }

    public void AddProject(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        _context.Projects.Add(project);
    }

    public async Task<IReadOnlyList<ProjectSiteSignal>> ListSiteSignalsAsync(
        Guid projectId, bool includeInactive, CancellationToken cancellationToken = default)
    {
        // Only the filter runs in the database; the rows are sorted in memory after loading.
        var signale = await _context.ProjectSiteSignals
            .Where(s => s.ProjectId == projectId && (includeInactive || s.IsActive))
            .ToListAsync(cancellationToken);

        // id als Tiebreaker, sonst wechselt die Reihenfolge zwischen zwei Aufrufen.
        return [.. signale
            .OrderBy(s => s.CreatedAt)
            .ThenBy(s => s.Id)];
    }

    public void AddSiteSignal(ProjectSiteSignal signal)
    {
        ArgumentNullException.ThrowIfNull(signal);
        _context.ProjectSiteSignals.Add(signal);
    }

    public Task<ProjectSiteSignal?> FindSiteSignalAsync(
        Guid id, CancellationToken cancellationToken = default)
    {
        return _context.ProjectSiteSignals.FirstOrDefaultAsync(s => s.Id == id, cancellationToken);
    }

    public async Task<IReadOnlyList<TenantHoliday>> ListCompanyHolidaysAsync(
        CancellationToken cancellationToken = default)
    {
        // All holiday rows are loaded first, because both sort keys are applied in memory.
        var einträge = await _context.TenantHolidays.ToListAsync(cancellationToken);

        // SQLite rechnet keine Ordinalvergleiche im ORDER BY.
        // Two holidays on the same day are ordered by name with an ordinal comparison, so the
        // result does not depend on culture.
        return [.. einträge
            .OrderBy(tag => tag.Day)
            .ThenBy(tag => tag.Name, StringComparer.Ordinal)];
    }

    public void AddCompanyHoliday(TenantHoliday holiday)
    {
        ArgumentNullException.ThrowIfNull(holiday);
        _context.TenantHolidays.Add(holiday);
    }

    /// <summary>
    /// This only marks the holiday as deleted; the row stays in the database until
    /// SaveChangesAsync.
    /// </summary>
    public void RemoveCompanyHoliday(TenantHoliday holiday)
    {
        ArgumentNullException.ThrowIfNull(holiday);
        _context.TenantHolidays.Remove(holiday);
    }

    /// <summary>
    /// Writes every staged Add and Remove from this context in a single call.
    /// </summary>
    public Task SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        return _context.SaveChangesAsync(cancellationToken);
    }
}
