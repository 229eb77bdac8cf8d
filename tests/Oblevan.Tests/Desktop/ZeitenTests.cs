/*
 * Tests the times page view model against data imported from a phone. The constructor creates one
 * project through a service scope and then imports six stamps from a phone file. Every test gets
 * its view model from Zeiten, which fixes the range to November 2026. The first test checks the
 * rows, the per-person sums, the range text, the project filter and the period commands. The
 * second test checks which export formats each edition offers and reads back each written file.
 */
namespace Oblevan.Tests.Desktop;

using Microsoft.Extensions.DependencyInjection;
using Oblevan.Core.Entities;
using Oblevan.Core.Interfaces;
using Oblevan.Desktop.ViewModels;

/// <summary>Die Seite Zeiten: Zeitraum, Filter, Summen und die Ausgabe.</summary>
public sealed class ZeitenTests : IDisposable
{
    private readonly Rechner _rechner = new();
    private readonly Guid _projekt;

    public ZeitenTests()
    {
        // Dienste runs the work with resolved services and returns its result, here the new
        // project's id. The stamps below and the project filter both reuse that id. The company id
        // must already be set on the host.
        _projekt = _rechner.Dienste(async d =>
        {
            var stammdaten = d.GetRequiredService<IMasterDataStore>();
            var projekt = Project.Create(_rechner.Host.CompanyId!.Value, "Fassade Nord", code: "P-1");
            stammdaten.AddProject(projekt);
            await stammdaten.SaveChangesAsync();
            return projekt.Id;
        });
        // The phone file carries 2 November with the project, 07:00 to 15:30 with a half-hour
        // break, and 3 November without a project, 07:00 to 11:00.
        var telefon = _rechner.Telefon("PHONE-1");
        _rechner.Einlesen(_rechner.DateiVomTelefon(telefon,
        [
            _rechner.Stempel("ClockIn", "2026-11-02T07:00:00Z", _projekt),
            _rechner.Stempel("BreakStart", "2026-11-02T11:00:00Z", _projekt),
            _rechner.Stempel("BreakEnd", "2026-11-02T11:30:00Z", _projekt),
            _rechner.Stempel("ClockOut", "2026-11-02T15:30:00Z", _projekt),
            _rechner.Stempel("ClockIn", "2026-11-03T07:00:00Z"),
            _rechner.Stempel("ClockOut", "2026-11-03T11:00:00Z"),
        ]));
    }

    public void Dispose() => _rechner.Dispose();

    private TimesViewModel Zeiten(string? edition = null)
    {
        var zeiten = _rechner.Geladen<TimesViewModel>(edition);
        // From is the first of November and To the first of December. The range text shows
        // 30.11.2026 as the last day. Both values are built from an unspecified-kind DateTime, so
        // they take the local offset.
        zeiten.From = new DateTimeOffset(new DateTime(2026, 11, 1));
        zeiten.To = new DateTimeOffset(new DateTime(2026, 12, 1));
        return zeiten;
    }

    [Fact]
    public async Task Die_Zeiten_eines_Zeitraums_mit_Filtern_und_Summen()
    {
        var zeiten = Zeiten();
        // All imported stamps are expected under Anna Meier, who yields the single sum row.
        zeiten.EmployeeFilter = zeiten.Employees.Single(person => person.Name == "Anna Meier");
        await zeiten.AnzeigenCommand.ExecuteAsync(null);

        Assert.Equal(6, zeiten.Rows.Count);
        Assert.Equal("P-1 Fassade Nord", zeiten.Rows[0].Project);
        // Traced: 2 November is 8:30 gross with a 0:30 break, and 3 November adds 4:00. That gives
        // 12:30 gross and 12:00 net. 12:00 minus the 168:00 target gives -156:00.
        TimeSumRow summe = Assert.Single(zeiten.Sums);
        // November 2026 hat 21 Werktage; 40 Stunden je Woche geben 168 Stunden Soll.
        Assert.Equal(new TimeSumRow("Anna Meier", "168:00", "12:30", "0:30", "12:00", "-156:00", "30"), summe);
        Assert.StartsWith("01.11.2026 bis 30.11.2026: 6 Einträge, 12:00 Nettozeit.", zeiten.RangeText);

        // The project filter keeps only the four stamps of 2 November, which is 8:00 net.
        zeiten.ProjectFilter = zeiten.Projects.Single(projekt => projekt.Id == _projekt);
        await zeiten.AnzeigenCommand.ExecuteAsync(null);
        Assert.Equal(4, zeiten.Rows.Count);
        Assert.Equal("8:00", zeiten.Sums[0].Net);

        // None of the stamps falls in the week this command selects, so the list is expected to be
        // empty.
        await zeiten.LetzteWocheCommand.ExecuteAsync(null);
        Assert.True(zeiten.HasNoRows);
        await zeiten.DieserMonatCommand.ExecuteAsync(null);
        // This month starts at local midnight on the first, with the current local offset.
        Assert.Equal(new DateTimeOffset(DateTimeOffset.Now.Year, DateTimeOffset.Now.Month, 1, 0, 0, 0, DateTimeOffset.Now.Offset), zeiten.From);
        await zeiten.LetzterMonatCommand.ExecuteAsync(null);
        // Last month is checked only by its span: To lies one calendar month after From.
        Assert.Equal(zeiten.From!.Value.AddMonths(1), zeiten.To);
    }

    [Fact]
    public async Task Csv_und_Json_in_Solo_Excel_und_Pdf_ab_Team_ueber_den_Speicherdialog()
    {
        // Without an edition the solo tier applies, which offers CSV and JSON but not Excel.
        var solo = Zeiten();
        Assert.True(solo.CanExport);
        Assert.False(solo.CanExportExcel);
        // Each save command writes through _rechner.Dateien, whose Name and Inhalt are read back
        // after every save as the newest file.
        await solo.CsvSpeichernCommand.ExecuteAsync(null);
        Assert.EndsWith(".csv", _rechner.Dateien.Name);
        Assert.Contains("Anna Meier;P-1 Fassade Nord;ClockIn", System.Text.Encoding.UTF8.GetString(_rechner.Dateien.Inhalt));
        Assert.Equal($"{_rechner.Dateien.Name} geschrieben: 6 Einträge.", solo.Status);
        Assert.True(solo.HasStatus);

        await solo.JsonSpeichernCommand.ExecuteAsync(null);
        Assert.Contains("\"format\": \"oblevan-times\"", System.Text.Encoding.UTF8.GetString(_rechner.Dateien.Inhalt));

        var team = Zeiten("Team");
        Assert.True(team.CanExportExcel && team.CanExportPdf);
        await team.ExcelSpeichernCommand.ExecuteAsync(null);
        Assert.EndsWith(".xlsx", _rechner.Dateien.Name);
        // An .xlsx file is a ZIP package, so it starts with PK; a PDF file starts with %PDF.
        Assert.Equal("PK"u8.ToArray(), _rechner.Dateien.Inhalt[..2]);
        await team.PdfSpeichernCommand.ExecuteAsync(null);
        Assert.EndsWith(".pdf", _rechner.Dateien.Name);
        Assert.Equal("%PDF"u8.ToArray(), _rechner.Dateien.Inhalt[..4]);
        Assert.Equal($"{_rechner.Dateien.Name} geschrieben: 6 Einträge.", team.Status);
    }
}
