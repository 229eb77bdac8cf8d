using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Oblevan.Core.Enums;
using Oblevan.Desktop.ViewModels;
using Oblevan.Desktop.Services;

namespace Oblevan.Desktop.Views;

internal static class ShortcutTooltips
{
    /// <summary>
    /// Built once when the type is first used and shared by every binding that reads them.
    /// </summary>
    public static OsShortcutParts BookingSave { get; } = OsShortcuts.ForPrimary("S");
    public static OsShortcutParts BookingNew { get; } = OsShortcuts.ForPrimary("N");
}

/// <summary>Buchungen: Mitarbeiterwahl, Zeitplan-Wochenraster (Tage =Spalten, Stundenzeilen),
/// Eingabezeile mit Tastatur-Verifikation (HK-03), Kapitel-04-Export.</summary>
public partial class BookingsView : UserControl
{
    /// <summary>
    /// The grid is built here, as soon as the view model arrives, and rebuilt later only through
    /// OnVmPropertyChanged.
    /// </summary>
    protected override void OnDataContextChanged(EventArgs e)
    {
        if (DataContext is BookingsViewModel vm)
        {
            vm.PropertyChanged += OnVmPropertyChanged;
            // Grid spiegeln, sobald DataContext am Control gesetzt wird (OnLoaded ist zu frueh).
            BuildScheduleGrid(vm);
        }

        base.OnDataContextChanged(e);
    }

    private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only notifications from a BookingsViewModel can drive a rebuild.
        if (sender is not BookingsViewModel vm)
        {
            return;
        }

        // Only these two properties change the grid's rows or columns; all other notifications
        // leave it untouched.
        if (e.PropertyName is nameof(BookingsViewModel.Rows) or nameof(BookingsViewModel.WeekdayHeaders))
        {
            BuildScheduleGrid(vm);
        }
    }

    public BookingsView()
    {
        InitializeComponent();
    }
}
