/*
 * Lists sync conflicts and sends the operator's decision on one of them to the sync service. Each
 * load and each decision resolves ISyncService from a fresh scope of the host. Loading fetches the
 * list, open only or including resolved ones depending on IncludeResolved, and replaces Items. The
 * three commands differ only in the resolution string they pass on. After a successful decision,
 * the list reloads.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Oblevan.Core.Entities;
using Oblevan.Core.Interfaces;
using Oblevan.Desktop.Data;
using Microsoft.Extensions.DependencyInjection;

namespace Oblevan.Desktop.ViewModels;

/// <summary>
/// Oblevan: die offenen Sync-Konflikte.
///
/// Der Betrieb waehlt einen Konflikt, schreibt optional einen Grund dazu und entscheidet,
/// ob der Serverstand gilt, der Stand vom Geraet uebernommen oder der Eintrag verworfen wird.
/// </summary>
public sealed partial class ConflictsViewModel : PageViewModel
{
    private readonly DesktopHost _host;

    [ObservableProperty] private ObservableCollection<SyncConflict> _items = new();

    /// <summary>Der ausgewaehlte Konflikt - ohne ihn geht nichts.</summary>
    [ObservableProperty] private SyncConflict? _selected;

    /// <summary>
    /// Begruendung, die mit der Entscheidung an den Sync-Dienst geht.
    /// </summary>
    [ObservableProperty] private string? _reason;

    [ObservableProperty] private bool _includeResolved;

    public ConflictsViewModel(DesktopHost host)
    {
        ArgumentNullException.ThrowIfNull(host);
        _host = host;
    }

    public ConflictsViewModel() { _host = null!; }

    public override string Title => "Konflikte";

    public override string Description =>
        "Zeiten, die nicht beide Seiten gleich sehen - hier entscheidet der Betrieb.";

    /// <summary>
    /// Hinweis is derived from Items.Count and is not raised by the collection itself; for example,
    /// three items give "3 Eintrag/Eintraege warten auf eine Entscheidung."
    /// </summary>
    public string Hinweis =>
        Items.Count == 0
            ? "Keine offenen Konflikte."
            : $"{Items.Count} Eintrag/Eintraege warten auf eine Entscheidung.";

    protected override Task LoadCoreAsync() => RunAsync(async () =>
    {
        var eintraege = await _host.Scopes.UseAsync(async dienste =>
            await dienste.GetRequiredService<ISyncService>()
                .ListConflictsAsync(IncludeResolved));

        // Items is replaced as a whole, so the Count that Hinweis reads changes without
        // notification, which is why the next line raises it by hand.
        Items = new ObservableCollection<SyncConflict>(eintraege);
        OnPropertyChanged(nameof(Hinweis));
    });

    [RelayCommand] private Task HierGiltAsync() => EntscheideAsync("ServerWins");
    [RelayCommand] private Task VomGeraetAsync() => EntscheideAsync("ClientWins");
    [RelayCommand] private Task VerwerfenAsync() => EntscheideAsync("Discard");

    private async Task EntscheideAsync(string aufloesung)
    {
        if (Selected is null)
        {
            Error = "Erst einen Konflikt auswählen.";
            return;
        }

        // Taking a local copy means the awaited call uses the conflict that was selected when the
        // command ran, even if Selected changes meanwhile.
        var konflikt = Selected;

        // Selection and reason are cleared and the list reloaded only when RunAsync reports
        // success; otherwise they stay for another attempt.
        if (await RunAsync(
                () => _host.Scopes.UseAsync(async dienste =>
                {
                    await dienste.GetRequiredService<ISyncService>().ResolveConflictAsync(
                        konflikt.Id, aufloesung, Reason);
                })))
        {
            Selected = null;
            Reason = null;
            await LoadAsync();
            Status = "Entschieden.";
        }
    }

    /// <summary>
    /// Toggling the filter starts a reload without awaiting it.
    /// </summary>
    partial void OnIncludeResolvedChanged(bool value) => _ = LoadAsync();
}
