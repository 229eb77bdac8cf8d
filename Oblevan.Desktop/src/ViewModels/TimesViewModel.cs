/*
 * View model for a page that lists recorded time events for a date range, filtered by employee and
 * project, with per-employee hour sums and file export. On first load, LoadCoreAsync fills the two
 * filter lists, sets From and To to the current month, and then runs LadeAsync. LadeAsync reads
 * the stores inside one service scope, rebuilds the display rows and the sum rows, and publishes
 * them through the observable properties. Each command changes From and To or starts a save, and
 * each runs through RunAsync. To is kept one day past the last shown day, so the range text
 * subtracts a day from it.
 */
using System.Globalization;
using Oblevan.Core.Entities;
using Oblevan.Core.Licensing;
using Oblevan.Core.Services;
using Oblevan.Desktop.Data;
using Oblevan.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace Oblevan.Desktop.ViewModels;

public sealed partial class TimesViewModel : PageViewModel
{
    /// <summary>
    /// One calculator instance serves every employee group in LadeAsync and turns its events into
    /// gross, break and net time.
    /// </summary>
    private readonly TimeCalculationService _berechnung = new();
    private readonly DesktopHost _host;
    /// <summary>
    /// The file picker is fetched only when a save starts, because it may not exist yet; a null
    /// result stops the save with an error.
    /// </summary>
    private readonly Func<IDateiauswahl?> _auswahl;
    /// <summary>
    /// Holds the rows from the latest load and backs HasNoRows; Rows always receives a fresh copy
    /// so the binding sees a new list.
    /// </summary>
    private readonly List<TimeRow> _alle = [];

    [ObservableProperty]
    private IReadOnlyList<TimeRow> _rows = [];

    [ObservableProperty]
    private IReadOnlyList<TimeSumRow> _sums = [];

    /// <summary>
    /// The default of now is replaced by month bounds in LoadCoreAsync before the first query runs.
    /// </summary>
    [ObservableProperty]
    private DateTimeOffset? _from = DateTimeOffset.Now;

    [ObservableProperty]
    private DateTimeOffset? _to = DateTimeOffset.Now;

    [ObservableProperty]
    private IReadOnlyList<FilterOption> _employees = [];

    [ObservableProperty]
    private IReadOnlyList<FilterOption> _projects = [];

    /// <summary>
    /// A selected option with a null Id stands for no restriction, because the query receives that
    /// Id unchanged.
    /// </summary>
    [ObservableProperty]
    private FilterOption? _employeeFilter;

    [ObservableProperty]
    private FilterOption? _projectFilter;

    [ObservableProperty]
    private string _rangeText = string.Empty;

    /// <summary>
    /// Without a picker delegate, the fallback returns null, so every save ends with the not-ready
    /// error.
    /// </summary>
    public TimesViewModel(DesktopHost host, Func<IDateiauswahl?>? auswahl = null)
    {
        ArgumentNullException.ThrowIfNull(host);
        _host = host;
        _auswahl = auswahl ?? (() => null);
    }

    /// <summary>
    /// Leaves the host null and gives a picker that always returns null.
    /// </summary>
    public TimesViewModel()
    {
        _host = null!;
        _auswahl = () => null;
    }

    public override string Title => "Zeiten";

    public override string Description => "Was vom Handy angekommen ist - mit Filtern und Summen.";

    /// <summary>
    /// This is computed rather than generated, so LadeAsync raises its change notification by hand
    /// after each rebuild.
    /// </summary>
    public bool HasNoRows => _alle.Count == 0;

    /// <summary>Die Csv-Ausgabe der aktuellen Zusammenstellung ist freigegeben.</summary>
    public bool CanExport => EditionFeatures.HasFeature(CurrentEdition, "ExportCsv");

    /// <summary>Die Excel-Ausgabe ist freigegeben.</summary>
    public bool CanExportExcel => EditionFeatures.HasFeature(CurrentEdition, "ExportExcel");

    /// <summary>Die Pdf-Ausgabe ist freigegeben.</summary>
    public bool CanExportPdf => EditionFeatures.HasFeature(CurrentEdition, "ExportPdf");

    /// <summary>
    /// Filters load first so the query can read the selected Ids, and the month bounds are set
    /// before the query runs.
    /// </summary>
    protected override Task LoadCoreAsync()
    {
        return RunAsync(async () =>
        {
            await LadeFilterAsync();
            SetzeMonat(0);
            await LadeAsync();
        });
    }

