/*
 * Keeps a key file per folder. It is created with random content on the first read, and a later
 * read rejects it if its trimmed text is shorter than Length.
 */
using System.Security.Cryptography;

namespace Oblevan.Desktop.Data;

internal static class LocalIntegrityKey
{
    public const string FileName = "integrity.key";

    public const int Length = 48;

    public static string Pfad(string folder)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(folder);
        return Path.Combine(folder, FileName);
    }

    public static string Lesen(string folder)
    {
        string pfad = Pfad(folder);
        if (!File.Exists(pfad))
            File.WriteAllText(pfad, Erzeugen());

        string schluessel = File.ReadAllText(pfad).Trim();
        return schluessel.Length < Length
            ? throw new InvalidOperationException(
                $"Der Signaturschluessel in {pfad} ist beschaedigt (zu kurz)."
            )
            : schluessel;
    }

    /// <summary>
    /// 48 × 3 / 4 = 36 random bytes encode to exactly 48 Base64 characters with no padding, which
    /// matches the length Lesen demands.
    /// </summary>
    private static string Erzeugen() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(Length * 3 / 4));
}
