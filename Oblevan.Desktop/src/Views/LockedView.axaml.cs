/*
 * User control whose handler asks the hosting window's launcher to open a fixed web address.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Oblevan.Desktop.Views;

public partial class LockedView : UserControl
{
    public LockedView() => InitializeComponent();

    private void EditionenOeffnen(object? absender, RoutedEventArgs e)
    {
        // When the control has no top-level window yet, nothing is launched.
        TopLevel.GetTopLevel(this)?.Launcher.LaunchUriAsync(new Uri("https://pricing.example/preise"));
    }
}
