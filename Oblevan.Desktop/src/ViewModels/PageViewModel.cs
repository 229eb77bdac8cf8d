using Oblevan.Core.Constants;
using Oblevan.Core.Exceptions;
using Oblevan.Core.Licensing;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Threading.Tasks;

namespace Oblevan.Desktop.ViewModels;

/// <summary>
/// Der gemeinsame Rahmen einer Seite: ihr Titel, ihr Zustand und das gemeinsame Verhalten beim Laden.
/// </summary>
public abstract partial class PageViewModel : ViewModelBase
{
    /// <summary>Die Seite mit den Editionen.</summary>
    public const string EditionenAdresse = "https://shop.example/preise";

    /// <summary>Das Kundenportal für die Lizenz.</summary>
    public const string KundenportalAdresse = "https://portal.shop.example/lizenz";

    /// <summary>Der sichtbare Titel der Seite.</summary>
    public abstract string Title { get; }

    /// <summary>Ein Satz zur Bedeutung der Seite, für die Sprachausgabe und die Überschrift.</summary>
    public abstract string Description { get; }

    /// <summary>Die zuletzt aufgetretene Fehlermeldung; leer, wenn alles in Ordnung ist.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    private string? _error;

    /// <summary>Die zuletzt gemeldete Erfolgsmeldung.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasStatus))]
    private string? _status;

    /// <summary>Gesetzt, solange Daten geladen oder geändert werden.</summary>
    [ObservableProperty]
    private bool _isBusy;

    /// <summary>Gibt an, ob eine Fehlermeldung vorliegt.</summary>
    public bool HasError => !string.IsNullOrWhiteSpace(Error);

    /// <summary>Gibt an, ob eine Erfolgsmeldung vorliegt.</summary>
    public bool HasStatus => !string.IsNullOrWhiteSpace(Status);

    /// <summary>Die Edition, die der Rechner freischaltet.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsLocked))]
    [NotifyPropertyChangedFor(nameof(LockedEdition))]
    [NotifyPropertyChangedFor(nameof(LockedMessage))]
    [NotifyPropertyChangedFor(nameof(LockedNumbers))]
    [NotifyPropertyChangedFor(nameof(LockedBadge))]
    private string _currentEdition = "Solo";

    /// <summary>Das Produktmerkmal, das diese Seite zeigt; <c>null</c> heißt: die Seite ist immer offen.</summary>
    public virtual string? RequiredFeature => null;

    /// <summary>Gibt an, ob diese Seite in der gewählten Edition gesperrt ist.</summary>
    public bool IsLocked => RequiredFeature is not null &&
                            !EditionFeatures.HasFeature(CurrentEdition, RequiredFeature);

    /// <summary>Die Mindest-Edition, mit der die Seite freigeschaltet wird; leer, wenn sie offen ist.</summary>
    public string? LockedEdition => IsLocked ? EditionFeatures.MinimumEdition(RequiredFeature!) : null;

    /// <summary>Die Kennung im Menü.</summary>
    public string LockedBadge => LockedEdition is null ? string.Empty : $"ab {LockedEdition}";

    /// <summary>Die Begründung auf der gesperrten Seite.</summary>
    public string LockedMessage => LockedEdition is null
        ? string.Empty
        : $"Diese Seite gehört zur Edition {LockedEdition}. In Ihrer Edition {CurrentEdition} " +
          "ist die Funktion nicht enthalten.";

    /// <summary>Der Gewinn in Zahlen: wie viele Funktionen die Mindest-Edition bringt.</summary>
    public string LockedNumbers
    {
        // Empty whenever the page is open. Example: 5 of 12 features in Solo and 4 gained gives
        // "Ihre Edition Solo schaltet 5 von 12 Funktionen frei. … enthält 4 weitere."
        get
        {
            var eigene = EditionFeatures.FeaturesFor(CurrentEdition).Count;
            var gesamt = Features.All.Count;
            if (LockedEdition is null)
            {
                return string.Empty;
            }

            var gewinn = EditionFeatures.GainedBy(CurrentEdition, LockedEdition).Count;
            return $"Ihre Edition {CurrentEdition} schaltet {eigene} von {gesamt} Funktionen frei. " +
                   $"{LockedEdition} enthält {gewinn} weitere.";
        }
    }

    /// <summary>Eine Seite wird nur geladen, wenn ihre Edition die Funktion überhaupt enthält.</summary>
    public Task LoadAsync() => IsLocked ? Task.CompletedTask : LoadCoreAsync();

    /// <summary>Die konkreten Seiten überschreiben nur dies; den Schalter regelt die Basis.</summary>
    protected virtual Task LoadCoreAsync() => Task.CompletedTask;

    /// <summary>Übernimmt die Edition des Rechners.</summary>
    public void UseEdition(string edition)
    {
        // Rejects null or blank input, so CurrentEdition is never set blank from here.
        ArgumentException.ThrowIfNullOrWhiteSpace(edition);

        CurrentEdition = edition;
    }

    /// <summary>
    /// Führt eine Arbeit aus, die Daten ändert oder liest, und übersetzt die Ausnahmen auf der Oberfläche
    /// in eine Meldung im Fenster: ein Dialog, der ein Fenster vom Programm aus öffnet, wäre hier die falsche Welt.
    /// </summary>
    protected async Task<bool> RunAsync(System.Func<Task> arbeit, string? erfolg = null)
    {
        ArgumentNullException.ThrowIfNull(arbeit);

        // A locked page never runs the work. Its lock message replaces any earlier error, and
        // IsBusy is not touched.
        if (IsLocked)
        {
            Error = LockedMessage;

            return false;
        }

        // Messages from an earlier run are cleared, so a stale error or status never stays next to
        // the result of this run.
        Error = null;
        Status = null;
        IsBusy = true;

        try
        {
            await arbeit();
            // A null success text leaves Status empty, so HasStatus stays false.
            Status = erfolg;

            return true;
        }
        catch (DomainException exception)
        {
            // A DomainException's message is shown as it stands. This catch must stay before the
            // general one, which catches everything else.
            Error = exception.Message;

            return false;
        }
        catch (Exception exception)
        {
            // Any other exception is shown with a prefix instead of propagating, so the caller
            // only sees false.
            Error = "Unerwarteter Fehler: " + exception.Message;

            return false;
        }
        finally
        {
            // Runs on success and on failure, so the page never stays busy after an exception.
            IsBusy = false;
        }
    }
}
