/*
 * Code-behind for a user control whose only logic loads its XAML-defined layout when constructed.
 */
using System.Diagnostics.CodeAnalysis;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Oblevan.Desktop.ViewModels;

namespace Oblevan.Desktop.Views;

public partial class CompanyView : UserControl
{
    public CompanyView()
    {
        // Builds the XAML-declared controls, so they exist before anything uses this view.
        InitializeComponent();
    }
}
