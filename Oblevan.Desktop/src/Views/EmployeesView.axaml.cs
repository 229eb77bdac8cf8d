/*
 * Code-behind for the employees view; the constructor only loads its markup.
 */
using Avalonia.Controls;

namespace Oblevan.Desktop.Views;

/// <summary>Mitarbeiter: Bestand, Detail/Bearbeiten.</summary>
public partial class EmployeesView : UserControl
{
    public EmployeesView()
    {
        InitializeComponent();
    }
}
