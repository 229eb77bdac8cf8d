/*
 * For each of the three decisions on a conflict, checks that the case leaves the open list, keeps
 * its reason and resolution, and which time the times page then shows.
 */
namespace Oblevan.Tests.Desktop;

using Oblevan.Desktop.ViewModels;

/// <summary>Die Seite Konflikte: jede Entscheidung, und was die Zeiten danach zeigen.</summary>
public class KonflikteTests
{
    /// <summary>
    /// Each row gives the button, the time shown afterwards and the stored resolution; discarding
    /// records no resolution.
    /// </summary>
    [Theory]
    [InlineData("HierGilt", "08:00", "ServerWins")]
    [InlineData("VomGeraet", "07:30", "ClientWins")]
    [InlineData("Verwerfen", "08:00", null)]
    public async Task Ein_Konflikt_wird_entschieden_und_verlaesst_die_offene_Liste(string knopf, string zeit, string? aufloesung)
    {
        using var rechner = new Rechner();
        var telefon = rechner.Telefon("PHONE-1");
        // Built from a local time and written with its offset, so the times page shows 08:00 in
        // local time.
        var kommen = rechner.Stempel("ClockIn", new DateTimeOffset(new DateTime(2026, 11, 2, 8, 0, 0)).ToString("O"));
        rechner.Einlesen(rechner.DateiVomTelefon(telefon, [kommen]));
        // The second file sends the same record half an hour earlier, which creates the conflict.
        rechner.Einlesen(rechner.DateiVomTelefon(telefon, [kommen with { EventTimestamp = kommen.EventTimestamp.AddMinutes(-30) }]));

        var seite = rechner.Geladen<ConflictsViewModel>();
        seite.Selected = Assert.Single(seite.Items);
        seite.Reason = "Mit Anna besprochen";
        var befehl = knopf switch
        {
            "HierGilt" => seite.HierGiltCommand,
            "VomGeraet" => seite.VomGeraetCommand,
            _ => seite.VerwerfenCommand,
        };
        await befehl.ExecuteAsync(null);
        Assert.False(seite.HasError, seite.Error);
        Assert.Empty(seite.Items);

        // Resolved cases appear only after asking for them and reloading.
        seite.IncludeResolved = true;
        await seite.LoadAsync();
        var erledigt = Assert.Single(seite.Items);
        Assert.Equal(("Mit Anna besprochen", aufloesung), (erledigt.Reason, erledigt.Resolution));

        var zeiten = rechner.Geladen<TimesViewModel>();
        zeiten.From = new DateTimeOffset(new DateTime(2026, 11, 1));
        zeiten.To = new DateTimeOffset(new DateTime(2026, 12, 1));
        await zeiten.AnzeigenCommand.ExecuteAsync(null);
        Assert.Equal(zeit, Assert.Single(zeiten.Rows).Time);
    }
}