    [RelayCommand]
    private async Task Anzeigen()
    {
        await RunAsync(LadeAsync);
    }

    [RelayCommand]
    private async Task DieserMonat()
    {
        await ZeitraumWechseln(0);
    }

    [RelayCommand]
    private async Task LetzterMonat()
    {
        await ZeitraumWechseln(-1);
    }

    [RelayCommand]
    private async Task LetzteWoche()
    {
        // If today is the 10th, From is the 4th at midnight and To is the 11th at midnight, which
        // covers seven days.
        await RunAsync(async () =>
        {
            // Sieben volle Tage bis heute, das heutige Datum inklusive.
            var heute = DateTimeOffset.Now.Date;
            From = heute.AddDays(-6);
            To = heute.AddDays(1);
            await LadeAsync();
        });
    }

    /// <summary>
    /// An offset of 0 selects the current month and -1 selects the previous month.
    /// </summary>
    private async Task ZeitraumWechseln(int versatz)
    {
        await RunAsync(async () =>
        {
            SetzeMonat(versatz);
            await LadeAsync();
        });
    }

    [RelayCommand]
    private async Task CsvSpeichern()
    {
        await SpeichernAsync("Csv");
    }

    [RelayCommand]
    private async Task JsonSpeichern()
    {
        await SpeichernAsync("Json");
    }

    [RelayCommand]
    private async Task ExcelSpeichern()
    {
        await SpeichernAsync("Excel");
    }

    [RelayCommand]
    private async Task PdfSpeichern()
    {
        await SpeichernAsync("Pdf");
    }

    /// <summary>
    /// Status is set only when RunAsync reports success and the picker actually wrote the file, so
    /// a declined write leaves Status unchanged.
    /// </summary>
    private async Task SpeichernAsync(string format)
    {
        string? meldung = null;
        var erfolgreich = await RunAsync(async () =>
        {
            var auswahl = _auswahl();
            if (auswahl is null)
            {
                Error = "Die Dateiauswahl steht noch nicht bereit.";
                return;
            }

            // The export uses the same range and filters as the on-screen list, and the format
            // name is passed through unchanged.
            var datei = await _host.Scopes.UseAsync(dienste =>
                dienste.GetRequiredService<Oblevan.Core.Export.IExportService>().ExportTimesAsync(Ausschnitt(), format));
            if (await auswahl.SchreibenAsync(datei.FileName, datei.Content))
            {
                meldung = $"{datei.FileName} geschrieben: {datei.RecordCount} Einträge.";
            }
        });

        if (erfolgreich && meldung is not null)
        {
            Status = meldung;
        }
    }

    /// <summary>
    /// Der aktuell im Formular gewählte Ausschnitt.
    /// </summary>
    private TimeRecordQuery Ausschnitt()
    {
        // Bounds are converted to UTC for the store; a null bound stays null and leaves that side
        // of the range open.
        return new TimeRecordQuery(
            From?.ToUniversalTime(),
            To?.ToUniversalTime(),
            EmployeeFilter?.Id,
            ProjectFilter?.Id);
    }

    /// <summary>
    /// When the current date is 15 March, an offset of -1 gives From as 1 February and To as 1
    /// March, both at midnight with the current offset.
    /// </summary>
    private void SetzeMonat(int versatz)
    {
        var jetzt = DateTimeOffset.Now;
        var monatsanfang = new DateTimeOffset(jetzt.Year, jetzt.Month, 1, 0, 0, 0, jetzt.Offset);
        var angefangen = monatsanfang.AddMonths(versatz);
        From = angefangen;
        To = angefangen.AddMonths(1);
    }

    private async Task LadeFilterAsync()
    {
        // Inactive entries are included so that older records can still show a name in the
        // filters.
        var (personal, projekte) = await _host.Scopes.UseAsync(async dienste =>
        {
            var stammdaten = dienste.GetRequiredService<Oblevan.Core.Interfaces.IMasterDataStore>();
            var personal = await stammdaten.ListEmployeesAsync(includeInactive: true);
            var projekte = await stammdaten.ListProjectsAsync(includeInactive: true);
            return (personal, projekte);
        });

        // The entry at index 0 has a null Id and acts as the all option.
        var personenListe = new List<FilterOption> { new(null, "Alle Mitarbeiter") };
        personenListe.AddRange(personal.Select(person => new FilterOption(person.Id, person.Name)));
        Employees = personenListe.AsReadOnly();

        var projektListe = new List<FilterOption> { new(null, "Alle Projekte") };
        projektListe.AddRange(projekte.Select(projekt => new FilterOption(projekt.Id, ProjektText(projekt))));
        Projects = projektListe.AsReadOnly();

        // These are assigned only while nothing is selected, so a reload keeps an existing choice.
        EmployeeFilter ??= Employees[0];
        ProjectFilter ??= Projects[0];
    }

