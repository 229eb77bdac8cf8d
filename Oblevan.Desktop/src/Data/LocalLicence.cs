/*
 * Loads the licence stored in a folder. Load returns Licence.None when the file is absent;
 * otherwise it reads the file and picks one of two formats by a plain text check. Signed content
 * is verified with an RSA public key and is refused if it is written for another installation.
 * Simple content only names an edition and becomes a single grant. Read, format and validation
 * failures surface as InvalidOperationException with the file path in the message.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Oblevan.Core.Constants;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Licensing;

namespace Oblevan.Desktop.Data;

internal static class LocalLicence
{
    public const string FileName = "lizenz.json";

    public const string PublicKeyFileName = "lizenz.pub";

    public const string EditionProperty = "edition";

    public static Licence Load(string folder)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(folder);

        string pfad = Path.Combine(folder, FileName);
        if (!File.Exists(pfad))
            return Licence.None;

        string inhalt = Read(pfad);
        return IsSigned(inhalt) ? ReadSigned(pfad, folder, inhalt) : ReadSimple(pfad, inhalt);
    }

    /// <summary>
    /// This is a substring test, not a parse. A quoted "grants" or "signature" anywhere in the
    /// text, even inside a value, sends the content down the signed path.
    /// </summary>
    private static bool IsSigned(string inhalt) =>
        inhalt.Contains("\"grants\"", StringComparison.Ordinal)
        || inhalt.Contains("\"signature\"", StringComparison.Ordinal);

    private static Licence ReadSigned(string pfad, string folder, string inhalt)
    {
        string pubPfad = Path.Combine(folder, PublicKeyFileName);

        using RSA rsa = RSA.Create();
        // Without a lizenz.pub beside the licence file, the key embedded here is used. When that
        // file is present it replaces the embedded key entirely, and unreadable PEM in it is
        // reported instead of falling back.
        if (!File.Exists(pubPfad))
        {
            rsa.ImportFromPem(
                "-----BEGIN PUBLIC KEY-----\r\n"
                    + "MIIBojANBgkqhkiG9w0BAQEFAAOCAY8AMIIBigKCAYEAkeGB7coUfvgWYCXVgTW7\r\n"
                    + "WFxkC/02NphMxxhO5sSQkHNaSKZTnoeeE2ewNHLIvC0ZtKBbyoh3SeWLszUgd0z9\r\n"
                    + "DVjJ8pzb1ARCtYrHleJofOSegA9TVCB4m2j37hc4SI7qWXXtTxYDDOA0JDmHLf5G\r\n"
                    + "0bhDm39IDKiORk0WHimsz/rucmjH0HEAG2bfXDg4XgZr2qwYphzfc7ur4s+gTq7b\r\n"
                    + "yYRg2fSTZdLjEJKfHomgh0IAJCkxw5kpVWS1f06FnXmKcNaZq8OoxC4fgSuVG+VM\r\n"
                    + "BzG50J6MmqBn4Xy2itkTRrfiRcde/4u9Kp1zkF02g+90DuS2shSfeHUEDmUWJTd+\r\n"
                    + "bH5a9qif0klPLw0tx0748mNQljXOtf5zXgwbKWo31GmvIn4tTiB74qmKmZoIERjk\r\n"
                    + "2kxEBrbluqRVUGHU/J+mAF32xuHtXWJJ44Ejtniv+XcDKxCU31z9QQ004W5RbdRn\r\n"
                    + "yxq0XlF3IDchCqS30ibEvxkWsuXw7+otUBqAgYXZSWT9AgMBAAE=\r\n"
                    + "-----END PUBLIC KEY-----"
            );
            return Lesen(pfad, inhalt, rsa);
        }

        try
        {
            rsa.ImportFromPem(File.ReadAllText(pubPfad));
        }
        catch (CryptographicException ex)
        {
            throw new InvalidOperationException(
                $"Der öffentliche Schlüssel {pubPfad} ist nicht lesbar (PEM erwartet): {ex.Message}",
                ex
            );
        }

        return Lesen(pfad, inhalt, rsa);
    }

    /// <summary>
    /// Verification and decoding are left to LicenceCodec.Read, and a ValidationException is
    /// rewrapped with the file path. The installation check against this machine's name runs only
    /// after a successful read.
    /// </summary>
    private static Licence Lesen(string pfad, string inhalt, RSA schluessel)
    {
        try
        {
            Licence licence = LicenceCodec.Read(inhalt, schluessel);
            IReadOnlyList<LicenceGrant> fremd = licence.FuerAndereInstallation(Installation());
            // When grants belong to another installation, only the first of them is named in the
            // message.
            return fremd.Count == 0
                ? licence
                : throw new InvalidOperationException(
                    $"Der Lizenzschlüssel ist für die Installation '{fremd[0].Installation}' "
                        + $"geschrieben; diese Installation heißt '{Installation()}'."
                );
        }
        catch (ValidationException ex)
        {
            throw new InvalidOperationException(
                $"Die Lizenzdatei {pfad} wurde abgewiesen: {ex.Message}",
                ex
            );
        }
    }

    private static Licence ReadSimple(string pfad, string inhalt)
    {
        string? edition;
        try
        {
            using JsonDocument dokument = JsonDocument.Parse(inhalt);
            // Edition stays null unless the root is an object whose edition property is a string.
            // A number or a missing property therefore ends in the "neither an edition nor grants"
            // error below.
            edition =
                dokument.RootElement.ValueKind == JsonValueKind.Object
                && dokument.RootElement.TryGetProperty(EditionProperty, out JsonElement wert)
                && wert.ValueKind == JsonValueKind.String
                    ? wert.GetString()
                    : null;
        }
        catch (JsonException ex)
        {
            throw new InvalidOperationException(
                $"Die Lizenzdatei {pfad} ist nicht lesbar: {ex.Message}",
                ex
            );
        }

        if (edition is null)
            throw new InvalidOperationException(
                $"Die Lizenzdatei {pfad} nennt weder eine Edition noch Zusagen. Erwartet: "
                    + $"{{ \"{EditionProperty}\": \"Solo\" }} oder ein signierter "
                    + "Lizenzschlüssel."
            );

        // For example, { "edition": "Solo" } gives one grant for that edition with
        // Licence.DefaultSeats and no validity or maintenance end, provided Editions.IsKnown
        // accepts the name. Otherwise the error message lists Editions.Ladder.
        return !Editions.IsKnown(edition)
            ? throw new InvalidOperationException(
                $"Die Lizenzdatei {pfad} nennt die unbekannte Edition '{edition}'. "
                    + $"Erlaubt: {string.Join(", ", Editions.Ladder)}."
            )
            : new Licence([new LicenceGrant(Edition: edition, Seats: Licence.DefaultSeats, ValidUntil: null, MaintenanceUntil: null)]);
    }

    /// <summary>
    /// The machine name is upper-cased with invariant rules, so the result does not vary with the
    /// current culture.
    /// </summary>
    private static string Installation() => Environment.MachineName.ToUpperInvariant();

    private static string Read(string pfad)
    {
        try
        {
            return File.ReadAllText(pfad);
        }
        catch (IOException ex)
        {
            throw new InvalidOperationException(
                $"Die Lizenzdatei {pfad} liess sich nicht lesen: {ex.Message}",
                ex
            );
        }
    }
}
