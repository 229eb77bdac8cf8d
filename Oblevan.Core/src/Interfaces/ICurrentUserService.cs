namespace Oblevan.Core.Interfaces;

/// <summary>
///     <b>Wer die aktuelle Anfrage stellt.</b>
/// </summary>
public interface ICurrentUserService
{
    /// <summary>
    ///     Die Person der aktuellen Anmeldung, sonst <c>null</c>.
    /// </summary>
    Guid? EmployeeId { get; }

    /// <summary>Die Adresse, von der die Anfrage kommt.</summary>
    string? IpAddress { get; }
}
