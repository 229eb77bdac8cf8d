using Oblevan.Core.Exceptions;

namespace Oblevan.Infrastructure.Persistence.Portal;

/// <summary>
/// Ein Stand der App, den man aus dem Portal herunterladen kann.
/// </summary>
public sealed class PortalRelease
{
    /// <summary>
    /// Die Obergrenze des Versionshinweises.
    /// </summary>
    public const int MaximumNotesLength = 500;

    /// <summary>
    /// Die Laenge einer hexadezimalen SHA-256-Summe.
    /// </summary>
    public const int Sha256Length = 64;

    /// <summary>
    /// Die Versionsnummer, zum Beispiel <c>0.1.0</c>.
    /// </summary>
    public string Version { get; private set; } = string.Empty;

    /// <summary>
    /// <b>Nur der Dateiname</b>, kein Pfad - siehe <see cref="Create"/>.
    /// </summary>
    public string FileName { get; private set; } = string.Empty;

    /// <summary>
    /// Die hexadezimale SHA-256-Summe der ausgelieferten Datei, in Kleinbuchstaben.
    /// </summary>
    public string Sha256 { get; private set; } = string.Empty;

    /// <summary>
    /// Parameterless constructor for EF Core; it bypasses the checks in Create.
    /// </summary>
    private PortalRelease()
    {
    }

    private PortalRelease(
        Guid id,
        string version,
        string fileName,
        long size,
        string sha256,
        string? notes,
        DateTimeOffset publishedAt)
    {
        Id = id;
        Version = version;
        FileName = fileName;
        Size = size;
        Sha256 = sha256;
        Notes = notes;
        PublishedAt = publishedAt;
    }

    public Guid Id { get; private set; }

    /// <summary>
    /// Die Groesse der <b>ganzen Datei</b> in Bytes.
    /// </summary>
    public long Size { get; private set; }

    /// <summary>
    /// Ein kurzer, optionaler Versionshinweis für den Download.
    /// </summary>
    public string? Notes { get; private set; }

    /// <summary>
    /// Der Zeitpunkt der Veröffentlichung.
    /// </summary>
    public DateTimeOffset PublishedAt { get; private set; }

    /// <param name="version">Die Versionsnummer - muss sich als <see cref="System.Version"/> lesen lassen.</param>
    /// <param name="fileName"><b>Nur der Dateiname</b> (kein Pfad) - abgelehnt werden <c>/</c>, <c>\</c>
    /// und <c>..</c>.</param>
    /// <param name="sha256">Genau 64 hexadezimale Stellen (SHA-256-Summe der Datei).</param>
    /// <param name="id">Eine vorgegebene Kennung; fehlt sie, wird eine frische erzeugt.</param>
    public static PortalRelease Create(
        string version,
        string fileName,
        long size,
        string sha256,
        string? notes,
        DateTimeOffset publishedAt,
        Guid? id = default)
    {
        var normalizedVersion = version?.Trim() ?? string.Empty;
        // Version.TryParse needs two to four numeric parts, so "0.1.0" and " 1.2 " pass while "1"
        // and "v1.0" fail. A null version also ends here, as a ValidationException.
        if (!System.Version.TryParse(normalizedVersion, out _))
        {
            throw new ValidationException(
                nameof(version),
                $"Die Fassung '{version}' ist unbrauchbar. Erwartet wird eine Nummer wie 0.1.0.");
        }

        var normalizedFile = fileName?.Trim();
        // Any slash, backslash or ".." is rejected, even inside a name such as "app..apk", so the
        // stored name cannot point outside the delivery folder.
        if (string.IsNullOrEmpty(normalizedFile)
            || normalizedFile.Contains('/')
            || normalizedFile.Contains('\\')
            || normalizedFile.Contains(".."))
        {
            throw new ValidationException(
                nameof(fileName),
                $"Der Dateiname '{fileName}' ist unbrauchbar. Erwartet wird ein reiner Dateiname ohne Pfadanteile - die Datei liegt im Auslieferordner.");
        }

        // Zero is rejected as well as negative sizes.
        if (size <= 0)
        {
            throw new ValidationException(
                nameof(size),
                "Die Groesse muss groesser als null sein - eine leere Datei ist kein Download.");
        }

        // Trimming and lowercasing come first, so an uppercase checksum with surrounding spaces
        // passes and is stored in lowercase.
        var normalizedSha256 = sha256?.Trim().ToLowerInvariant();
        if (normalizedSha256 is null
            || normalizedSha256.Length != Sha256Length
            || !normalizedSha256.All(Uri.IsHexDigit))
        {
            throw new ValidationException(
                nameof(sha256),
                $"Die Pruefsumme '{sha256}' ist keine SHA-256-Summe (64 Hex-Zeichen).");
        }

        var normalizedNotes = notes?.Trim();
        // Notes longer than 500 characters are cut to that length rather than rejected.
        if (normalizedNotes is not null && normalizedNotes.Length > MaximumNotesLength)
        {
            normalizedNotes = normalizedNotes[..MaximumNotesLength];
        }

        // Notes that are empty after trimming become null. A supplied id is used as is, including
        // Guid.Empty.
        return new PortalRelease(
            id ?? Guid.NewGuid(),
            normalizedVersion,
            normalizedFile,
            size,
            normalizedSha256,
            string.IsNullOrEmpty(normalizedNotes) ? null : normalizedNotes,
            publishedAt);
    }
}
