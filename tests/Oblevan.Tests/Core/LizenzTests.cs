/*
 * Checks the licensing rules: which features each edition unlocks, which grants are in effect on a
 * given date, how seats are counted against active employees, and that a licence file written with
 * an RSA key reads back only when unchanged and read with the same key.
 */
namespace Oblevan.Tests.Core;

using System.Security.Cryptography;
using Oblevan.Core.Entities;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Licensing;

/// <summary>Editionen, Plaetze und die Lizenzdatei.</summary>
public class LizenzTests
{
    private static readonly DateTimeOffset Heute = DateTimeOffset.Parse("2026-06-01T00:00:00Z");

    [Fact]
    public void Editionen_bauen_aufeinander_auf()
    {
        Assert.True(EditionFeatures.HasFeature("Solo", "ExportCsv"));
        Assert.False(EditionFeatures.HasFeature("Solo", "AbsenceManagement"));
        Assert.True(EditionFeatures.HasFeature("Business", "AbsenceManagement"));
        // Feature names are matched case-sensitively, and an unknown edition unlocks nothing.
        Assert.Equal("Team", EditionFeatures.MinimumEdition("ExportPdf"));
        Assert.Null(EditionFeatures.MinimumEdition("exportpdf"));
        Assert.Contains("ExportExcel", (IReadOnlySet<string>)EditionFeatures.GainedBy("Solo", "Team"));
        Assert.Empty(EditionFeatures.FeaturesFor("Gold"));
    }

    [Fact]
    public void Die_wirksame_Zusage_gilt_mit_Nachfrist_und_die_hoehere_Edition_gewinnt()
    {
        // The results imply a grace period after each grant's third date of at least 20 and under
        // 40 days. On Heute only Team, 10 days past, holds. Twenty days earlier Business, then 20
        // days past, holds alongside Team: the higher edition wins and seats add to 5 + 3 = 8.
        // Thirty days later neither holds, and the licence falls back to Solo with one seat.
        var licence = new Licence(
        [
            new LicenceGrant("Team", 5, Heute.AddDays(-10), null),
            new LicenceGrant("Business", 3, Heute.AddDays(-40), null),
        ]);
        Assert.Equal("Team", licence.Edition(Heute));
        Assert.Equal(5, licence.Seats(Heute));
        Assert.Equal("Business", licence.Edition(Heute.AddDays(-20)));
        Assert.Equal(8, licence.Seats(Heute.AddDays(-20)));
        Assert.Equal("Solo", licence.Edition(Heute.AddDays(30)));
        Assert.Equal(1, licence.Seats(Heute.AddDays(30)));
        Assert.Equal("Solo", Licence.None.Edition(Heute));
    }

    [Fact]
    public void Plaetze_zaehlen_nur_aktive_Mitarbeiter()
    {
        var firma = Guid.NewGuid();
        var inhaber = Employee.Create(firma, "Inhaberin", "Owner");
        var solo = Licence.None;

        // The single active owner already fills every place Licence.None offers; after
        // deactivation nobody is counted, so there is room again.
        var fehler = Assert.Throws<ValidationException>(() => SeatRules.EnsureRoom(solo, [inhaber], Heute));
        Assert.Contains("alle sind belegt", fehler.Message);

        inhaber.Deactivate();
        SeatRules.EnsureRoom(solo, [inhaber], Heute);
        Assert.Equal(0, SeatRules.Belegt([inhaber]));
        // A Team grant with no seat count accepts two new employees.
        SeatRules.EnsureRoom(new Licence([new LicenceGrant("Team", null, null, null)]),
            [Employee.Create(firma, "Ben"), Employee.Create(firma, "Cem")], Heute);
    }

    [Fact]
    public void Die_Lizenzdatei_liest_zurueck_was_geschrieben_wurde_und_verweigert_Aenderungen()
    {
        using RSA schluessel = RSA.Create(2048);
        var licence = new Licence(
        [
            new LicenceGrant("Team", null, Heute.AddYears(1), Heute.AddMonths(6), "PC-1"),
            new LicenceGrant("Solo", 2, null, null),
        ]);

        // The fingerprint and both the null and the set seat counts survive writing with the key
        // and reading back.
        string datei = LicenceCodec.Write(licence, schluessel);
        Licence gelesen = LicenceCodec.Read(datei, schluessel);
        Assert.Equal(LicenceCodec.Fingerprint(licence), LicenceCodec.Fingerprint(gelesen));
        Assert.Null(gelesen.Grants[0].Seats);
        Assert.Equal(2, gelesen.Grants[1].Seats);

        // Changing the edition text, blanking the sixth quote-delimited piece of the file, or
        // reading with another key each makes Read throw.
        Assert.Throws<ValidationException>(() => LicenceCodec.Read(datei.Replace("\"Solo\"", "\"Business\""), schluessel));
        string ohneSignatur = datei.Replace(datei.Split('"')[5], "");
        Assert.Throws<ValidationException>(() => LicenceCodec.Read(ohneSignatur, schluessel));
        using RSA fremd = RSA.Create(2048);
        Assert.Throws<ValidationException>(() => LicenceCodec.Read(datei, fremd));
    }
}
