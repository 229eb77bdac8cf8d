/*
 * Runs SyncEngine.Apply against a list of existing records and a batch of incoming entries, then
 * checks the counts and conflict kinds in the returned SyncOutcome. Each run builds a fresh
 * device, HMAC checksum service and SyncContext through Abgleich. State carries from one run to
 * the next only when a test passes the accepted records back in as the existing list. All entries
 * share one person and one sync time unless a test overrides them.
 */
namespace Oblevan.Tests.Core;

using System.Text;
using Oblevan.Core.Entities;
using Oblevan.Core.Sync;
using Oblevan.Infrastructure.Security;

/// <summary>Was der Abgleich mit einem eingehenden Eintrag macht.</summary>
public class AbgleichTests
{
    private static readonly Guid Firma = Guid.NewGuid();
    private static readonly Guid Person = Guid.NewGuid();
    private static readonly DateTimeOffset Jetzt = DateTimeOffset.Parse("2026-03-02T18:00:00Z");

    /// <summary>
    /// Defaults to the one person the context knows and to a new id, so two calls give two distinct
    /// entries; reusing a returned value is how a test resends the same entry.
    /// </summary>
    private static IncomingTimeRecord Eintrag(string art, string zeit, Guid? id = null, Guid? person = null) =>
        new(id ?? Guid.NewGuid(), person ?? Person, art, DateTimeOffset.Parse(zeit), "mobile_app", null, null, 0, null, Jetzt);

    /// <summary>
    /// The context lists only Person as known and uses Jetzt as the sync time, which is what the
    /// Future case is measured against.
    /// </summary>
    private static SyncOutcome Abgleich(IReadOnlyList<TimeRecord> bestand, params IncomingTimeRecord[] eingang)
    {
        Device geraet = Device.Create(Firma, "ABC-123", "Telefon", "android", DateTimeOffset.Parse("2026-03-01T00:00:00Z"));
        var pruefsumme = new HmacIntegrityService(Encoding.UTF8.GetBytes(Infrastructure.Betrieb.Schluessel));
        return new SyncEngine(pruefsumme).Apply(new SyncContext(geraet, bestand, [Person], [], Jetzt), eingang);
    }

    [Fact]
    public void Ein_Arbeitstag_wird_uebernommen_und_eine_Wiederholung_ist_bekannt()
    {
        var kommen = Eintrag("ClockIn", "2026-03-02T08:00:00Z");
        SyncOutcome erst = Abgleich([], kommen, Eintrag("ClockOut", "2026-03-02T16:00:00Z"));
        Assert.Equal(2, erst.AcceptedCount);
        Assert.All(erst.AcceptedRecords, r => Assert.Equal(1, r.Version));
        Assert.All(erst.AcceptedRecords, r => Assert.False(string.IsNullOrEmpty(r.Checksum)));

        // Passing the accepted records back as the existing list and resending the same clock-in
        // counts as already known, not as a second acceptance.
        SyncOutcome wieder = Abgleich(erst.AcceptedRecords, kommen);
        Assert.Equal(1, wieder.AlreadyKnownCount);

        // Dieselbe Kennung mit anderem Inhalt ist ein Versionskonflikt.
        SyncOutcome geaendert = Abgleich(erst.AcceptedRecords, kommen with { EventTimestamp = kommen.EventTimestamp.AddMinutes(5) });
        Assert.Equal("Version", Assert.Single(geaendert.Conflicts).Kind);
    }

    [Fact]
    public void Unbekannte_Person_Art_oder_falsche_Pruefsumme_werden_abgelehnt()
    {
        // Each entry fails a different check: a person outside the context, a kind the engine does
        // not know, and a checksum that does not match.
        var fremd = Eintrag("ClockIn", "2026-03-02T08:00:00Z", person: Guid.NewGuid());
        var unbekannt = Eintrag("Kaffee", "2026-03-02T08:00:00Z");
        var manipuliert = Eintrag("ClockIn", "2026-03-02T08:00:00Z") with { Checksum = "falsch" };
        SyncOutcome ergebnis = Abgleich([], fremd, unbekannt, manipuliert);
        Assert.Equal(3, ergebnis.RejectedCount);
    }

    /// <summary>
    /// Future: clock-out at 18:06 is six minutes after Jetzt. Ownership: both events fall before
    /// the date given to Device.Create. Order: clock-out at 07:00 comes before clock-in at 08:00.
    /// Duration: 1 March 08:00 to 2 March 08:01 spans 24 h 1 min.
    /// </summary>
    [Theory]
    [InlineData("Future", "2026-03-02T17:00:00Z", "2026-03-02T18:06:00Z")]
    [InlineData("Ownership", "2026-02-27T08:00:00Z", "2026-02-27T12:00:00Z")]
    [InlineData("Order", "2026-03-02T08:00:00Z", "2026-03-02T07:00:00Z")]
    [InlineData("Duration", "2026-03-01T08:00:00Z", "2026-03-02T08:01:00Z")]
    public void Unplausible_Zeiten_werden_zu_Konflikten(string art, string kommen, string gehen)
    {
        SyncOutcome ergebnis = Abgleich([], Eintrag("ClockIn", kommen), Eintrag("ClockOut", gehen));
        Assert.Contains(ergebnis.Conflicts, k => k.Kind == art);
    }

    [Fact]
    public void Die_feste_Form_haelt_Trenner_im_Text_auseinander()
    {
        ExchangePackage Paket(string name, string? email) => new(ExchangePackage.CurrentFormatVersion, "to_device", Firma, "PHONE-1",
            "Meier", Jetzt, ExchangePeriod.None, [new ExchangeEmployee(Person, name, email, "Member", true)], [], [], [],
            new ExchangeSummary(1, 0, 0, 0, 0), []);
        // Joining name and email with a bare '|' would give "Anna|a@b|" for both packages, so
        // distinct canonical forms show that the fields stay apart.
        Assert.NotEqual(Paket("Anna|a@b", null).Canonical(), Paket("Anna", "a@b|").Canonical());
    }

    [Fact]
    public void Ein_Zeitraum_der_einen_gebuchten_schneidet_ist_ein_Konflikt()
    {
        SyncOutcome erst = Abgleich([], Eintrag("ClockIn", "2026-03-02T08:00:00Z"), Eintrag("ClockOut", "2026-03-02T12:00:00Z"));
        // The second pair, 11:00 to 13:00, overlaps the stored 08:00 to 12:00 by one hour.
        SyncOutcome zweit = Abgleich(erst.AcceptedRecords,
            Eintrag("ClockIn", "2026-03-02T11:00:00Z"), Eintrag("ClockOut", "2026-03-02T13:00:00Z"));
        Assert.Contains(zweit.Conflicts, k => k.Kind == "Overlap");
    }
}
