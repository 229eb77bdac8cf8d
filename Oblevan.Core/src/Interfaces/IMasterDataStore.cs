using Oblevan.Core.Entities;

namespace Oblevan.Core.Interfaces;

/// <summary>
///     <b>Der Speicher für die Stammdaten, die die Zeiten einordnen</b> – Firma, Konten, Personen, Kunden, Projekte,
///     Ortsmerkmale und Betriebsfeiertage.
/// </summary>
public interface IMasterDataStore
{
    /// <summary>Ob es noch keine Stammdaten gibt.</summary>
    Task<bool> IsEmptyAsync(CancellationToken cancellationToken = default);

    /// <summary>Die Firma.</summary>
    Task<Tenant?> FindCompanyAsync(CancellationToken cancellationToken = default);

    /// <summary>Trägt die Firma vor.</summary>
    void AddCompany(Tenant company);

    /// <summary>Trägt ein Konto vor.</summary>
    void AddUser(AppUser user);

    /// <summary>Alle Personen, wahlweise auch die inaktiven.</summary>
    Task<IReadOnlyList<Employee>> ListEmployeesAsync(bool includeInactive,
        CancellationToken cancellationToken = default);

    /// <summary>Eine Person.</summary>
    Task<Employee?> FindEmployeeAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Trägt eine Person vor.</summary>
    void AddEmployee(Employee employee);

    /// <summary>Alle Kunden, wahlweise auch die inaktiven.</summary>
    Task<IReadOnlyList<Customer>> ListCustomersAsync(bool includeInactive,
        CancellationToken cancellationToken = default);

    /// <summary>Ein Kunde.</summary>
    Task<Customer?> FindCustomerAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    ///     Ob es schon einen Kunden mit dieser Nummer gibt; <paramref name="exceptId" /> nimmt einen Kunden davon aus.
    /// </summary>
    Task<bool> CustomerNumberExistsAsync(string number, Guid? exceptId = null,
        CancellationToken cancellationToken = default);

    /// <summary>Trägt einen Kunden vor.</summary>
    void AddCustomer(Customer customer);

    /// <summary>
    ///     Alle Projekte, wahlweise auch die inaktiven.
    /// </summary>
    Task<IReadOnlyList<Project>> ListProjectsAsync(bool includeInactive,
        CancellationToken cancellationToken = default);

    /// <summary>Ein Projekt.</summary>
    Task<Project?> FindProjectAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Ob es schon ein Projekt mit diesem Kürzel gibt; <paramref name="exceptId" /> nimmt eines davon aus.</summary>
    Task<bool> ProjectCodeExistsAsync(string code, Guid? exceptId = null,
        CancellationToken cancellationToken = default);

    /// <summary>Trägt ein Projekt vor.</summary>
    void AddProject(Project project);

    /// <summary>Die Ortsmerkmale eines Projekts, wahlweise auch die inaktiven.</summary>
    Task<IReadOnlyList<ProjectSiteSignal>> ListSiteSignalsAsync(Guid projectId,
        bool includeInactive, CancellationToken cancellationToken = default);

    /// <summary>Trägt ein Ortsmerkmal vor.</summary>
    void AddSiteSignal(ProjectSiteSignal signal);

    /// <summary>Ein Ortsmerkmal.</summary>
    Task<ProjectSiteSignal?> FindSiteSignalAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Alle Feiertage des Betriebs.</summary>
    Task<IReadOnlyList<TenantHoliday>> ListCompanyHolidaysAsync(
        CancellationToken cancellationToken = default);

    /// <summary>Trägt einen Feiertag des Betriebs vor.</summary>
    void AddCompanyHoliday(TenantHoliday holiday);

    /// <summary>Entfernt einen Feiertag des Betriebs.</summary>
    void RemoveCompanyHoliday(TenantHoliday holiday);

    /// <summary>Sichert die Änderungen.</summary>
    Task SaveChangesAsync(CancellationToken cancellationToken = default);
}
