// Stand-in for QuestPDF (not served by the package registry): the base types PdfReportWriter uses.
namespace QuestPDF.Infrastructure;

using System.Globalization;

public enum LicenseType
{
    Community,
}

public enum Unit
{
    Centimetre,
}

/// <summary>An RGB colour.</summary>
public readonly record struct Color(byte Red, byte Green, byte Blue)
{
    /// <summary>Reads "#RRGGBB" (the leading '#' is optional).</summary>
    public static Color FromHex(string hex)
    {
        string ziffern = hex.TrimStart('#');
        if (ziffern.Length != 6)
            throw new ArgumentException($"Colour '{hex}' is not #RRGGBB.", nameof(hex));
        byte Teil(int stelle) => byte.Parse(ziffern.AsSpan(stelle, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        return new Color(Teil(0), Teil(2), Teil(4));
    }
}

/// <summary>Text style; fields left null inherit from the enclosing style.</summary>
public sealed record TextStyle
{
    internal float? Size { get; init; }
    internal Color? Colour { get; init; }
    internal bool? Bold { get; init; }

    public static TextStyle Default { get; } = new();

    /// <summary>This style over <paramref name="geerbt"/>.</summary>
    internal TextStyle Over(TextStyle geerbt) => new()
    {
        Size = Size ?? geerbt.Size,
        Colour = Colour ?? geerbt.Colour,
        Bold = Bold ?? geerbt.Bold,
    };
}

/// <summary>A place in the layout that takes decoration and one piece of content.</summary>
public interface IContainer
{
}

/// <summary>The document that takes pages.</summary>
public interface IDocumentContainer
{
    void Page(Action<QuestPDF.Fluent.PageDescriptor> handler);
}
