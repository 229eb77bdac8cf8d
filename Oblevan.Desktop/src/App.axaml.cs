/*
 * Builds the main window once the classic desktop lifetime exists. A DesktopHost is started and
 * handed to the view model. If starting throws, the window gets an error-state view model carrying
 * the exception message instead.
 */
using System;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Oblevan.Desktop.Data;
using Oblevan.Desktop.ViewModels;
using Oblevan.Desktop.Views;

namespace Oblevan.Desktop;

public class App : Application
{
    private DesktopHost? _host;

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = BaueFenster();
            // _host stays null when starting failed, so disposal on exit is skipped in that case.
            desktop.Exit += (_, _) => _host?.Dispose();
        }
        base.OnFrameworkInitializationCompleted();
    }

    private MainWindow BaueFenster()
    {
        try
        {
            _host = DesktopHost.Start(null, LicenceActivation.FromEnvironment());
            return new MainWindow { DataContext = new MainWindowViewModel(_host) };
        }
        catch (Exception exception)
        {
            return new MainWindow
            {
                DataContext = MainWindowViewModel.MitFehler(
                    $"Der Datenordner ist nicht bereit: {exception.Message}")
            };
        }
    }
}
