namespace Oblevan.Core.Exceptions;

/// <summary>
/// Basis für alle domänenbezogenen Fehler.
/// </summary>
public class DomainException : Exception
{
    /// <summary>
    /// Catching this type also catches ConflictException and ValidationException.
    /// </summary>
    public DomainException() { }

    public DomainException(string message) : base(message) { }

    public DomainException(string message, Exception innerException)
        : base(message, innerException) { }
}
