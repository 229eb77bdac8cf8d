namespace Oblevan.Core.Services;

/// <summary>Alle Kriterien einer Buchungsabfrage.</summary>
/// <param name="From">Nur Buchungen ab diesem Zeitpunkt (einschliesslich). Nicht angegeben heisst: ohne nach unten begrenzter Zeitraum.</param>
/// <param name="To">Nur Buchungen vor diesem Zeitpunkt (halboffen). Nicht angegeben heisst: ohne nach oben begrenzter Zeitraum.</param>
/// <param name="EmployeeId">Nur Buchungen dieser Person. Nicht angegeben heisst: alle Personen.</param>
/// <param name="ProjectId">Nur Buchungen zu diesem Projekt. Nicht angegeben heisst: alle Projekte.</param>
public sealed record TimeRecordQuery(
    DateTimeOffset? From = null,
    DateTimeOffset? To = null,
    Guid? EmployeeId = null,
    Guid? ProjectId = null
)
{
    /// <summary>Ist der angegebene halboffene Zeitraum leer oder rueckwaerts (Beginn nach oder gleich Ende)? Dann gibt es nichts zu finden.</summary>
    public bool IsEmptyRange => From is not null && To is not null && To.Value <= From.Value;

    /// <summary>Liegt dieser Zeitpunkt im angegebenen halboffenen Zeitraum (einschliesslich Beginn, ausschliesslich Ende)?</summary>
    public bool Covers(DateTimeOffset timestamp)
    {
        // From is inclusive and To is exclusive. Comparison is by instant, so 10:00+02:00 and
        // 08:00Z are equal.
        var instant = timestamp.ToUniversalTime();
        // For an empty or backward range no instant passes both checks, so Covers is always false,
        // in line with IsEmptyRange.
        return (From is null || instant >= From.Value.ToUniversalTime()) && (To is null || instant < To.Value.ToUniversalTime());
    }
}
