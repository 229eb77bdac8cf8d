using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Oblevan.Core.Entities;
using Oblevan.Core.Interfaces;

namespace Oblevan.Infrastructure.Security;

/// <summary>
/// Sichert jeden Datensatz aus der Zeiterfassung gegen nachtraegliche Aenderung.
///
/// Der Algorithmus wird bewusst schlicht gehalten: HMAC mit SHA-256. Der
/// Geheimschluessel gehoert in die Konfiguration.
/// </summary>
public sealed class HmacIntegrityService : IIntegrityService
{
    /// <summary>
    /// Die kuerzeste Laenge, die die Sicherheit dieses Algorithmus traegt
    /// (Ausgangslaenge von SHA-256).
    /// </summary>
    public const int MinimumKeyLengthInBytes = 32;

    private readonly byte[] _key;

    /// <summary>
    /// Legt den Dienst mit einer Kopie des Signaturschluessels an.
    /// </summary>
    public HmacIntegrityService(byte[] key)
    {
        ArgumentNullException.ThrowIfNull(key);
        // The limit is in bytes: a 31-byte key throws and a 32-byte key passes.
        if (key.Length < MinimumKeyLengthInBytes)
        {
            throw new ArgumentException(
                $"Der Signaturschluessel muss mindestens {MinimumKeyLengthInBytes} Byte lang sein.", nameof(key));
        }

        // The service keeps its own copy, so later changes to the caller's array do not alter
        // signatures.
        _key = key.ToArray();
    }

    /// <summary>
    /// Berechnet die Pruefsumme eines Datensatzes.
    /// </summary>
    /// <param name="record">Der Datensatz.</param>
    /// <returns>Die Pruefsumme zu diesem Datensatz.</returns>
    public string ComputeChecksum(TimeRecord record)
    {
        ArgumentNullException.ThrowIfNull(record);
        return Sign(Canonicalize(record));
    }

    /// <summary>
    /// Prueft die Pruefsumme eines Datensatzes.
    /// </summary>
    /// <param name="record">Der Datensatz.</param>
    /// <param name="checksum">Die gelieferte Pruefsumme.</param>
    public bool VerifyChecksum(TimeRecord record, string checksum)
    {
        ArgumentNullException.ThrowIfNull(record);
        return Verify(Canonicalize(record), checksum);
    }

    /// <summary>
    /// Liefert die Signatur fuer diesen Inhalt.
    /// </summary>
    /// <param name="payload">Der zu signierende Inhalt.</param>
    /// <returns>Die Signatur in Base64.</returns>
    public string Sign(string payload)
    {
        ArgumentNullException.ThrowIfNull(payload);

        // A new HMAC is created per call. The service is registered as a singleton, and one HMAC
        // instance is not meant to be used by several threads at once.
        using var hmac = new HMACSHA256(_key);
        return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(payload)));
    }

    /// <summary>
    /// Prueft die Signatur zu diesem Inhalt.
    /// </summary>
    /// <param name="payload">Der signierte Inhalt.</param>
    /// <param name="signature">Die Signatur, wie sie geliefert wurde.</param>
    /// <returns>True, wenn beide Fassungen übereinstimmen.</returns>
    public bool Verify(string payload, string signature)
    {
        ArgumentNullException.ThrowIfNull(payload);

        // A null or empty signature is a mismatch, not an error.
        if (string.IsNullOrEmpty(signature))
        {
            return false;
        }

        byte[] expected;
        try
        {
            expected = Convert.FromBase64String(signature);
        }
        catch (FormatException)
        {
            // Kein gueltiges Base64: das wird wie ein falscher Wert behandelt,
            // NIE als Ausnahme — der Aufrufer nimmt einen Bool.
            return false;
        }

        using var hmac = new HMACSHA256(_key);
        var given = hmac.ComputeHash(Encoding.UTF8.GetBytes(payload));
        // The comparison takes the same time whatever the bytes hold. Arrays of different length
        // give false rather than an exception.
        return CryptographicOperations.FixedTimeEquals(given, expected);
    }

    /// <summary>
    /// Baut aus einem Datensatz die Zeichenkette, auf die die Pruefung
    /// berechnet wird.
    ///
    /// Diese Form bleibt unveraendert, solange Datensaetze von aelteren
    /// Geraeten vorkommen — sie ist Teil des Vertrages. Neue Angaben gehoeren
    /// deshalb nur an sein Ende, niemals vor die bereits festgelegten Zeilen.
    ///
    /// Zeitpunkte werden in UTC im festen ISO-8601-Format ausgedrueckt und
    /// Kennungen im Format "D" geschrieben.
    /// </summary>
    /// <param name="record">Der Datensatz, wie er vorliegt.</param>
    private static string Canonicalize(TimeRecord record)
    {
        var sb = new StringBuilder();
        // "v1" heads the payload, and every field ends in a newline, the last one included. A null
        // note or project id writes an empty line, so a null note and an empty note give the same
        // checksum.
        sb.Append("v1\n");
        sb.Append(record.Id.ToString("D", CultureInfo.InvariantCulture)).Append('\n');
        sb.Append(record.EmployeeId.ToString("D", CultureInfo.InvariantCulture)).Append('\n');
        sb.Append(record.EventType).Append('\n');
        // Writing UTC in the "O" format with the invariant culture keeps the text identical
        // whatever the server's time zone and culture.
        sb.Append(record.EventTimestamp.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture))
            .Append('\n');
        sb.Append(record.TimeSource).Append('\n');
        sb.Append(record.Note ?? string.Empty).Append('\n');
        sb.Append(record.ProjectId?.ToString("D", CultureInfo.InvariantCulture) ?? string.Empty).Append('\n');
        sb.Append(record.CreatedAt.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture)).Append('\n');
        return sb.ToString();
    }
}
