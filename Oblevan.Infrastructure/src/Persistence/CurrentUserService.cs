using Oblevan.Core.Interfaces;

namespace Oblevan.Infrastructure.Persistence;

/// <summary>
/// Das handelnde Konto der laufenden Anforderung.
/// </summary>
public sealed class CurrentUserService : ICurrentUserService
{
    /// <summary>
    /// Die Kennung des handelnden Mitarbeiters.
    /// </summary>
    public Guid? EmployeeId { get; private set; }

    /// <summary>
    /// Die IP-Adresse der Anforderung.
    /// </summary>
    public string? IpAddress { get; private set; }

    /// <summary>
    /// Setzt den handelnden Nutzer; eine leere Kennung und eine leere Adresse
    /// werden als fehlend gespeichert.
    /// </summary>
    /// <param name="employeeId">Die Kennung des Mitarbeiters.</param>
    /// <param name="ipAddress">Der Adresswert.</param>
    public void Set(Guid? employeeId, string? ipAddress = null)
    {
        // Guid.Empty is stored as null, so callers need to test only for null.
        EmployeeId = employeeId is null || employeeId == Guid.Empty ? null : employeeId;
        // An address of only whitespace becomes null. Any other address is stored without
        // surrounding whitespace.
        IpAddress = string.IsNullOrWhiteSpace(ipAddress) ? null : ipAddress.Trim();
    }

    /// <summary>
    /// Entfernt den handelnden Nutzer.
    /// </summary>
    public void Clear()
    {
        EmployeeId = null;
        IpAddress = null;
    }
}
