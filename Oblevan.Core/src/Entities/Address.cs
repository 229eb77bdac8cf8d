namespace Oblevan.Core.Entities;

/// <summary>Die Anschrift als Wert; <see langword="null"/> heißt unbekannt, nicht leer.</summary>
public sealed class Address
{
    /// <summary>Setzt alle Teile neu; leere Eingaben werden zu <see langword="null"/>.</summary>
    public void Set(string? street, string? postalCode, string? city, double? latitude = null, double? longitude = null)
    {
        // Every part is overwritten, so leaving out the coordinates clears any stored ones.
        Street = Wert(street);
        PostalCode = Wert(postalCode);
        City = Wert(city);
        Latitude = latitude;
        Longitude = longitude;
    }

    public Address()
    {
    }

    public string? Street { get; private set; }

    public string? PostalCode { get; private set; }

    public string? City { get; private set; }

    /// <summary>Breitengrad.</summary>
    public double? Latitude { get; private set; }
    public double? Longitude { get; private set; }

    /// <summary>Ob Breite und Länge beide gesetzt sind.</summary>
    public bool HasCoordinates => Latitude is not null && Longitude is not null;

    public bool IsEmpty =>
        Street is null && PostalCode is null && City is null && Latitude is null && Longitude is null;

    /// <summary>„Straße, PLZ Ort" – für eine Zeile; leere Glieder bleiben weg.</summary>
    public string OneLine => string.Join(", ",
        new[] { Street, string.Join(' ', new[] { PostalCode, City }.Where(Teil)) }.Where(Teil));

    /// <summary>
    /// Blank parts are dropped before joining. With no street, OneLine gives just "PLZ Ort", with
    /// no leading comma.
    /// </summary>
    private static bool Teil(string? text) => !string.IsNullOrWhiteSpace(text);

    /// <summary>
    /// Blank input becomes null, so an address cleared with blanks reports IsEmpty.
    /// </summary>
    private static string? Wert(string? eingabe) =>
        string.IsNullOrWhiteSpace(eingabe) ? null : eingabe.Trim();
}
