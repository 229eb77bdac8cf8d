/*
 * Checks the time exports in all four formats against a database seeded with one working day. The
 * constructor stores a clock-in and a clock-out for the owner on 2 March 2026. Ausgabe runs
 * IExportService for March in a fresh scope and returns the finished file. The CSV/JSON test also
 * reads the audit log, where each export leaves an entry. PdfText turns the PDF into text with an
 * external tool so the test can search it.
 */
namespace Oblevan.Tests.Infrastructure;

using System.Diagnostics;
using System.Text.Json;
using ClosedXML.Excel;
using Microsoft.Extensions.DependencyInjection;
using Oblevan.Core.Entities;
using Oblevan.Core.Export;
using Oblevan.Core.Interfaces;
using Microsoft.EntityFrameworkCore;
using Oblevan.Core.Services;

/// <summary>Die Zeiten als CSV, JSON, Excel und PDF ueber IExportService.</summary>
public sealed class AusgabeTests : IDisposable
{
    private readonly Betrieb _betrieb = new();
    /// <summary>
    /// March 2026 in UTC, with both seeded records inside it.
    /// </summary>
    private readonly TimeRecordQuery _maerz = new(DateTimeOffset.Parse("2026-03-01T00:00:00Z"), DateTimeOffset.Parse("2026-04-01T00:00:00Z"));

    public AusgabeTests()
    {
        _betrieb.Mit(async d =>
        {
            var zeiten = d.GetRequiredService<ITimeRecordStore>();
            // Both stamps are for the owner, 07:00 to 15:30 UTC. The Excel and PDF tests expect
            // this as 8.5 hours or 8:30.
            zeiten.Add(TimeRecord.Create(_betrieb.FirmaId, _betrieb.InhaberId, "ClockIn", DateTimeOffset.Parse("2026-03-02T07:00:00Z"), note: "Baustelle Nord"));
            zeiten.Add(TimeRecord.Create(_betrieb.FirmaId, _betrieb.InhaberId, "ClockOut", DateTimeOffset.Parse("2026-03-02T15:30:00Z")));
            await zeiten.SaveChangesAsync();
            return 0;
        });
    }

    public void Dispose() => _betrieb.Dispose();

    /// <summary>
    /// Each call exports in its own service scope and blocks until the file is built. The format is
    /// passed by name, such as Csv or Pdf.
    /// </summary>
    private TimeExportFile Ausgabe(string format) =>
        _betrieb.Mit(d => d.GetRequiredService<IExportService>().ExportTimesAsync(_maerz, format));

    [Fact]
    public void Csv_und_Json_tragen_die_Zeiten_und_die_Ausgabe_steht_im_Protokoll()
    {
        TimeExportFile csv = Ausgabe("Csv");
        Assert.Equal(2, csv.RecordCount);
        // Fields are separated by semicolons, and the empty second field is the missing project.
        // mobile_app and Pending appear although the records were created without naming either.
        Assert.Contains("Inge Inhaber;;ClockIn;mobile_app;Baustelle Nord;Pending", csv.Text);

        using JsonDocument json = JsonDocument.Parse(Ausgabe("Json").Text);
        Assert.Equal("Muster GmbH", json.RootElement.GetProperty("company").GetString());
        Assert.Equal(2, json.RootElement.GetProperty("records").GetArrayLength());

        // This test exports twice, once as CSV and once as JSON, so two Exported entries are
        // expected.
        var protokoll = _betrieb.Mit(d => d.GetRequiredService<Oblevan.Infrastructure.Persistence.AppDbContext>()
            .AuditLog.Where(e => e.Action == "Exported").ToListAsync());
        Assert.Equal(2, protokoll.Count);
        Assert.Contains(protokoll, e => e.Reason == "Zeiten als Csv ausgegeben: 2 Einträge.");
    }

    [Fact]
    public void Excel_traegt_die_Summe_und_die_Eintraege()
    {
        TimeExportFile excel = Ausgabe("Excel");
        Assert.EndsWith(".xlsx", excel.FileName);
        using var mappe = new XLWorkbook(new MemoryStream(excel.Content.ToArray()));
        IXLWorksheet summe = mappe.Worksheet("Zusammenfassung");
        // Row 7 of the summary sheet holds the owner's name in column 1 and the hours as a decimal
        // in column 6; 07:00 to 15:30 is 8.5.
        Assert.Equal("Inge Inhaber", summe.Cell(7, 1).GetString());
        Assert.Equal(8.5, summe.Cell(7, 6).GetDouble());
        // Joining every used cell's formatted text lets one Contains search the whole sheet.
        string eintraege = string.Join("|", mappe.Worksheet("Einträge").CellsUsed().Select(zelle => zelle.GetFormattedString()));
        Assert.Contains("Baustelle Nord", eintraege);
    }

    [Fact]
    public void Pdf_traegt_die_Summe_und_die_Eintraege()
    {
        TimeExportFile pdf = Ausgabe("Pdf");
        Assert.Equal("application/pdf", pdf.ContentType);
        string text = PdfText(pdf.Content.ToArray());
        Assert.Contains("Muster GmbH", text);
        Assert.Contains("Summe je Mitarbeiter", text);
        Assert.Contains("Inge Inhaber", text);
        Assert.Contains("8:30", text);
        Assert.Contains("Baustelle Nord", text);
        Assert.Contains("Seite 1 von 1", text);
    }

    /// <summary>Der Text des PDF, gelesen von pdftotext (Debians poppler-utils).</summary>
    private static string PdfText(byte[] pdf)
    {
        string datei = Path.GetTempFileName();
        File.WriteAllBytes(datei, pdf);
        // pdftotext must be on the PATH. The -layout option keeps columns, and - sends the text to
        // standard output. Standard output is read to the end before WaitForExit, because waiting
        // first can stall once the pipe buffer fills.
        using var prozess = Process.Start(new ProcessStartInfo("pdftotext", ["-layout", datei, "-"]) { RedirectStandardOutput = true })!;
        string text = prozess.StandardOutput.ReadToEnd();
        prozess.WaitForExit();
        File.Delete(datei);
        return text;
    }
}
