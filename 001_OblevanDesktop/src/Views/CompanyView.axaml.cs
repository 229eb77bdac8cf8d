using System.Diagnostics.CodeAnalysis;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Oblevan.Contracts.Dto;
using Oblevan.Desktop.ViewModels;

namespace Oblevan.Desktop.Views;

public class CompanyView : UserControl
{
    public CompanyView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Loads the paired CompanyView.axaml; passing false leaves the control without its
    /// markup-defined content.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
