/*
 * Drives the absences page in the Team edition from end to end: two vacation requests arrive in a
 * phone file and are approved and rejected from the page, then a sickness is entered directly and
 * two invalid entries are refused. All steps share one page instance and build on each other, so
 * each later check depends on the decisions and entries before it.
 */
namespace Oblevan.Tests.Desktop;

using Oblevan.Core.Sync;
using Oblevan.Desktop.ViewModels;

/// <summary>Die Seite Abwesenheiten, erreicht hinter der Lizenz (Team ueber UseEdition).</summary>
public class AbwesenheitenTests
{
    [Fact]
    public async Task Erfassen_Genehmigen_Ablehnen_und_Ueberschneidung_und_verkehrter_Zeitraum_abgewiesen()
    {
        using var rechner = new Rechner();
        var telefon = rechner.Telefon("PHONE-1");
        // Builds a submitted vacation request for the owner within one month from a first and a
        // last day number, with a fresh id on each call.
        ExchangeAbsence Antrag(int erster, int letzter) => new(Guid.NewGuid(), rechner.InhaberId, "vacation",
            new DateOnly(2026, 8, erster), new DateOnly(2026, 8, letzter), "aus der App", "submitted", null, null,
            DateTimeOffset.Parse("2026-07-01T08:00:00Z"));
        rechner.Einlesen(rechner.DateiVomTelefon(telefon, [], [Antrag(3, 7), Antrag(17, 21)]));

        // Passing "Team" unlocks the page, which a plain setup in the Solo edition keeps locked.
        var seite = rechner.Geladen<AbsencesViewModel>("Team");
        Assert.False(seite.IsLocked);
        Assert.Equal(2, seite.Rows.Count);
        Assert.All(seite.Rows, zeile => Assert.True(zeile.IsOpen));

        seite.Selected = seite.Rows.Single(zeile => zeile.From == "03.08.2026");
        Assert.True(seite.CanDecide);
        await seite.GenehmigenCommand.ExecuteAsync(null);
        Assert.Equal("Genehmigt.", seite.Status);
        seite.Selected = seite.Rows.Single(zeile => zeile.From == "17.08.2026");
        await seite.AblehnenCommand.ExecuteAsync(null);
        Assert.Equal("Abgelehnt.", seite.Status);
        Assert.DoesNotContain(seite.Rows, zeile => zeile.IsOpen);

        seite.NewEmployee = seite.Employees.Single();
        seite.SelectedKind = seite.Kinds.Single(art => art.Kind == "sickness");
        // The span runs Monday to Sunday, so the row is expected to count 7 inclusive calendar
        // days and 5 working days.
        seite.NewFirstDay = new DateTimeOffset(new DateTime(2026, 11, 16));
        seite.NewLastDay = new DateTimeOffset(new DateTime(2026, 11, 22));
        await seite.ErfassenCommand.ExecuteAsync(null);
        Assert.False(seite.HasError, seite.Error);
        AbsenceRow krank = seite.Rows.Single(zeile => zeile.From == "16.11.2026");
        Assert.Equal(("7 Tage", "5 Arbeitstage", "Anna Meier"), (krank.Days, krank.WorkingDays, krank.Employee));

        // Shares its first three days with the last three of the sickness just entered for the
        // same person.
        seite.NewFirstDay = new DateTimeOffset(new DateTime(2026, 11, 20));
        seite.NewLastDay = new DateTimeOffset(new DateTime(2026, 11, 24));
        await seite.ErfassenCommand.ExecuteAsync(null);
        Assert.StartsWith("Der Zeitraum überschneidet sich", seite.Error);

        seite.NewFirstDay = new DateTimeOffset(new DateTime(2026, 12, 10));
        seite.NewLastDay = new DateTimeOffset(new DateTime(2026, 12, 9));
        await seite.ErfassenCommand.ExecuteAsync(null);
        Assert.Equal("Das Ende darf nicht vor dem Beginn liegen.", seite.Error);
        // The two imported requests plus the sickness; neither refused entry added a row.
        Assert.Equal(3, seite.Rows.Count);
    }
}
