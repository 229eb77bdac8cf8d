using Oblevan.Core.Services;

namespace Oblevan.Core.Export;

/// <summary>
/// Die Metadaten, die mit jedem Export-Erzeugnis mitwandern.
/// </summary>
/// <remarks>
/// <para>
/// Firmenname, Abfrage (Filter), Erzeugungszeitpunkt und Zeitzone gehören
/// zu jedem Exportformat; alle Renderer lesen denselben Kontext.
/// </para>
/// <para>
/// Kein <c>DateTimeOffset.UtcNow</c> im Kern: Der Aufrufer liefert den
/// Erzeugungszeitpunkt als <see cref="GeneratedAt"/>.
/// </para>
/// </remarks>
public sealed record TimeExportContext(
    string CompanyName,
    TimeRecordQuery Query,
    DateTimeOffset GeneratedAt,
    TimeZoneInfo Zone);
