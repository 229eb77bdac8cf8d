using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Oblevan.Core.Entities;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Services;
using Oblevan.Core.Sync;
using Oblevan.Desktop.Data;
using Oblevan.Desktop.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Oblevan.Desktop.ViewModels;

/// <summary>Die Firma im Blick: der Name und die Anschrift,
/// mit denen der Vertrag am Kopf und im Rumpf des PDFs steht.</summary>
public sealed partial class CompanyViewModel : PageViewModel
    {
    /// <summary>
    /// The codes are what WorkCalendar receives and what is saved as the region; "none" is the same
    /// fallback used everywhere in this class.
    /// </summary>
    private static readonly IReadOnlyList<RegionOption> Auswahl = new[]
        {
        new RegionOption("none", "Kein Bundesland"),
        new RegionOption("BW", "Baden-Württemberg"), new RegionOption("BY", "Bayern"),
        new RegionOption("BE", "Berlin"), new RegionOption("BB", "Brandenburg"),
        new RegionOption("HB", "Bremen"), new RegionOption("HH", "Hamburg"),
        new RegionOption("HE", "Hessen"), new RegionOption("MV", "Mecklenburg-Vorpommern"),
        new RegionOption("NI", "Niedersachsen"), new RegionOption("NW", "Nordrhein-Westfalen"),
        new RegionOption("RP", "Rheinland-Pfalz"), new RegionOption("SL", "Saarland"),
        new RegionOption("SN", "Sachsen"), new RegionOption("ST", "Sachsen-Anhalt"),
        new RegionOption("SH", "Schleswig-Holstein"), new RegionOption("TH", "Thüringen"),
        };

    private readonly DesktopHost _host;
    private readonly Func<IZwischenablage> _zwischenablage;

    /// <summary>Das zwischengespeicherte PNG des Schlüssel-Codes,
    /// erst beim Ansehen gemacht.</summary>
    private ReadOnlyMemory<byte>? _qrCode;

    /// <summary>Der Hinweis, wie Arbeitstage und Soll gerechnet werden.</summary>
    public string CalendarHint =>
        "Arbeitstag ist, was kein Samstag, kein Sonntag und kein Feiertag ist. "
        + "Das Soll rechnet sich aus Wochenstunden ÷ 5 × Arbeitstage - ohne "
        + "Bundesland gilt kein gesetzlicher Feiertag, Wochenenden zählen trotzdem nicht.";

    /// <summary>Der Hinweis zu den eigenen Feiertagen neben der Liste.</summary>
    public string HolidayHint =>
        "Eigene Tage kommen zu den gesetzlichen hinzu: Betriebsferien oder ein "
        + "Fest, das nur vor Ort gilt. Änderungen werden mit „Speichern“ übernommen.";

    /// <summary>Die Bundesländer, aus denen gewählt wird.</summary>
    public IReadOnlyList<RegionOption> Regionen => Auswahl;

    [ObservableProperty] private string _name = string.Empty;
    /// <summary>
    /// Kept as text and parsed only on save. With 40 hours and 20 working days, the target is 40 ÷
    /// 5 × 20 = 160 hours.
    /// </summary>
    [ObservableProperty] private string _weeklyHours = "40";
    [ObservableProperty] private string _vacationDays = "30";

    [ObservableProperty] private RegionOption? _region;
    [ObservableProperty] private ObservableCollection<HolidayRow> _holidays = new();
    [ObservableProperty] private ObservableCollection<HolidayRow> _statutory = new();
    [ObservableProperty] private DateTimeOffset? _newHolidayDay;
    [ObservableProperty] private string _newHolidayName = string.Empty;
    [ObservableProperty] private HolidayRow? _selectedHoliday;

    /// <summary>Anschrift und Briefkopf.</summary>
    public AddressViewModel Address { get; } = new();

    /// <param name="zwischenablage">
    /// Der Desktop-Adapter der Zwischenablage. Fehlt er, steht keine
    /// Zwischenablage bereit.
    /// </param>
    public CompanyViewModel(DesktopHost host, Func<IZwischenablage>? zwischenablage = null)
        {
        ArgumentNullException.ThrowIfNull(host);
        _host = host;
        // A missing adapter becomes a factory that returns null, so the gap only shows when
        // copying, as the "not ready" message.
        _zwischenablage = zwischenablage ?? (() => null!);
        Name = host.CompanyName ?? string.Empty;
        }

    public CompanyViewModel()
        {
        _host = null!;
        _zwischenablage = () => null!;
        }

    public override string Title => "Firma";
    public override string Description =>
        "Name und Anschrift des Betriebs, dazu der Ort der Daten.";

    /// <summary>Der Ordner, in dem die Datenbank liegt.</summary>
    public string Folder => _host?.Folder ?? string.Empty;

    /// <summary>Der Signaturschlüssel - damit bestätigt das Handy, dass eine
    /// Austauschdatei wirklich vom Desktop kommt.</summary>
    public string Key => _host?.IntegrityKey ?? string.Empty;

    /// <summary>Die Datei mit dem Schlüssel.</summary>
    public string KeyFile => _host?.IntegrityKeyFile ?? string.Empty;

    /// <summary>Der Hinweis neben dem Wert.</summary>
    public string KeyHint =>
        "Damit werden Austauschdateien unterschrieben und geprüft. Das Handy "
        + "braucht denselben Schlüssel, sonst lehnt es die Datei ab. Dort im "
        + "Bildschirm \"Austausch mit dem Desktop\" einfügen (oder abtippen).";

    /// <summary>Der Schlüssel als QR-Code (PNG). Das Handy liest
    /// ihn, statt abgetippt zu werden. Erst hier gezeichnet.</summary>
    public ReadOnlyMemory<byte> QrCode => _qrCode ??= ErzeugeQrCode();

    /// <summary>Der Hinweis über dem Code.</summary>
    public string QrHint =>
        "Im Handy unter \"Austausch mit dem Desktop\" auf \"Schlüssel aus Bild "
        + "lesen\" tippen und diesen Code fotografieren oder im Bild wählen.";

    [RelayCommand]
    private async Task KeyKopierenAsync()
        {
        if (Key.Length == 0)
            {
            Error = "Der Signaturschlüssel ist nicht lesbar.";
            return;
            }
        // The factory is asked on every copy, so an adapter that becomes available after
        // construction is still used.
        var zwischenablage = _zwischenablage();
        if (zwischenablage is null)
            {
            Error = "Die Zwischenablage steht noch nicht bereit.";
            return;
            }
        await RunAsync(
            () => zwischenablage.KopiereAsync(Key),
            "Der Signaturschlüssel liegt in der Zwischenablage - im Handy unter \"Austausch mit dem Desktop\" einfügen.");
        }

    /// <summary>Der QR-Code des Schlüssels. Ohne Schlüssel gibt es keinen.</summary>
    private ReadOnlyMemory<byte> ErzeugeQrCode() =>
        Key.Length == 0 ? ReadOnlyMemory<byte>.Empty : QrBild.Erzeugen(TransferCode.ForKey(Key), QrBild.ZielKante);

    protected override Task LoadCoreAsync() => RunAsync(async () =>
        {
        var firma = await _host.FindCompanyAsync();
        Name = firma?.Name ?? string.Empty;
        Address.Load(firma?.Address);
        if (firma is not null)
            {
            // If the stored value cannot be written as text, the current field text (the default
            // "40" or "30") stays.
            WeeklyHours = Zahlen.SchreibDezimal(firma.WorkRules.WeeklyHours) ?? WeeklyHours;
            VacationDays = Zahlen.SchreibDezimal(firma.WorkRules.VacationDays) ?? VacationDays;
            }
        // A company without a region, or with a code not in the list, ends up with "none" or no
        // selection; both give a calendar without statutory holidays.
        Region = Regionen.FirstOrDefault(eintrag => eintrag.Wert == (firma?.HolidayRegion ?? "none"));

        // Die eigenen Tage kommen aus ihrem eigenen Satz, nicht aus der
        // Firma.
        var eigene = await _host.Scopes.UseAsync(dienste =>
            dienste.GetRequiredService<Oblevan.Core.Interfaces.IMasterDataStore>()
                .ListCompanyHolidaysAsync());
        var zeilen = new ObservableCollection<HolidayRow>();
        foreach (var zeile in eigene.Select(tag => new HolidayRow(tag.Day, tag.Name)))
            {
            zeilen.Add(zeile);
            }
        Holidays = zeilen;
        // Setting Region to the value it already has raises no change, so OnRegionChanged may not
        // run here; this call makes sure the statutory list is always rebuilt after a load.
        ZeigeGesetzliche();
        });

    partial void OnRegionChanged(RegionOption? value) => ZeigeGesetzliche();

    /// <summary>Schreibt den Kalender des laufenden Jahres in die dritte Liste -
    /// die gesetzlichen Tage, die mit dem Land kommen.</summary>
    private void ZeigeGesetzliche()
        {
        var kalender = new WorkCalendar(Region?.Wert ?? "none");
        var zeilen = new ObservableCollection<HolidayRow>();
        // Only the holidays of the current local year are shown.
        foreach (var zeile in kalender.Holidays(DateTimeOffset.Now.Year)
                     .Select(tag => new HolidayRow(tag.Day, tag.Name)))
            {
            zeilen.Add(zeile);
            }
        Statutory = zeilen;
        }

    /// <summary>Nimmt den Tag aus den zwei Feldern in die Liste - oder sagt,
    /// was nicht geht.</summary>
    [RelayCommand]
    private void FeiertagHinzufuegen()
        {
        if (NewHolidayDay is not { } tag)
            {
            Error = "Bitte einen Tag wählen.";
            return;
            }
        // Takes the date part as seen in the picker's own offset, without converting to local
        // time.
        var day = DateOnly.FromDateTime(tag.Date);
        if (string.IsNullOrWhiteSpace(NewHolidayName))
            {
            Error = "Bitte einen Namen angeben (zum Beispiel „Betriebsferien“).";
            return;
            }

        // Nimmt nur, was der Kalender auch gelten lässt.
        try
            {
            // The new day is checked alone against the selected region, with the name as typed;
            // the row stores it trimmed.
            new WorkCalendar(Region?.Wert ?? "none")
                .EnsureValid([new Holiday(day, NewHolidayName)]);
            // Only the day counts as a duplicate, whatever the name. Throwing sends both refusals
            // through the same catch.
            if (Holidays.Any(zeile => zeile.Day == day))
                {
                throw new ValidationException("holidays", $"Der {Zeile(day)} steht schon in der Liste.");
                }
            }
        catch (ValidationException fehler)
            {
            Error = fehler.Message;
            return;
            }

        Holidays.Add(new HolidayRow(day, NewHolidayName.Trim()));
        // The list is kept sorted by day; a new collection replaces the old one instead of sorting
        // in place.
        var sortiert = new ObservableCollection<HolidayRow>();
        foreach (var zeile in Holidays.OrderBy(zeile => zeile.Day))
            {
            sortiert.Add(zeile);
            }
        Holidays = sortiert;
        // The inputs and the error are cleared only on success, so a refused entry stays in the
        // fields for correction.
        NewHolidayDay = null;
        NewHolidayName = string.Empty;
        Error = null;
        }

    /// <summary>Nimmt den markierten Tag aus der Liste - gespeichert wird
    /// erst mit „Speichern“.</summary>
    [RelayCommand]
    private void FeiertagEntfernen()
        {
        if (SelectedHoliday is { } zeile)
            {
            Holidays.Remove(zeile);
            }
        }

    /// <summary>
    /// The fixed format with the invariant culture keeps the dots whatever the UI culture is.
    /// </summary>
    private static string Zeile(DateOnly day) =>
        day.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);

    [RelayCommand]
    private async Task SpeichernAsync()
        {
        // If either field does not parse, nothing is saved and the holiday list stays as edited.
        if (Zahlen.LiesDezimal(WeeklyHours) is not { } stunden
            || Zahlen.LiesDezimal(VacationDays) is not { } tage)
            {
            Error = "Sollstunden und Urlaubsanspruch müssen Zahlen sein.";
            return;
            }
        // Die Liste ist der Satz: was in ihr steht, steht danach in der
        // Datenbank.
        var eigeneTage = Holidays
            .Select(zeile => new Holiday(zeile.Day, zeile.Name))
            .ToArray();
        var erfolg = await RunAsync(
            async () => await _host.SaveCompanyAsync(Name, Address.ToAddress(), stunden, tage, Region?.Wert ?? "none", eigeneTage),
            "Name, Anschrift, Arbeitszeitregeln und Feiertage sind gespeichert.");
        if (erfolg)
            {
            // The name is read back from the host after saving; if the host has none, the typed
            // name stays.
            Name = _host.CompanyName ?? Name;
            }
        }
    }

/// <summary>Ein Bundesland für die Auswahlliste, mit dem deutschen Namen.</summary>
public sealed record RegionOption(string Wert, string Name);
