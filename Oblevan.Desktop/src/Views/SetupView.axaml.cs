/*
 * Avalonia user control whose constructor builds its interface from the paired markup.
 */
using Avalonia.Controls;

namespace Oblevan.Desktop.Views;

public partial class SetupView : UserControl
{
    public SetupView()
    {
        InitializeComponent();
    }
}
