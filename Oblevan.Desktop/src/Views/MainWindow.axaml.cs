/*
 * Once opened, the window gives its view model file-picker and clipboard services bound to itself,
 * and keeps the view model's compact flag in step with its width.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Oblevan.Desktop.ViewModels;

namespace Oblevan.Desktop.Views;

public partial class MainWindow : Window
{
    // Unterhalb dieser Breite wechselt die Navigation von der Seitenleiste in
    // eine waagerechte Leiste über dem Inhalt.
    private const double BreiteFuerSeitlicheNavigation = 840;

    public MainWindow()
    {
        InitializeComponent();
        SizeChanged += AufGroesseGeaendert;
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        if (DataContext is MainWindowViewModel vm)
        {
            vm.SetDateiauswahl(new Services.AvaloniaDateiauswahl(this));
            vm.SetZwischenablage(new Services.AvaloniaZwischenablage(this));
            // Sets the flag once at opening, so it is correct before any resize happens.
            vm.IsCompact = ClientSize.Width < BreiteFuerSeitlicheNavigation;
        }
    }

    private void AufGroesseGeaendert(object? absender, SizeChangedEventArgs e)
    {
        if (DataContext is MainWindowViewModel vm)
        {
            // Strict comparison: a width of exactly 840 keeps the side navigation. Does nothing
            // while no view model is attached.
            vm.IsCompact = e.NewSize.Width < BreiteFuerSeitlicheNavigation;
        }
    }

}
