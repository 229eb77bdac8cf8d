namespace Oblevan.Core.Interfaces;

/// <summary>
///     <b>Was im Audit-Protokoll eine Spur hinterlässt.</b>
/// </summary>
public interface IAuditable
{
    /// <summary>
    ///     Die Kennung, unter der der Eintrag im Protokoll steht.
    /// </summary>
    Guid Id { get; }
}
