namespace Oblevan.Desktop.Views.Converters;

using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using System;
using System.Globalization;
using System.IO;

/// <summary>
///     Macht ein PNG, das als Byte-Folge (<see cref="ReadOnlyMemory{T}" />) vorliegt, zu einem
///     <see cref="Bitmap" /> fuer die Anzeige. Leere oder fremde Werte ergeben kein Bild.
/// </summary>
public sealed class PngBildConverter : IValueConverter {
    public object Convert(
        object? value,
        Type targetType,
        object? parameter,
        CultureInfo culture) {
        // ReadOnlyMemory<byte> ist ein struct - also nicht mit "as" + Nullable-Pruefung testen (der Compiler
        // warnt sonst), sondern per "is" mit einem Muster, das alle leeren Faelle abfaengt.
        if (value is not ReadOnlyMemory<byte> png || png.Length == 0) {
            return null;
        }

        using Stream stream = new MemoryStream(png.ToArray());
        // ToArray copies the bytes into a new array. The using disposes the stream as soon as the
        // constructor returns, so Bitmap must finish reading it inside the constructor.
        return new Bitmap(stream);
    }

    /// <summary>
    /// This converter only works one way. A TwoWay binding that writes back will throw here.
    /// </summary>
    public object ConvertBack(
        object? value,
        Type targetType,
        object? parameter,
        CultureInfo culture) {
        // Ein Bild wird nur angezeigt - eine Rueckwandlung gibt es nicht.
        throw new NotSupportedException("Das Bild wird nur angezeigt.");
    }
}
