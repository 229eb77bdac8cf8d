namespace Oblevan.Desktop.Views.Controls;

using Avalonia.Controls;

/// <summary>
///     Das Eingabe-Feld fuer eine Adresse: Strasse und Hausnummer, PLZ und Ort, dazu auf Wunsch der Standort
///     als Breiten- und Laengengrad. Die Felder sind an den Datenkontext gebunden; gerechnet wird hier nichts.
/// </summary>
public partial class AddressForm : UserControl {
    public AddressForm() {
        // Loads the markup. Its compiled bindings expect an AddressFormViewModel as the data
        // context.
        InitializeComponent();
    }
}
