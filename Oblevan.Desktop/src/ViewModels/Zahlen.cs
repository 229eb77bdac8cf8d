using System.Globalization;

namespace Oblevan.Desktop.ViewModels;

// Zahlen kulturunabhaengig lesen und schreiben: ein Dezimalkomma wird wie ein Punkt
// gelesen, geschrieben wird immer mit Punkt. Eine Zahl, die sich nicht lesen laesst,
// ist «leer» (null), nicht «0».
internal static class Zahlen
{
    /// <summary>
    /// A comma is turned into a point, so "1,5" reads as 1.5. Thousands separators are not allowed,
    /// so "1.000,5" becomes "1.000.5" and reads as null.
    /// </summary>
    public static double? Lies(string? text) =>
        double.TryParse(text?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var wert)
            ? wert
            : null;

    public static string? Schreib(double? wert) =>
        wert?.ToString(CultureInfo.InvariantCulture);

    public static decimal? LiesDezimal(string? text) =>
        decimal.TryParse(text?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var wert)
            ? wert
            : null;

    /// <summary>
    /// Keeps at most four decimals and drops trailing zeros: 2.50000 is written as "2.5" and
    /// 1.23456 as "1.2346".
    /// </summary>
    public static string? SchreibDezimal(decimal? wert) =>
        wert?.ToString("0.####", CultureInfo.InvariantCulture);
}
