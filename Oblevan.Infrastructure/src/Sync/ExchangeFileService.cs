/*
 * Serialize wraps an ExchangePackage in a JSON envelope together with a signature that
 * IIntegrityService computes over package.Canonical(). Deserialize reverses this and returns the
 * package only after the signature verifies. Verification recomputes the canonical form from the
 * package just read, so Canonical() must give the same result after a JSON round trip, or every
 * read file will be rejected.
 */
namespace Oblevan.Infrastructure.Sync;

using System.Text.Json;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Interfaces;
using Oblevan.Core.Sync;

/// <summary>
/// Die Austauschdatei: das Paket mit der Signatur seiner festen Form, als JSON.
/// </summary>
public sealed class ExchangeFileService : IExchangeFileService
{
    private readonly IIntegrityService _integrity;

    public ExchangeFileService(IIntegrityService integrity)
    {
        ArgumentNullException.ThrowIfNull(integrity);
        _integrity = integrity;
    }

    /// <inheritdoc />
    public string Serialize(ExchangePackage package)
    {
        ArgumentNullException.ThrowIfNull(package);
        var envelope = new ExchangeEnvelope(package, _integrity.Sign(package.Canonical()));
        return JsonSerializer.Serialize(envelope, SyncJsonContext.Default.ExchangeEnvelope);
    }

    /// <summary>
    /// Liest die Datei zurueck. Eine unlesbare Datei und eine, deren Signatur nicht zur festen Form
    /// passt, werden abgewiesen.
    /// </summary>
    public ExchangePackage Deserialize(string content)
    {
        ExchangeEnvelope? envelope;
        try
        {
            // Blank input and malformed JSON both become null. They then fail with the same
            // not-an-exchange-file error as an envelope that lacks a package or a signature.
            envelope = string.IsNullOrWhiteSpace(content)
                ? null
                : JsonSerializer.Deserialize(content, SyncJsonContext.Default.ExchangeEnvelope);
        }
        catch (JsonException)
        {
            envelope = null;
        }

        if (envelope?.Package is null || string.IsNullOrWhiteSpace(envelope.Signature))
        {
            throw new ValidationException("file", "Die Datei ist keine Oblevan-Austauschdatei.");
        }

        // Changing any signed field after writing makes Verify fail here.
        if (!_integrity.Verify(envelope.Package.Canonical(), envelope.Signature))
        {
            throw new ValidationException("signature",
                "Die Signatur der Datei passt nicht: sie wurde veraendert oder mit einem anderen Schluessel geschrieben.");
        }

        return envelope.Package;
    }
}
