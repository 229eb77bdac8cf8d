namespace Oblevan.Core.Exceptions;

/// <summary>
/// Markiert den Fehler als „Eingabe ungültig" und erlaubt den Transport in
/// ProblemDetails, ohne den Stack preiszugeben.
/// </summary>
public class ValidationException : DomainException
{
    /// <summary>
    /// PropertyName keys the error entry, so it should match the input name in camelCase.
    /// </summary>
    public ValidationException(string propertyName, string message) : base(message)
    {
        PropertyName = propertyName;
    }

    public ValidationException(string propertyName, string message, Exception innerException)
        : base(message, innerException)
    {
        PropertyName = propertyName;
    }

    /// <summary>Betroffene Eingabeeigenschaft (camelCase).</summary>
    public string PropertyName { get; }

    /// <summary>
    /// Returns exactly one entry with ordinal keys. For example, ("lastDay", msg) gives {
    /// "lastDay": [msg] }. Only Message goes out, never the stack.
    /// </summary>
    public IReadOnlyDictionary<string, string[]> ToProblemDetailsErrors() =>
        new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            [PropertyName] = new[] { Message }
        };
}
