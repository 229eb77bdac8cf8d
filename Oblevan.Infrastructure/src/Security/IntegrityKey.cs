using System.Text;
using Microsoft.Extensions.Configuration;

namespace Oblevan.Infrastructure.Security;

/// <summary>
/// Liest den Signaturschluessel aus der Konfiguration.
///
/// Der Schluessel ist kein Datensatz der Datenbank: er liegt in den
/// Einstellungen und gehoert nie in eine Quelldatei.
/// </summary>
public static class IntegrityKey
{
    /// <summary>
    /// Der Schluessel der Einstellung.
    /// </summary>
    public const string ConfigurationKey = "Integrity:SecretKey";

    /// <summary>
    /// Die Mindestlaenge des Schluessels in Zeichen.
    /// </summary>
    public const int MinimumLength = HmacIntegrityService.MinimumKeyLengthInBytes;

    /// <summary>
    /// Liest den Schluessel und liefert ihn als UTF-8-Bytes.
    /// </summary>
    /// <returns>Die Bytes des Schluessels.</returns>
    public static byte[] Read(IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        var value = configuration[ConfigurationKey];

        // A value of only whitespace counts as missing. Any other value is used untrimmed,
        // surrounding spaces included.
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new InvalidOperationException(
                $"Der Signaturschluessel fehlt. Bitte {ConfigurationKey} setzen (mindestens {MinimumLength} Zeichen).");
        }

        // Zu kurz ist zu schwach, um etwas zu beglaubigen.
        if (value.Length < MinimumLength)
        {
            // The length is counted in characters, but UTF-8 never yields fewer bytes than
            // characters. So 32 characters always meet the 32-byte minimum of
            // HmacIntegrityService, and a character such as ä adds two bytes.
            throw new InvalidOperationException(
                $"Der Signaturschluessel ist zu kurz ({value.Length} Zeichen). Er braucht mindestens {MinimumLength}.");
        }

        return Encoding.UTF8.GetBytes(value);
    }
}
