using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace Oblevan.Desktop.Views;

public partial class EmployeePickerView : UserControl
{
    public EmployeePickerView()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Removing before adding keeps exactly one handler, so repeated DataContext changes never
        // apply a keystroke twice.
        SearchBox.RemoveHandler(TextInputEvent, OnSearchTextInput);
        SearchBox.AddHandler(TextInputEvent, OnSearchTextInput);
    }

    private void OnSearchTextInput(object? sender, TextInputEventArgs e)
    {
        // Input events with no text are dropped before reaching the view model.
        if (string.IsNullOrEmpty(e.Text))
        {
            return;
        }
        if (DataContext is ViewModels.EmployeesViewModel vm)
        {
            ViewModels.EmployeesViewModel.ApplyTextInput(vm, e.Text);
        }
    }
}
