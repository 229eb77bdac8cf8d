/*
 * Validates an exchange package and turns it into a fixed text form for signing. Validate runs the
 * general checks first: format version, direction, tenant, device key, and microsecond precision
 * on every timestamp. It then calls ValidateDirection, which rejects content that does not belong
 * to the package's direction. Canonical builds the signed text from header lines, a summary line
 * and one line per record, using Wert and Tag so that the output does not depend on culture. A
 * null absence list counts as an empty one in both validation and the canonical text.
 */
namespace Oblevan.Core.Sync;

using System.Globalization;
using System.Security.Cryptography;
using System.Text;

using Oblevan.Core.Constants;
using Oblevan.Core.Exceptions;

/// <summary>
/// Der Austausch im Klartext. Je nach Richtung traegt er die Zeiten der Mitarbeiter oder
/// die Stammdaten.
/// </summary>
public sealed record ExchangePackage(
    int FormatVersion,
    string Direction,
    Guid TenantId,
    string DeviceKey,
    string CompanyName,
    DateTimeOffset GeneratedAt,
    ExchangePeriod Period,
    IReadOnlyList<ExchangeEmployee> Employees,
    IReadOnlyList<ExchangeCustomer> Customers,
    IReadOnlyList<ExchangeProject> Projects,
    IReadOnlyList<IncomingTimeRecord> TimeRecords,
    ExchangeSummary Summary,
    IReadOnlyList<ExchangeSiteSignal> SiteSignals,
    // Urlaub und Krankmeldungen. Fehlt die Liste, wird sie wie eine leere behandelt.
    IReadOnlyList<ExchangeAbsence>? Absences = null)
{
    /// <summary>
    /// Validate rejects every package whose FormatVersion differs from this value, so packages in
    /// any other format fail before the other checks run.
    /// </summary>
    public const int CurrentFormatVersion = 1;

    /// <summary>
    /// A package with Absences set to null and one with an empty list behave the same: neither
    /// produces "A|" lines, so both give the same canonical text.
    /// </summary>
    private IReadOnlyList<ExchangeAbsence> Abwesenheiten => Absences ?? [];

    /// <summary>
    /// Prueft Form und Inhalt und wirft bei einem Fehler eine ValidationException.
    /// </summary>
    public void Validate()
    {
        // The checks throw at the first failure, so the field named in the ValidationException
        // comes from the earliest check that fails.
        if (FormatVersion != CurrentFormatVersion)
        {
            throw new ValidationException("formatVersion",
                $"Die Datei hat Format {FormatVersion}, erwartet wird {CurrentFormatVersion}.");
        }

        // Whether a direction is accepted depends on ExchangeDirections.IsKnown. ValidateDirection
        // below adds content rules only for "to_device" and "to_desktop".
        if (!ExchangeDirections.IsKnown(Direction))
        {
            throw new ValidationException("direction", $"Unbekannte Richtung '{Direction}'.");
        }

        // An all-zero Guid counts as a missing tenant.
        if (TenantId == Guid.Empty)
        {
            throw new ValidationException("tenantId", "Der Betrieb fehlt.");
        }

        if (string.IsNullOrWhiteSpace(DeviceKey))
        {
            throw new ValidationException("deviceKey", "Die Geraetekennung fehlt.");
        }

        // Mikrosekunden. Eine feinere Zeitangabe liesse sich auf dem Geraet nicht
        // nachrechnen, die feste Form stimmte dort nicht mehr.
        PruefeMikrosekunden(GeneratedAt, "generatedAt");
        // Both bounds of the period are reported under the single field name "period".
        PruefeMikrosekunden(Period.From, "period");
        PruefeMikrosekunden(Period.To, "period");
        foreach (var abwesenheit in Abwesenheiten)
        {
            PruefeMikrosekunden(abwesenheit.DecidedAt, "absences");
            PruefeMikrosekunden(abwesenheit.CreatedAt, "absences");
        }
        foreach (var zeit in TimeRecords)
        {
            PruefeMikrosekunden(zeit.EventTimestamp, "timeRecords");
            PruefeMikrosekunden(zeit.CreatedAt, "timeRecords");
        }

        ValidateDirection();
    }

    /// <summary>
    /// A null value passes, so optional timestamps need no separate check.
    /// </summary>
    private static void PruefeMikrosekunden(DateTimeOffset? wert, string feld)
    {
        // TicksPerMicrosecond is 10, so a value must be a whole number of microseconds. A tick
        // count ending in 0 passes. One ending in 5 leaves a remainder of 5 and is rejected.
        if (wert is { } zeit && zeit.Ticks % TimeSpan.TicksPerMicrosecond != 0)
        {
            throw new ValidationException(feld,
                "Die Zeitangabe ist feiner als eine Mikrosekunde. Auf dem Geraet liesse sich " +
                "die feste Form damit nicht nachrechnen.");
        }
    }

    private void ValidateDirection()
    {
        // The comparison is ordinal, so a direction that differs only in letter case matches
        // neither branch and gets no content check here.
        if (string.Equals(Direction, "to_device", StringComparison.Ordinal))
        {
            if (TimeRecords.Count > 0)
            {
                throw new ValidationException("timeRecords",
                    "Eine Datei an das Geraet bringt Stammdaten und keine Zeiten.");
            }

            if (Abwesenheiten.Count > 0)
            {
                throw new ValidationException("absences",
                    "Eine Datei an das Geraet bringt Stammdaten und keine Abwesenheiten.");
            }

            return;
        }

        if (string.Equals(Direction, "to_desktop", StringComparison.Ordinal))
        {
            // Site signals count as master data here, together with employees, customers and
            // projects.
            if (Employees.Count > 0 || Customers.Count > 0 || Projects.Count > 0 || SiteSignals.Count > 0)
            {
                throw new ValidationException("direction",
                    "Eine Datei an den Desktop bringt Zeiten und Abwesenheiten und keine Stammdaten.");
            }
        }
    }

    /// <summary>
    /// Die feste Form, aus der die Signatur gerechnet wird. Sie legt die Reihenfolge der
    /// Felder fest und schreibt die Werte unabhaengig von der Kultur des Systems.
    /// </summary>
    public string Canonical()
    {
        // The text is built as fixed lines. The header comes first, then the summary, then the
        // records grouped by kind in the order E, K, P, Z, S, A. Within each kind, records keep
        // their list order. Reordering a list or a field changes the text and therefore the
        // signature.
        var s = new StringBuilder();
        s.Append("oblevan-exchange\n");
        s.Append(FormatVersion.ToString(CultureInfo.InvariantCulture)).Append('\n');
        // Wert escapes the backslash before the other characters. This way the backslashes it adds
        // for "|" and line ends are not doubled again. For example, "a|b" becomes "a\|b", and a
        // newline becomes "\n" as two characters.
        s.Append(Wert(Direction)).Append('\n');
        s.Append(Wert(TenantId)).Append('\n');
        s.Append(Wert(DeviceKey)).Append('\n');
        s.Append(Wert(CompanyName)).Append('\n');
        s.Append(Wert(GeneratedAt)).Append('\n');
        // Both bounds share one line and are separated by "|". A null bound becomes an empty
        // field.
        s.Append(Wert(Period.From)).Append('|').Append(Wert(Period.To)).Append('\n');
        // The summary values are written as they are. Nothing here compares them with the actual
        // list lengths.
        s.Append(Summary.Employees.ToString(CultureInfo.InvariantCulture)).Append('|')
            .Append(Summary.Customers.ToString(CultureInfo.InvariantCulture)).Append('|')
            .Append(Summary.Projects.ToString(CultureInfo.InvariantCulture)).Append('|')
            .Append(Summary.TimeRecords.ToString(CultureInfo.InvariantCulture)).Append('|')
            .Append(Summary.Minutes.ToString(CultureInfo.InvariantCulture)).Append('\n');

        // Each record line starts with a one-letter tag, which keeps records of different kinds
        // apart even when their fields look alike.
        foreach (var mitarbeiter in Employees)
        {
            s.Append("E|").Append(Wert(mitarbeiter.Id)).Append('|').Append(Wert(mitarbeiter.Name)).Append('|')
                .Append(Wert(mitarbeiter.Email)).Append('|').Append(Wert(mitarbeiter.Role)).Append('|')
                .Append(Wert(mitarbeiter.IsActive)).Append('\n');
        }

        foreach (var kunde in Customers)
        {
            s.Append("K|").Append(Wert(kunde.Id)).Append('|').Append(Wert(kunde.Name)).Append('|')
                .Append(Wert(kunde.Number)).Append('|').Append(Wert(kunde.Email)).Append('|')
                .Append(Wert(kunde.Phone)).Append('|').Append(Wert(kunde.IsActive)).Append('\n');
        }

        foreach (var projekt in Projects)
        {
            s.Append("P|").Append(Wert(projekt.Id)).Append('|').Append(Wert(projekt.Name)).Append('|')
                .Append(Wert(projekt.Code)).Append('|').Append(Wert(projekt.CustomerId)).Append('|')
                .Append(Wert(projekt.IsActive)).Append('\n');
        }

        foreach (var zeit in TimeRecords)
        {
            s.Append("Z|").Append(Wert(zeit.Id)).Append('|').Append(Wert(zeit.EmployeeId)).Append('|')
                .Append(Wert(zeit.EventType)).Append('|').Append(Wert(zeit.EventTimestamp)).Append('|')
                .Append(Wert(zeit.TimeSource)).Append('|').Append(Wert(zeit.Note)).Append('|')
                .Append(Wert(zeit.ProjectId)).Append('|')
                .Append(zeit.Version.ToString(CultureInfo.InvariantCulture)).Append('|')
                .Append(Wert(zeit.Checksum)).Append('|').Append(Wert(zeit.CreatedAt)).Append('\n');
        }

        foreach (var signal in SiteSignals)
        {
            s.Append("S|").Append(Wert(signal.Id)).Append('|').Append(Wert(signal.ProjectId)).Append('|')
                .Append(Wert(signal.Kind)).Append('|').Append(Wert(signal.Ssid)).Append('|')
                .Append(Wert(signal.Bssid)).Append('|').Append(Wert(signal.Latitude)).Append('|')
                .Append(Wert(signal.Longitude)).Append('|').Append(Wert(signal.RadiusMeters)).Append('|')
                .Append(Wert(signal.Origin)).Append('|').Append(Wert(signal.IsActive)).Append('\n');
        }

        // Absence lines come last. A package without absences therefore ends with the site signal
        // lines, or with earlier lines if there are none.
        foreach (var abwesenheit in Abwesenheiten)
        {
            // The first and last days are written by Tag as plain dates, unlike DecidedAt and
            // CreatedAt, which Wert converts to UTC timestamps.
            s.Append("A|").Append(Wert(abwesenheit.Id)).Append('|').Append(Wert(abwesenheit.EmployeeId)).Append('|')
                .Append(Wert(abwesenheit.Kind)).Append('|').Append(Tag(abwesenheit.FirstDay)).Append('|')
                .Append(Tag(abwesenheit.LastDay)).Append('|').Append(Wert(abwesenheit.Note)).Append('|')
                .Append(Wert(abwesenheit.Status)).Append('|').Append(Wert(abwesenheit.DecidedBy)).Append('|')
                .Append(Wert(abwesenheit.DecidedAt)).Append('|').Append(Wert(abwesenheit.CreatedAt)).Append('\n');
        }

        return s.ToString();
    }

    /// <summary>
    /// The fixed pattern with the invariant culture gives the same text on every system, with the
    /// year first and zero-padded month and day.
    /// </summary>
    private static string Tag(DateOnly tag)
        => tag.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Null and an empty string both become an empty field. A DateTimeOffset is turned into UTC
    /// first, so the same instant with a different offset gives the same text. Booleans become 1 or
    /// 0. In text, a backslash, the field separator and line ends are escaped with a backslash, so
    /// a value cannot shift the fields after it; text without them stays as it is.
    /// </summary>
    private static string Wert(object? wert) =>
        wert switch
        {
            null => string.Empty,
            DateTimeOffset zeit => zeit.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture),
            Guid kennung => kennung.ToString("D", CultureInfo.InvariantCulture),
            bool ja => ja ? "1" : "0",
            string text => text.Replace("\\", "\\\\").Replace("|", "\\|").Replace("\n", "\\n").Replace("\r", "\\r"),
            IFormattable formatierbar => formatierbar.ToString(null, CultureInfo.InvariantCulture),
            _ => wert.ToString() ?? string.Empty,
        };
}
