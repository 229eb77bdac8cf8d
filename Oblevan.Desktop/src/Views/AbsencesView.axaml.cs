/*
 * Avalonia user control whose whole layout comes from its paired markup.
 */
using Avalonia.Controls;

namespace Oblevan.Desktop.Views;

public partial class AbsencesView : UserControl
{
    /// <summary>
    /// InitializeComponent loads that markup and builds the control's content.
    /// </summary>
    public AbsencesView() { InitializeComponent(); }
}
