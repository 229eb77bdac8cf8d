using QRCoder;

namespace Oblevan.Desktop.Services;

/// <summary>
/// QR-Code als PNG.
/// </summary>
public static class QrBild
{
    /// <summary>Kante in Pixeln.</summary>
    public const int ZielKante = 520;

    /// <summary>Der Code als PNG.</summary>
    public static ReadOnlyMemory<byte> Erzeugen(string text, int zielKante = ZielKante)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(text);
        // The image edge must be at least 100 pixels.
        ArgumentOutOfRangeException.ThrowIfLessThan(zielKante, 100);

        using var generator = new QRCodeGenerator();

        // M: mittlere Fehlerkorrektur; die Symbolgroesse waehlt QRCoder selbst.
        using var vorlage = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.M, forceUtf8: false, utf8BOM: false, eciMode: QRCodeGenerator.EciMode.Default, requestedVersion: -1);
        // The image edge is the matrix size times this value, and the integer division rounds
        // down. A 29-module matrix gives 520 / 29 = 17, so the image is 493 px. Very large codes
        // still get at least 2 px per module and can exceed zielKante.
        var modul = Math.Max(2, zielKante / vorlage.ModuleMatrix.Count);

        var graphics = new PngByteQRCode(vorlage);
        return graphics.GetGraphic(modul);
    }
}
