/*
 * Avalonia user control whose content is built from its markup.
 */
using Avalonia.Controls;

namespace Oblevan.Desktop.Views;

public partial class CustomersView : UserControl
{
    public CustomersView()
    {
        // Must run before any named child control is used.
        InitializeComponent();
    }
}
