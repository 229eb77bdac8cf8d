using Avalonia.Controls;

namespace Oblevan.Desktop.Views;

/// <summary>Filterleiste mit Team-, Mitarbeiter-, Quelle- und Praesenz-Filtern.</summary>
public partial class BookingFilterBar : UserControl
{
    /// <summary>
    /// Loads the XAML layout; named controls exist only after this call.
    /// </summary>
    public BookingFilterBar()
    {
        InitializeComponent();
    }
}
