/*
 * Covers the company page: its fields and own holidays survive a restart, a statutory holiday of
 * the chosen region is refused as an own day, and the installation's signing key can be copied and
 * shown as a QR code.
 */
namespace Oblevan.Tests.Desktop;

using Oblevan.Desktop.ViewModels;

/// <summary>Die Seite Firma und der Signaturschluessel.</summary>
public class FirmaTests
{
    [Fact]
    public async Task Firma_mit_Feiertagen_wird_gespeichert_und_nach_dem_Neustart_gezeigt()
    {
        using var rechner = new Rechner();
        var firma = rechner.Geladen<CompanyViewModel>();
        firma.Name = "Malerbetrieb Meier & Sohn";
        firma.Address.Street = "Hauptstraße 12";
        firma.Address.PostalCode = "80331";
        firma.Address.City = "München";
        // Entered with a decimal comma; after the restart the page shows the value with a dot.
        firma.WeeklyHours = "38,5";
        firma.VacationDays = "28";
        // Choosing the region fills the statutory list, which then holds a holiday of that region.
        firma.Region = firma.Regionen.Single(land => land.Wert == "BY");
        Assert.Contains(firma.Statutory, tag => tag.Name == "Heilige Drei Könige");

        // Ein gesetzlicher Feiertag ist kein eigener Tag.
        firma.NewHolidayDay = new DateTimeOffset(new DateTime(2026, 12, 25));
        firma.NewHolidayName = "Weihnachten";
        firma.FeiertagHinzufuegenCommand.Execute(null);
        Assert.Contains("gesetzlicher Feiertag", firma.Error);
        Assert.Empty(firma.Holidays);

        firma.NewHolidayDay = new DateTimeOffset(new DateTime(2026, 12, 24));
        firma.NewHolidayName = "Heiligabend";
        firma.FeiertagHinzufuegenCommand.Execute(null);
        // The save also stores the own holiday added just before.
        await firma.SpeichernCommand.ExecuteAsync(null);
        Assert.False(firma.HasError, firma.Error);

        rechner.Neustart();
        var wieder = rechner.Geladen<CompanyViewModel>();
        Assert.Equal("Malerbetrieb Meier & Sohn", wieder.Name);
        Assert.Equal("Malerbetrieb Meier & Sohn", rechner.Fenster.Firma);
        Assert.Equal(("Hauptstraße 12", "80331", "München"), (wieder.Address.Street, wieder.Address.PostalCode, wieder.Address.City));
        Assert.Equal(("38.5", "28"), (wieder.WeeklyHours, wieder.VacationDays));
        Assert.Equal("BY", wieder.Region?.Wert);
        // Own holidays come back as the day in dd.MM.yyyy form and the name; statutory days are
        // not part of this list.
        Assert.Equal(["24.12.2026 Heiligabend"], wieder.Holidays.Select(tag => $"{tag.Tag} {tag.Name}"));
    }

    [Fact]
    public async Task Der_Signaturschluessel_geht_in_die_Zwischenablage_und_als_QR_Code()
    {
        using var rechner = new Rechner();
        var firma = rechner.Geladen<CompanyViewModel>();
        // The page shows the same key the host holds.
        Assert.Equal(rechner.Host.IntegrityKey, firma.Key);
        Assert.NotEmpty(firma.Key);

        await firma.KeyKopierenCommand.ExecuteAsync(null);
        // Rechner's clipboard records the copied text.
        Assert.Equal(firma.Key, rechner.Ablage.Text);
        Assert.True(firma.HasStatus);

        byte[] bild = firma.QrCode.ToArray();
        // The first four bytes match the start of the PNG signature, so the QR code comes out as a
        // PNG image.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, bild[..4]);
    }
}
