/*
 * Checks the main window as a whole: the setup page a fresh folder shows first, the pages and
 * overview it shows once a company exists, and how a page locked by the edition behaves. Each test
 * runs on its own temporary installation through Rechner.
 */
namespace Oblevan.Tests.Desktop;

using Oblevan.Core.Interfaces;
using Oblevan.Desktop.ViewModels;
using Microsoft.Extensions.DependencyInjection;

/// <summary>Das Fenster: Einrichtung, Uebersicht und gesperrte Seiten.</summary>
public class FensterTests
{
    [Fact]
    public async Task Die_Einrichtung_bringt_die_Arbeitsseiten_und_verweigert_einen_leeren_Namen()
    {
        // Without setup the window offers only the setup page.
        using var rechner = new Rechner(einrichten: false);
        var einrichtung = Assert.IsType<SetupViewModel>(Assert.Single(rechner.Fenster.Pages));

        einrichtung.OwnerName = "Anna Meier";
        // The company name is still empty, so creation fails and setup stays required.
        await einrichtung.AnlegenCommand.ExecuteAsync(null);
        Assert.True(einrichtung.HasError);
        Assert.True(rechner.Host.SetupRequired);
        Assert.Single(rechner.Fenster.Pages);

        einrichtung.CompanyName = "Malerbetrieb Meier";
        await einrichtung.AnlegenCommand.ExecuteAsync(null);
        Assert.Equal("Malerbetrieb Meier", rechner.Fenster.Firma);
        // The nine working pages replace the setup page, and the window opens on the overview.
        Assert.Equal(9, rechner.Fenster.Pages.Count);
        Assert.IsType<OverviewViewModel>(rechner.Fenster.Current);
        Assert.Equal(["Übersicht", "Zeiten", "Abwesenheiten", "Firma", "Mitarbeiter", "Kunden", "Projekte", "Geräte", "Konflikte"],
            rechner.Fenster.Pages.Select(seite => seite.Title));
        // In the default edition only the absences page carries a lock.
        Assert.Equal(["Abwesenheiten"], rechner.Fenster.Pages.Where(seite => seite.IsLocked).Select(seite => seite.Title));

        // Nach einem Neustart steht die Firma und die Einrichtung kommt nicht wieder.
        rechner.Neustart();
        Assert.Equal(9, rechner.Fenster.Pages.Count);
    }

    [Fact]
    public void Die_Uebersicht_zaehlt_Stammdaten_Geraet_und_offene_Konflikte()
    {
        using var rechner = new Rechner();
        var telefon = rechner.Telefon("PHONE-1");
        var kommen = rechner.Stempel("ClockIn", "2026-11-02T07:00:00Z");
        rechner.Einlesen(rechner.DateiVomTelefon(telefon, [kommen]));
        // The same record id again, half an hour earlier, so the second import leaves one open
        // conflict instead of a second stamp.
        rechner.Einlesen(rechner.DateiVomTelefon(telefon, [kommen with { EventTimestamp = kommen.EventTimestamp.AddMinutes(-30) }]));

        var uebersicht = rechner.Geladen<OverviewViewModel>();
        Assert.Equal("Malerbetrieb Meier", uebersicht.CompanyName);
        Assert.Equal("1", uebersicht.EmployeeSummary);
        Assert.Equal("0", uebersicht.CustomerSummary);
        // The device label is its name followed by its key in brackets.
        Assert.StartsWith("Telefon PHONE-1 (PHONE-1)", uebersicht.Device);
        Assert.Equal("ein offener Fall", uebersicht.OpenConflicts);
    }

    [Fact]
    public async Task Eine_gesperrte_Seite_verweigert_ihre_Arbeit_in_Solo()
    {
        using var rechner = new Rechner();
        var abwesenheiten = rechner.Geladen<AbsencesViewModel>();
        Assert.True(abwesenheiten.IsLocked);
        Assert.Equal("ab Team", abwesenheiten.LockedBadge);

        rechner.Fenster.Current = abwesenheiten;
        // Selecting a locked page switches the window to its lock view under that page's title.
        Assert.True(rechner.Fenster.CurrentIsLocked);
        Assert.Equal("Abwesenheiten", rechner.Fenster.LockTitle);

        abwesenheiten.NewEmployee = new FilterOption(rechner.InhaberId, "Anna Meier");
        // The command refuses while locked: the error is the page's lock message, and a fresh
        // service scope finds no stored absence.
        await abwesenheiten.ErfassenCommand.ExecuteAsync(null);
        Assert.Equal(abwesenheiten.LockedMessage, abwesenheiten.Error);
        Assert.Empty(rechner.Dienste(d => d.GetRequiredService<IAbsenceStore>().ListAsync()));
    }
}
