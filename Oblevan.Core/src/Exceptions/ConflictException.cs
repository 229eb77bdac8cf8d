namespace Oblevan.Core.Exceptions;

/// <summary>Der Vorgang kollidiert mit einem bestehenden Stand.</summary>
public class ConflictException : DomainException
{
    /// <summary>
    /// Derives from DomainException, so catching the base also catches this.
    /// </summary>
    public ConflictException(string message) : base(message) { }

    public ConflictException(string message, Exception innerException)
        : base(message, innerException) { }
}