    private async Task LadeAsync()
    {
        // Anzeigen can run before LoadCoreAsync has filled the filters, so they are loaded here on
        // demand.
        if (Employees.Count == 0)
        {
            await LadeFilterAsync();
        }

        var abfrage = Ausschnitt();
        var (ereignisse, personal, projekte, mandant, feiertage) =
            await _host.Scopes.UseAsync(async dienste =>
            {
                var stammdaten = dienste.GetRequiredService<Oblevan.Core.Interfaces.IMasterDataStore>();
                var zeiten = await dienste.GetRequiredService<Oblevan.Core.Interfaces.ITimeRecordStore>()
                    .ListAsync(abfrage);
                var personal = await stammdaten.ListEmployeesAsync(includeInactive: true);
                var projekte = await stammdaten.ListProjectsAsync(includeInactive: true);
                var mandant = await stammdaten.FindCompanyAsync();
                var feiertage = await stammdaten.ListCompanyHolidaysAsync();
                return (zeiten, personal, projekte, mandant, feiertage);
            });

        // When no company record exists, default rules apply and the holiday region becomes
        // "none".
        var regeln = mandant?.WorkRules ?? new WorkRules();
        // Target hours and balance are computed only when both bounds are set; otherwise those
        // columns show a dash.
        var mitZeitraum = abfrage.From is not null && abfrage.To is not null;
        var kalender = new WorkCalendar(
            mandant?.HolidayRegion ?? "none",
            feiertage.Select(tag => new Holiday(tag.Day, tag.Name)));
        // ToDictionary throws if the store returns the same Id twice.
        var personen = personal.ToDictionary(person => person.Id, person => person.Name);
        var projektNamen = projekte.ToDictionary(projekt => projekt.Id, ProjektText);

        _alle.Clear();
        foreach (var ereignis in ereignisse)
        {
            // Timestamps are shown in local time to match the local range chosen in the form.
            var ort = ereignis.EventTimestamp.ToLocalTime();
            _alle.Add(new TimeRow(
                ort.ToString("dd.MM.yyyy", CultureInfo.CurrentCulture),
                ort.ToString("HH:mm", CultureInfo.CurrentCulture),
                personen.GetValueOrDefault(ereignis.EmployeeId, "unbekannt"),
                ereignis.ProjectId is { } projektId ? projektNamen.GetValueOrDefault(projektId, "unbekannt") : "–",
                EreignisText(ereignis.EventType),
                HerkunftText(ereignis.TimeSource),
                ereignis.Note ?? string.Empty,
                StatusText(ereignis.SyncStatus)));
        }

        var summenZeilen = new List<TimeSumRow>();
        var gesamt = new WorkTimeSummary(TimeSpan.Zero, TimeSpan.Zero);
        var soll = TimeSpan.Zero;
        // Employees with no events in the range get no sum row.
        foreach (var gruppe in ereignisse.GroupBy(record => record.EmployeeId))
        {
            var summe = _berechnung.CalculateWorkHours(gruppe);
            var person = personal.FirstOrDefault(kandidat => kandidat.Id == gruppe.Key);

            // Pro Person die Soll-Std. seines Arbeitszeitmodells, sonst die Mandantenregeln.
            var gilt = WorkRules.Effective(regeln, person?.WeeklyHours, person?.VacationDays);
            // Target hours depend on the weekly hours, the holiday calendar and the local time
            // zone over the half-open range.
            var zielstunden = mitZeitraum
                ? TargetHours.ForPeriod(
                    gilt.WeeklyHours,
                    kalender,
                    TimeZoneInfo.Local,
                    abfrage.From!.Value,
                    abfrage.To!.Value)
                : (TimeSpan?)null;

            summenZeilen.Add(new TimeSumRow(
                person?.Name ?? "unbekannt",
                zielstunden is { } ziel ? Stunden(ziel) : "–",
                Stunden(summe.Gross),
                Stunden(summe.Break),
                Stunden(summe.Net),
                zielstunden is { } saldo ? Saldo(summe.Net - saldo) : "–",
                $"{gilt.VacationDays:0.#}"));
            // The totals rebuild the summary from gross and break, and the net value comes from
            // that summary.
            gesamt = new WorkTimeSummary(gesamt.Gross + summe.Gross, gesamt.Break + summe.Break);
            // Without a range, each target is null and adds zero.
            soll += zielstunden ?? TimeSpan.Zero;
        }

        // The combined row appears only when more than one employee has events.
        if (summenZeilen.Count > 1)
        {
            summenZeilen.Add(new TimeSumRow(
                "Zusammen",
                mitZeitraum ? Stunden(soll) : "–",
                Stunden(gesamt.Gross),
                Stunden(gesamt.Break),
                Stunden(gesamt.Net),
                mitZeitraum ? Saldo(gesamt.Net - soll) : "–",
                string.Empty));
        }

        Sums = [.. summenZeilen];
        Rows = [.. _alle];
        RangeText = Beschreibe(ereignisse.Count, gesamt);
        // HasNoRows has no backing field of its own, so the binding is told about its change here.
        OnPropertyChanged(nameof(HasNoRows));
        // Clearing Status removes an earlier message, such as a save notice, after each reload.
        Status = null;
    }

