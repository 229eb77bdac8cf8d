using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Oblevan.Core.Entities;

namespace Oblevan.Desktop.ViewModels;

/// <summary>
/// Oblevan: Strasse + PLZ + Stadt + Geo je Workplace UND je Employee - ein gemeinsamer, wiederverwendbarer Unter-ViewModel.
///
/// Die Geo-Felder sind *Strings*, nicht Double: TextBox.TwoWay muesste sonst bei jedem Tastendruck
/// mit halb getippten Zahlen kaempfen. Geparst wird erst beim Uebernehmen, Tippen bleibt frei.
/// </summary>
public sealed partial class AddressViewModel : ObservableObject
{
    [ObservableProperty] private string? _street;
    [ObservableProperty] private string? _postalCode;
    [ObservableProperty] private string? _city;
    [ObservableProperty] private string? _latitude;
    [ObservableProperty] private string? _longitude;
    [ObservableProperty] private bool _showCoordinates;

    /// <summary>
    /// NULL ergibt leere Felder: eine Adresse ist keine Pflicht.
    /// </summary>
    public void Load(Address? address)
    {
        Street = address?.Street;
        PostalCode = address?.PostalCode;
        City = address?.City;
        Latitude = Zahlen.Schreib(address?.Latitude);
        Longitude = Zahlen.Schreib(address?.Longitude);
        // A null address, or one without coordinates, leaves the coordinate fields hidden.
        ShowCoordinates = address?.HasCoordinates ?? false;
    }

    /// <summary>
    /// Clearing goes through Load(null), so every field and the coordinate toggle reset the same
    /// way.
    /// </summary>
    public void Clear() => Load(null);

    /// <summary>
    /// Baut aus den Feldern ein Address-Objekt; die Koordinaten kommen ueber
    /// <see cref="LatitudeWert"/> und <see cref="LongitudeWert"/>.
    /// </summary>
    public Address ToAddress()
    {
        var address = new Address();
        // The coordinates come from the parsed values, not the raw text. Each call builds a new
        // Address.
        address.Set(Street, PostalCode, City, LatitudeWert, LongitudeWert);
        return address;
    }

    /// <summary>
    /// Parsed on every read, so the value always follows the current text.
    /// </summary>
    public double? LatitudeWert => Zahlen.Lies(Latitude);
    public double? LongitudeWert => Zahlen.Lies(Longitude);
}
