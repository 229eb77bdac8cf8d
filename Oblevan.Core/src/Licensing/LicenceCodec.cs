/*
 * Turns a Licence into a canonical text, signs and checks that text with RSA, SHA-256 and PKCS#1
 * padding, writes the JSON licence file and reads it back. Canonical is the single input for Sign,
 * Verify and Fingerprint, so the signature covers exactly the fields it lists. Read first parses
 * the file and rebuilds the grants through the Licence constructor, which validates each grant.
 * Only then does it verify the stored signature against the canonical form of the rebuilt licence.
 * Any change to a signed field therefore breaks verification, while changes in JSON layout or
 * whitespace do not.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Oblevan.Core.Exceptions;

namespace Oblevan.Core.Licensing;

/// <summary>
/// Lizenzdatei <c>licence.json</c> - gebaut vom Kundenportal, geprüft hier.
/// </summary>
public static class LicenceCodec
{
    /// <summary>
    /// The same number goes into the canonical text, the written JSON and the version check in
    /// Parse.
    /// </summary>
    public const int CurrentFormatVersion = 1;

    public const string Header = "oblevan-licence";

    /// <summary>
    /// Äquivalenzklasse - Reihenfolge, Feldtrennung und Zeitformat des unterzeichneten
    /// Stückchens. Jede Abweichung macht bereits ausgestellte Lizenzen ungültig.
    /// </summary>
    public static string Canonical(Licence licence)
    {
        ArgumentNullException.ThrowIfNull(licence);

        // Header and version lines come first, so a signature is bound to this format and cannot
        // be reused under another version number.
        var text = new StringBuilder()
            .Append(Header).Append('\n')
            .Append(CurrentFormatVersion.ToString(CultureInfo.InvariantCulture)).Append('\n');

        // Lines follow the order of the Grants list, so reordering grants changes both the
        // signature and the fingerprint.
        foreach (LicenceGrant grant in licence.Grants)
        {
            // Each grant becomes one line of five '|'-separated fields. A Team grant with 5 seats,
            // no dates and no installation gives "Team|5|||\n".
            text.Append(grant.Edition).Append('|');
            // Null seats become an empty field. Write puts them out as JSON null, and Read turns
            // that back into null, so the canonical line is the same on both sides.
            text.Append(grant.Seats?.ToString(CultureInfo.InvariantCulture) ?? string.Empty).Append('|');
            text.Append(Zeitpunkt(grant.ValidUntil)).Append('|');
            text.Append(Zeitpunkt(grant.MaintenanceUntil)).Append('|');
            // A null and an empty installation both give an empty field, so they sign alike even
            // though Write puts them out differently ("null" versus "").
            text.Append(grant.Installation ?? string.Empty).Append('\n');
        }

        return text.ToString();
    }

    /// <summary>
    /// Eine Lizenzdatei ist <i>dieselbe</i> Zusage genau dann, wenn ihr Inhalt dieselbe
    /// Äquivalenzklasse bildet.
    /// </summary>
    public static string Fingerprint(Licence licence)
    {
        ArgumentNullException.ThrowIfNull(licence);
        // The fingerprint is the SHA-256 hash of the UTF-8 canonical text, encoded as Base64 (44
        // characters for 32 bytes). Two files with the same grants share it however their JSON is
        // laid out.
        return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(Canonical(licence))));
    }

    /// <summary>
    /// Signiert die kanonische Form der Lizenz.
    /// </summary>
    public static string Sign(Licence licence, RSA key)
    {
        // The licence itself is checked for null inside Canonical.
        ArgumentNullException.ThrowIfNull(key);

        byte[] payload = Encoding.UTF8.GetBytes(Canonical(licence));
        // The key must hold the private part to sign.
        return Convert.ToBase64String(key.SignData(payload, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
    }

    public static bool Verify(Licence licence, string? signature, RSA key)
    {
        ArgumentNullException.ThrowIfNull(licence);
        ArgumentNullException.ThrowIfNull(key);

        // A blank or missing signature fails at once, without using the key.
        if (string.IsNullOrWhiteSpace(signature))
        {
            return false;
        }

        // A signature that is not valid Base64 makes Convert.FromBase64String throw
        // FormatException. That is reported as a failed check; other exceptions pass through.
        try
        {
            byte[] payload = Encoding.UTF8.GetBytes(Canonical(licence));
            return key.VerifyData(payload, Convert.FromBase64String(signature),
                HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        catch (FormatException)
        {
            return false;
        }
    }

    public static string Write(Licence licence, RSA key)
    {
        ArgumentNullException.ThrowIfNull(licence);
        ArgumentNullException.ThrowIfNull(key);

        // The JSON is assembled by hand so that field order and layout stay fixed. Strings go
        // through Text, which lets JsonSerializer do the escaping.
        var json = new StringBuilder()
            .Append("{\n")
            .Append("  \"formatVersion\": ").Append(CurrentFormatVersion.ToString(CultureInfo.InvariantCulture)).Append(",\n")
            .Append("  \"signature\": ").Append(Text(Sign(licence, key))).Append(",\n")
            .Append("  \"grants\": [\n");

        for (var i = 0; i < licence.Grants.Count; i++)
        {
            LicenceGrant grant = licence.Grants[i];
            json.Append("    { ");
            json.Append("\"edition\": ").Append(Text(grant.Edition)).Append(", ");
            // A null seat count is written as a bare JSON null, which ZahlAus reads back as null.
            json.Append("\"seats\": ").Append(grant.Seats?.ToString(CultureInfo.InvariantCulture) ?? "null").Append(", ");
            // Zeitpunkt returns an empty string for a missing date, and TextOderNull turns that
            // into JSON null.
            json.Append("\"validUntil\": ").Append(TextOderNull(Zeitpunkt(grant.ValidUntil))).Append(", ");
            json.Append("\"maintenanceUntil\": ").Append(TextOderNull(Zeitpunkt(grant.MaintenanceUntil))).Append(", ");
            json.Append("\"installation\": ").Append(Text(grant.Installation));
            json.Append(" }");
            // Every entry except the last gets a trailing comma.
            json.Append(i < licence.Grants.Count - 1 ? ",\n" : "\n");
        }

        return json.Append("  ]\n}\n").ToString();
    }

    /// <summary>
    /// Einlesen und prüfen in einem Schritt. Eine ungültige, manipulierte oder fremd-signierte
    /// Datei wirft.
    /// </summary>
    public static Licence Read(string json, RSA key)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(json);
        ArgumentNullException.ThrowIfNull(key);

        // Parse has already rejected non-object roots and other format versions before any field
        // is read.
        JsonElement root = Parse(json).RootElement;

        // The signature must be a JSON string. If it is missing or has another type, reading stops
        // here, before the grants are touched.
        string? signature = TextAus(root, "signature")
            ?? throw new ValidationException("signature", "Die Lizenzdatei trägt keine Signatur.");

        var grants = new List<LicenceGrant>();
        // A file without a "grants" property yields an empty licence. Its signature must then
        // match a canonical text made of only the header and version lines.
        if (root.TryGetProperty("grants", out JsonElement grantsElement))
        {
            if (grantsElement.ValueKind != JsonValueKind.Array)
            {
                throw new ValidationException("grants", "Die Zusagen der Lizenzdatei sind keine Liste.");
            }

            foreach (JsonElement entry in grantsElement.EnumerateArray())
            {
                if (entry.ValueKind != JsonValueKind.Object)
                {
                    throw new ValidationException("grants", "Eine Zusage der Lizenzdatei ist kein Objekt.");
                }

                // Edition must be a string or the grant is rejected. Seats and Installation
                // quietly become null when they have another type.
                grants.Add(new LicenceGrant(
                    Edition: TextAus(entry, "edition") ?? throw new ValidationException("edition", "Eine Zusage nennt keine Edition."),
                    Seats: ZahlAus(entry, "seats"),
                    ValidUntil: DatumAus(entry, "validUntil"),
                    MaintenanceUntil: DatumAus(entry, "maintenanceUntil"),
                    Installation: TextAus(entry, "installation")));
            }
        }

        // The constructor runs EnsureValid on every grant, so an invalid grant throws before the
        // signature is checked.
        var licence = new Licence(grants);
        // The rebuilt licence is canonicalised again, so timestamps are compared in UTC at whole
        // seconds. The same instant written with a different offset or with fractions of a second
        // verifies alike.
        if (!Verify(licence, signature, key))
        {
            throw new ValidationException("signature",
                "Die Signatur des Lizenzschlüssels passt nicht. Bitte den Schlüssel erneut aus dem Kundenportal kopieren.");
        }

        return licence;
    }

    /// <summary>
    /// Auf volle Sekunden gekürzt, in UTC.
    /// </summary>
    private static string Zeitpunkt(DateTimeOffset? wert)
    {
        if (wert is null)
        {
            return string.Empty;
        }

        DateTimeOffset utc = wert.Value.ToUniversalTime();
        // Subtracting the remainder of the ticks cuts off the fraction, so 12:00:05.7 becomes
        // 12:00:05. Ticks are taken after the UTC conversion, so the offset is zero.
        DateTimeOffset kuerzung = new(utc.Ticks - (utc.Ticks % TimeSpan.TicksPerSecond), TimeSpan.Zero);
        // The quoted 'Z' is a literal suffix, valid because the value is already UTC.
        return kuerzung.ToString("yyyy-MM-ddTHH:mm:ss'Z'", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Null becomes the JSON literal null; any other value becomes a quoted, escaped JSON string.
    /// </summary>
    private static string Text(string? wert)
        => wert is null ? "null" : JsonSerializer.Serialize(wert);

    /// <summary>
    /// An empty string stands for a missing timestamp here and is written as null.
    /// </summary>
    private static string TextOderNull(string wert)
        => wert.Length == 0 ? "null" : Text(wert);

    /// <summary>
    /// The document is disposed before each ValidationException thrown here, and returned
    /// undisposed to the caller otherwise. Only a JsonException from the parser is wrapped, with
    /// its message added; the ValidationExceptions thrown inside the try pass through unchanged.
    /// </summary>
    private static JsonDocument Parse(string json)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(json);

        try
        {
            JsonDocument document = JsonDocument.Parse(json);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                document.Dispose();
                throw new ValidationException("licence", "Die Lizenzdatei ist kein Objekt.");
            }

            // A file declaring formatVersion 2 is rejected with a message naming 2 and the
            // expected 1.
            int version = FormatVersionOf(document);
            if (version != CurrentFormatVersion)
            {
                document.Dispose();
                throw new ValidationException("formatVersion",
                    $"Die Lizenzdatei hat Format {version}, erwartet wird {CurrentFormatVersion}.");
            }

            return document;
        }
        catch (JsonException e)
        {
            throw new ValidationException("licence", "Die Lizenzdatei liess sich nicht lesen: " + e.Message);
        }
    }

    /// <summary>
    /// A missing formatVersion, or one that is not a whole int, counts as the current version, so
    /// such a file passes the version check.
    /// </summary>
    private static int FormatVersionOf(JsonDocument dokument)
        => dokument.RootElement.TryGetProperty("formatVersion", out JsonElement wert)
           && wert.TryGetInt32(out int version)
            ? version
            : CurrentFormatVersion;

    /// <summary>
    /// Only JSON strings are returned; numbers, null, objects or a missing property all give null.
    /// </summary>
    private static string? TextAus(JsonElement element, string name)
        => element.TryGetProperty(name, out JsonElement wert) && wert.ValueKind == JsonValueKind.String
            ? wert.GetString()
            : null;

    /// <summary>
    /// JSON null, as Write puts it for unlimited seats, and a number that is not a whole int, such
    /// as 2.5 or 3000000000, give null.
    /// </summary>
    private static int? ZahlAus(JsonElement element, string name)
        => element.TryGetProperty(name, out JsonElement wert) && wert.ValueKind == JsonValueKind.Number
           && wert.TryGetInt32(out int zahl) ? zahl : null;

    private static DateTimeOffset? DatumAus(JsonElement element, string name)
    {
        string? text = TextAus(element, name);
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        // Blank values mean no date. Non-blank text that cannot be parsed throws, naming the field
        // and the text.
        if (!DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTimeOffset wert))
        {
            throw new ValidationException(name, $"Der Zeitpunkt '{text}' ist nicht lesbar.");
        }

        return wert;
    }
}
