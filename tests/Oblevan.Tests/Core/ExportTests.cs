/*
 * Feeds fixed export rows and time records through TimeExportWriter and TimeReportBuilder with the
 * Berlin time zone, then checks the text, file name and totals they produce. The Kontext helper
 * fixes the company name, creation time and zone, so only the query period varies between cases.
 * Local times in the output are one hour ahead of the UTC inputs, because every event lies in
 * March before the switch to summer time.
 */
namespace Oblevan.Tests.Core;

using System.Text.Json;
using Oblevan.Core.Entities;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Export;
using Oblevan.Core.Services;

/// <summary>CSV, JSON und der Zeitbericht.</summary>
public class ExportTests
{
    private static readonly TimeZoneInfo Berlin = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");

    private static TimeExportContext Kontext(TimeRecordQuery query) =>
        new("Muster GmbH", query, DateTimeOffset.Parse("2026-04-01T06:00:00Z"), Berlin);

    [Fact]
    public void Csv_und_Json_schreiben_die_Zeilen_mit_Ortszeit_und_Kopf()
    {
        var projekt = Guid.NewGuid();
        TimeExportRow[] zeilen =
        [
            new(Guid.NewGuid(), DateTimeOffset.Parse("2026-03-02T07:00:00Z"), Guid.NewGuid(), "Anna", projekt, "Bau; Nord",
                "ClockIn", "mobile_app", "sagt \"hallo\"", "Synced", 1),
            new(Guid.NewGuid(), DateTimeOffset.Parse("2026-03-02T15:00:00Z"), Guid.NewGuid(), "Anna", null, null,
                "ClockOut", "mobile_app", "=1+2", "Synced", 1),
        ];
        // Der Maerz in Berlin: von Mitternacht am 1. bis Mitternacht am 1. April.
        var kontext = Kontext(new TimeRecordQuery(DateTimeOffset.Parse("2026-02-28T23:00:00Z"), DateTimeOffset.Parse("2026-03-31T22:00:00Z")));

        // The query bounds 28 Feb 23:00 UTC and 31 March 22:00 UTC are both midnight in Berlin;
        // the end is UTC+2 because summer time has begun by then.
        TimeExportFile csv = TimeExportWriter.Write(zeilen, "Csv", kontext);
        // The text begins with a byte-order mark and separates lines with CRLF, so the mark is
        // trimmed and the text is split on CRLF before comparing.
        string[] csvZeilen = csv.Text.TrimStart('\uFEFF').Split("\r\n");
        Assert.Equal("Datum;Uhrzeit;Mitarbeiter;Projekt;Art;Herkunft;Notiz;Abgleich", csvZeilen[0]);
        // 07:00 UTC shows as 08:00 local. A field holding the separator is quoted, and its inner
        // quotes are doubled. The row's ids and trailing version number are not written.
        Assert.Equal("02.03.2026;08:00:00;Anna;\"Bau; Nord\";ClockIn;mobile_app;\"sagt \"\"hallo\"\"\";Synced", csvZeilen[1]);
        // Eine Notiz, die eine Tabellenkalkulation als Formel liest, bleibt Text.
        Assert.Equal("02.03.2026;16:00:00;Anna;;ClockOut;mobile_app;'=1+2;Synced", csvZeilen[2]);
        // The name uses the local first and last day, 1 to 31 March, because the query end is
        // exclusive.
        Assert.Equal("oblevan-zeiten-2026-03-01-2026-03-31.csv", csv.FileName);

        using JsonDocument json = JsonDocument.Parse(TimeExportWriter.Write(zeilen, "Json", kontext).Text);
        Assert.Equal("oblevan-times", json.RootElement.GetProperty("format").GetString());
        Assert.Equal(2, json.RootElement.GetProperty("recordCount").GetInt32());
        JsonElement satz = json.RootElement.GetProperty("records")[0];
        // JSON keeps the UTC instant in round-trip form, unlike the Berlin local time in the CSV.
        Assert.Equal("2026-03-02T07:00:00.0000000+00:00", satz.GetProperty("eventTimestamp").GetString());
        Assert.Equal(projekt, satz.GetProperty("projectId").GetGuid());

        // Format names must match exactly: this writer does not handle "Pdf", and lower-case "csv"
        // is rejected.
        Assert.Throws<ValidationException>(() => TimeExportWriter.Write(zeilen, "Pdf", kontext));
        Assert.Throws<ValidationException>(() => TimeExportWriter.Write(zeilen, "csv", kontext));
    }

