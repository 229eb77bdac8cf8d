using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading.Tasks;
using Oblevan.Desktop.Data;
using Oblevan.Desktop.Services;
using Oblevan.Core.Licensing;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Oblevan.Desktop.ViewModels;

/// <summary>Das Fenster - linke Leiste mit den Seiten, rechts die gewählte.</summary>
public sealed partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// _host is null only for an instance built by the designer constructor. Every member that uses
    /// it guards for that case.
    /// </summary>
    private readonly DesktopHost _host;
    private IDateiauswahl? _auswahl;
    private IZwischenablage? _zwischenablage;

    /// <summary>
    /// The Lock* properties are derived from Current, so each one must be notified when the page
    /// changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CurrentIsLocked))]
    [NotifyPropertyChangedFor(nameof(LockTitle))]
    [NotifyPropertyChangedFor(nameof(LockMessage))]
    [NotifyPropertyChangedFor(nameof(LockNumbers))]
    [NotifyPropertyChangedFor(nameof(LockBadge))]
    private PageViewModel? _current;

    /// <summary>true bei schmalem Fenster - dann wechselt die Seitenleiste in die schmale Form.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeSeiten))]
    [NotifyPropertyChangedFor(nameof(ZeigeSeitenSchmal))]
    private bool _isCompact;

    /// <summary>Gesetzt, solange die Sperre-Lizenz gilt - dann kein Formular.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSperre))]
    [NotifyPropertyChangedFor(nameof(ZeigeSeiten))]
    [NotifyPropertyChangedFor(nameof(ZeigeSeitenSchmal))]
    private string? _sperre;

    public ObservableCollection<PageViewModel> Pages { get; } = [];

    /// <summary>Nur für den Entwurf im Designer.</summary>
    public MainWindowViewModel()
    {
    }

    public MainWindowViewModel(DesktopHost host)
    {
        ArgumentNullException.ThrowIfNull(host);
        _host = host;
        Pages = [];
        // Subscribing before Sperre is computed means a licence change raised from here on still
        // reaches OnLicenceStandChanged and recomputes the lock text.
        _host.LicenceStandChanged += OnLicenceStandChanged;
        Sperre = Sperrtext(host);
        Reload();
        // The task is deliberately not awaited, so the window appears before the licence check
        // finishes. PruefeLizenzAsync catches every exception, so discarding the task loses no
        // error.
        _ = PruefeLizenzAsync();
    }

    public string Titel => "Oblevan";
    public string Untertitel => "Einzelplatz - Zeiterfassung ohne Server";

    /// <summary>Die Anwendung zeigt ihre Fassung - aus dem
    /// Editions-Stempel (`AssemblyInformationalVersion`), sonst aus der Assembly-Version,
    /// sonst "unbekannt".</summary>
    public string VersionAnzeige => "Version " + Fassung();

    /// <summary>Die Edition, die dieses Haus kann - Solo ohne Lizenz. Aus dem Host, der den
    /// Lizenzschlüssel schon hat; ohne Host (Designer) ist es Solo.</summary>
    public string Edition => _host?.Edition ?? "Solo";
    public string EditionAnzeige => "Edition " + Edition;

    /// <summary>Kleine Zeile im Kopf: wie viele der Funktionen diese Edition mitbringt.</summary>
    public string EditionUmfang =>
        $"{EditionFeatures.FeaturesFor(Edition).Count} von {Oblevan.Core.Constants.Features.All.Count} Funktionen";

    /// <summary>Was der Kunde wissen soll: ob und welche Edition er mit diesem Schlüssel hat.
    /// Ohne Host (Designer, Tests) gilt Solo.</summary>
    public string LicenceAnzeige => _host?.LicenceAnzeige ?? "Keine Lizenz hinterlegt - es gilt Solo.";

    /// <summary>Gesperrt - für Bindungen, die nicht auf Zeichenketten prüfen.</summary>
    public bool CurrentIsLocked => Current?.IsLocked ?? false;
    public string LockTitle => Current?.Title ?? string.Empty;
    public string LockMessage => Current?.LockedMessage ?? string.Empty;
    public string LockNumbers => Current?.LockedNumbers ?? string.Empty;
    public string LockBadge => Current?.LockedBadge ?? string.Empty;

    /// <summary>Wo die Funktion freigeschaltet wird.</summary>
    public string EditionenAdresse => "https://zeiterfassung.example/preise";

    public string Firma => _host?.CompanyName ?? "noch nicht eingerichtet";

    public string? Fehler { get; private set; }

    public bool HasFehler => !string.IsNullOrWhiteSpace(Fehler);

    /// <summary>Sperre gilt - die Seiten bleiben geschlossen. An
    /// IsCompact geknuepft: eine Spalte Seiten neben der Sperrmeldung haette ihre eigene Breite
    /// ausgespart und die Meldung in den Rest gezwaengt.</summary>
    public bool IsSperre => !string.IsNullOrWhiteSpace(Sperre);
    /// <summary>
    /// At most one sidebar form is shown. While the licence is suspended, both are hidden.
    /// </summary>
    public bool ZeigeSeiten => !IsCompact && !IsSperre;
    public bool ZeigeSeitenSchmal => IsCompact && !IsSperre;

    /// <summary>Adresse des Kundenportals.</summary>
    public string KundenportalAdresse => "https://portal.zeiterfassung.example/lizenz";

    /// <summary>Der Datenordner des Hauses.</summary>
    public string Datenordner => _host?.Folder ?? string.Empty;

    /// <summary>Nur für den Entwurf im Designer.</summary>
    public static MainWindowViewModel MitFehler(string meldung)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(meldung);
        return new MainWindowViewModel { Fehler = meldung };
    }

    private void OnLicenceStandChanged()
    {
        // Setting Sperre also notifies IsSperre, ZeigeSeiten and ZeigeSeitenSchmal, so the sidebar
        // hides or returns without further calls.
        Sperre = _host is null ? null : Sperrtext(_host);
        OnPropertyChanged(nameof(LicenceAnzeige));
    }

    /// <summary>Der eine Lizenzruf in datenhaltenden Lebenszeiten - im Hintergrund, das Fenster
    /// steht schon.</summary>
    private async Task PruefeLizenzAsync()
    {
        try
        {
            if (_host is not null)
            {
                await _host.CheckLicenceAsync();
            }
        }
        catch (Exception)
        {
            // Ein misslungener Lizenzruf bleibt eine Frage offen - die Anwendung arbeitet weiter.
        }
    }

    /// <summary>Die Hauskern-Meldung der Sperre-Lizenz: keine Sperrung der Daten - sie liegen
    /// unverändert im Ordner -, aber auch keine Zeitbuchung mehr, bis die Lizenz wieder gilt.</summary>
    private static string? Sperrtext(DesktopHost host)
    {
        // A null result means not suspended. IsSperre treats null and whitespace alike.
        if (!host.IsLicenceSuspended)
        {
            return null;
        }

        return "Diese Lizenz ist gesperrt (" + host.LicenceStand.Anzeige + "). Die Anwendung arbeitet deshalb nicht weiter - Ihre Daten liegen unverändert im Datenordner. Wurde die Sperre gesetzt, weil ein Gerät verloren ging, können Sie sie im Kundenportal wieder aufheben; danach starten Sie die Anwendung neu.";
    }

    private static string Fassung()
    {
        string? stempel = typeof(MainWindowViewModel).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        // Drops the build metadata after '+', so "1.4.2+abc" becomes "1.4.2". A missing attribute
        // or blank text falls through to the assembly version.
        string? zahl = stempel?.Split('+')[0];
        if (!string.IsNullOrWhiteSpace(zahl))
        {
            return zahl;
        }

        return typeof(MainWindowViewModel).Assembly.GetName().Version?.ToString(3) ?? "unbekannt";
    }

    public void Reload()
    {
        // A designer instance has no host, so there are no pages to build.
        if (_host is null)
        {
            return;
        }

        // Clearing first lets Reload run again. SetupViewModel gets Reload as its callback, so
        // finishing setup rebuilds the list with the work pages.
        Pages.Clear();
        if (_host.SetupRequired)
        {
            // Solange der Einrichtungspfad offen ist, gibt es nur
            // die Einrichtungsseite; die Pflegeseiten bleiben unerreichbar.
            Pages.Add(new SetupViewModel(_host, Reload));
        }
        else
        {
            Pages.Add(new OverviewViewModel(_host));
            // The lambda reads _auswahl only when the page asks for it, so a file picker set later
            // through SetDateiauswahl still reaches pages built earlier. Until then it yields
            // null.
            Pages.Add(new TimesViewModel(_host, () => _auswahl));
            Pages.Add(new AbsencesViewModel(_host));
            Pages.Add(new CompanyViewModel(_host, () => _zwischenablage));
            Pages.Add(new EmployeesViewModel(_host));
            Pages.Add(new CustomersViewModel(_host));
            Pages.Add(new ProjectsViewModel(_host));
            Pages.Add(new DevicesViewModel(_host, () => _auswahl));
            Pages.Add(new ConflictsViewModel(_host));
        }

        // Every page gets the edition after the list is built, so pages from the setup branch
        // receive it too.
        foreach (var seite in Pages)
        {
            // Jede Seite bekommt die Edition dieses Hauses.
            seite.UseEdition(Edition);
        }

        // Every Reload builds new page instances, so this always changes Current and
        // OnCurrentChanged loads the first page. An empty list leaves Current null and loads
        // nothing.
        Current = Pages.Count > 0 ? Pages[0] : null;
        OnPropertyChanged(nameof(Firma));
    }

    /// <summary>Setzt die Dateiauswahl der Desktop-Shell für die Seiten, die Dateien wählen.</summary>
    public void SetDateiauswahl(IDateiauswahl auswahl)
    {
        ArgumentNullException.ThrowIfNull(auswahl);
        _auswahl = auswahl;
    }

    public void SetZwischenablage(IZwischenablage zwischenablage)
    {
        ArgumentNullException.ThrowIfNull(zwischenablage);
        _zwischenablage = zwischenablage;
    }

    /// <summary>Lädt die Seite beim Öffnen.</summary>
    private static async Task LadenAsync(PageViewModel seite) => await seite.LoadAsync();

    partial void OnCurrentChanged(PageViewModel? value)
    {
        if (value is not null)
        {
            _ = LadenAsync(value);
        }
    }
}
