using Oblevan.Core.Setup;
using Oblevan.Desktop.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Threading.Tasks;

namespace Oblevan.Desktop.ViewModels;

/// <summary>Die erste Inbetriebnahme von Grund auf, solange die Datei noch keine Firma enthält.</summary>
public sealed partial class SetupViewModel : PageViewModel
{
    private readonly DesktopHost? _host;
    private readonly Action _nachEinrichtung;

    /// <summary>Der Entwurfszeit-Konstruktor.</summary>
    public SetupViewModel()
    {
        _nachEinrichtung = () => { };
    }

    /// <summary>Erstellt die Einrichtung.</summary>
    /// <param name="nachEinrichtung">Wird ausgelöst, sobald die Firma angelegt ist.</param>
    public SetupViewModel(DesktopHost host, Action nachEinrichtung)
    {
        ArgumentNullException.ThrowIfNull(host);
        ArgumentNullException.ThrowIfNull(nachEinrichtung);

        _host = host;
        _nachEinrichtung = nachEinrichtung;
    }

    public override string Title => "Erste Inbetriebnahme";

    public override string Description =>
        "Firma und Eigentümer anlegen. Danach steht der Betrieb und die Stammdaten können gepflegt werden.";

    public string Folder => _host?.Folder ?? string.Empty;

    /// <summary>Der Name des Unternehmens.</summary>
    [ObservableProperty]
    private string _companyName = string.Empty;

    /// <summary>Der Name des Eigentümers.</summary>
    [ObservableProperty]
    private string _ownerName = string.Empty;

    /// <summary>Eine optionale Kontaktadresse.</summary>
    [ObservableProperty]
    private string? _email;

    /// <summary>Legt die Firma an.</summary>
    [RelayCommand]
    private async Task AnlegenAsync()
    {
        if (await RunAsync(async () =>
        {
            // The two null arguments are passed as they stand.
            await _host!.SetupAsync(new CompanySetup(CompanyName, OwnerName, null, null, Email));
            // The callback sits inside the work, so it fires only after SetupAsync completed. If
            // the callback throws, RunAsync shows the error and returns false.
            _nachEinrichtung();
        }, "Die Firma ist angelegt."))
        {
            // The inputs are cleared only after success. On failure they stay, so the user can
            // correct them and retry.
            CompanyName = string.Empty;
            OwnerName = string.Empty;
            Email = null;
        }
    }
}