    [Fact]
    public void Der_Bericht_summiert_je_Person_mit_Soll_und_Saldo()
    {
        var firma = Guid.NewGuid();
        var anna = Employee.Create(firma, "Anna");
        // The personal 20 weekly hours replace the 40 from WorkRules, while the null second
        // argument leaves WorkRules' 30 vacation days in effect.
        anna.SetWorkRules(20m, null);
        TimeRecord Ereignis(string art, string zeit) => TimeRecord.Create(firma, anna.Id, art, DateTimeOffset.Parse(zeit));
        TimeRecord[] zeiten =
        [
            Ereignis("ClockIn", "2026-03-02T07:00:00Z"),
            Ereignis("BreakStart", "2026-03-02T10:00:00Z"),
            Ereignis("BreakEnd", "2026-03-02T10:30:00Z"),
            Ereignis("ClockOut", "2026-03-02T12:00:00Z"),
        ];
        // Montag bis Freitag, 2. bis 6. Maerz: 5 Arbeitstage, bei 20 Wochenstunden 20 Stunden Soll.
        var kontext = Kontext(new TimeRecordQuery(DateTimeOffset.Parse("2026-03-01T23:00:00Z"), DateTimeOffset.Parse("2026-03-06T23:00:00Z")));

        // Berlin midnight on 2 March to midnight on 7 March, end exclusive, is Monday to Friday: 5
        // days at 20 / 5 = 4 h make a 20 h target. 07:00 to 12:00 minus the 30 min break is 4.5 h
        // net, so the balance is 4.5 − 20 = −15.5 h.
        TimeReport bericht = TimeReportBuilder.Build(zeiten, new Dictionary<Guid, Employee> { [anna.Id] = anna },
            new Dictionary<Guid, string>(), WorkRules.From(40m, 30m), WorkCalendar.OhneFeiertage, kontext);

        TimeReportEmployee summe = Assert.Single(bericht.Employees);
        Assert.Equal(20m, summe.WeeklyHours);
        Assert.Equal(30m, summe.VacationDays);
        Assert.Equal(TimeSpan.FromHours(20), summe.Target);
        Assert.Equal(TimeSpan.FromHours(4.5), summe.Net);
        Assert.Equal(TimeSpan.FromHours(-15.5), summe.Balance);
        Assert.Equal(TimeSpan.FromHours(-15.5), bericht.TotalBalance);
        Assert.Equal("02.03.2026", bericht.Rows[0].Day);
        Assert.Equal("08:00", bericht.Rows[0].Time);
        // The record has no project, so the report shows a dash.
        Assert.Equal("–", bericht.Rows[0].Project);
        Assert.Equal("02.03.2026 bis 06.03.2026", bericht.Period);

        // With an unbounded query no target total is computed, and a record whose person is
        // missing from the dictionary is listed as "unbekannt".
        TimeReport offen = TimeReportBuilder.Build(zeiten, new Dictionary<Guid, Employee>(), new Dictionary<Guid, string>(),
            WorkRules.From(40m, 30m), WorkCalendar.OhneFeiertage, Kontext(new TimeRecordQuery()));
        Assert.Null(offen.TotalTarget);
        Assert.Equal("unbekannt", offen.Employees[0].Name);
    }
}
