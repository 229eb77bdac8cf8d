/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace Oblevan.Desktop.Views;

public partial class ConflictsView : UserControl
{
    public ConflictsView()
    {
        InitializeComponent();
    }
}