    private string Beschreibe(int anzahl, WorkTimeSummary gesamt)
    {
        var von = From?.ToLocalTime().ToString("dd.MM.yyyy", CultureInfo.CurrentCulture) ?? "Anfang";
        // To is the exclusive end, so a March range with To on 1 April shows "31.03" as its last
        // day.
        var bis = To?.ToLocalTime().AddDays(-1).ToString("dd.MM.yyyy", CultureInfo.CurrentCulture) ?? "heute";
        return anzahl == 0
            ? $"{von} bis {bis}: keine Einträge."
            : $"{von} bis {bis}: {anzahl} Einträge, {Stunden(gesamt.Net)} Nettozeit.";
    }

    private static string Stunden(TimeSpan wert)
    {
        // TotalHours is truncated and hours can pass 24, so 26 hours 5 minutes shows as "26:05".
        // For minus 30 minutes the hour part truncates to 0 and the sign is lost, which is why
        // Saldo passes a positive duration.
        var stunden = (int)wert.TotalHours;
        var minuten = Math.Abs(wert.Minutes);
        return $"{stunden}:{minuten.ToString("00", CultureInfo.CurrentCulture)}";
    }

    /// <summary>Die Stunden eines Saldos mit vorangestelltem Vorzeichen.</summary>
    private static string Saldo(TimeSpan wert)
    {
        // Minus 30 minutes becomes "-0:30", and zero becomes "+0:00".
        return (wert < TimeSpan.Zero ? "-" : "+") + Stunden(wert.Duration());
    }

    /// <summary>Der Anzeigetext eines Projekts mit dem Projektschlüssel vorneweg.</summary>
    private static string ProjektText(Project projekt)
    {
        return string.IsNullOrWhiteSpace(projekt.Code) ? projekt.Name : $"{projekt.Code} {projekt.Name}";
    }

    private static string EreignisText(string eventType)
    {
        // Event types that are not listed pass through unchanged.
        return eventType switch
        {
            "ClockIn" => "Einstempeln",
            "ClockOut" => "Ausstempeln",
            "BreakStart" => "Pause beginnen",
            "BreakEnd" => "Pause beenden",
            "Manual" => "Nachtrag",
            _ => eventType
        };
    }

    private static string HerkunftText(string timeSource)
    {
        // Any source not listed is shown with its raw value.
        return timeSource switch
        {
            "mobile_app" => "Handy",
            "desktop_app" => "Desktop",
            "web_app" => "Web",
            "manual" => "Nachtrag",
            "import" => "Import",
            "geofence" => "Ankunft",
            "qr_code" => "QR-Code",
            "nfc_tag" => "NFC",
            "rfid_card" => "RFID",
            "terminal" => "Terminal",
            "access_system" => "Zutritt",
            _ => timeSource
        };
    }

    private static string StatusText(string syncStatus)
    {
        // A sync status that is not listed is shown as stored.
        return syncStatus switch
        {
            "Pending" => "offen",
            "Synced" => "abgeglichen",
            "Conflict" => "Konflikt",
            "Error" => "Fehler",
            _ => syncStatus
        };
    }
}
