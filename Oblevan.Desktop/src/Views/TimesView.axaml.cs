/*
 * Avalonia user control whose layout lives entirely in its paired markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Oblevan.Desktop.Views;

public partial class TimesView : UserControl
{
    /// <summary>
    /// Builds the control's contents from markup when it is constructed.
    /// </summary>
    public TimesView() => InitializeComponent();
}
