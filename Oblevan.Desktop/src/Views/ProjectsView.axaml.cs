/*
 * Avalonia user control with no logic beyond loading its markup.
 */
using Avalonia.Controls;

namespace Oblevan.Desktop.Views;

public partial class ProjectsView : UserControl
{
    /// <summary>
    /// Named child controls are only usable after this call.
    /// </summary>
    public ProjectsView() => InitializeComponent();
}
