using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Oblevan.Desktop.ViewModels;

namespace Oblevan.Desktop.Views;

public partial class DashboardView : UserControl
{
    /// <summary>
    /// While true, both notification handlers ignore every change.
    /// </summary>
    private bool _unsubscribed;

    public DashboardView()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // A DashboardViewModel shows only panels; a DashboardScreenViewModel shows alerts and
        // panels.
        if (DataContext is DashboardViewModel vm)
        {
            vm.PropertyChanged += OnVmPropertyChanged;
            RenderPanels(vm);
        }
        else if (DataContext is DashboardScreenViewModel screenVm)
        {
            screenVm.PropertyChanged += OnScreenPropertyChanged;
            RenderAlerts(screenVm);
            RenderPanels(screenVm);
        }
    }

    private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (!_unsubscribed && e.PropertyName == nameof(DashboardViewModel.Panels) && sender is DashboardViewModel vm)
        {
            RenderPanels(vm);
        }
    }

    private void OnScreenPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (_unsubscribed || sender is not DashboardScreenViewModel vm)
        {
            return;
        }

        // An Alerts change redraws the panels as well as the alert list.
        if (e.PropertyName == nameof(DashboardScreenViewModel.Alerts))
        {
            RenderAlerts(vm);
            RenderPanels(vm);
        }

        // Not else-if, but one notification carries one name, so at most one branch runs.
        if (e.PropertyName == nameof(DashboardScreenViewModel.Period))
        {
            RenderPanels(vm);
        }
    }

    private void RenderAlerts(DashboardScreenViewModel vm)
    {
        Avalonia.Controls.Border border = dashboardAlerts;
        StackPanel panel = dashboardAlertsPanel;

        // Visibility is set and old items are cleared before the early return, so an empty list
        // hides the box without stale entries.
        border.IsVisible = vm.HasAlerts;
        panel.Children.Clear();

        if (!vm.HasAlerts)
        {
            return;
        }

        foreach (ViewModels.AlertItem item in vm.Alerts)
        {
            StackPanel itemPanel = new()
            {
                Orientation = Avalonia.Layout.Orientation.Vertical,
                Spacing = 2,
            };
            itemPanel.Children.Add(new TextBlock
            {
                Text = item.Text,
                TextWrapping = TextWrapping.Wrap,
                Foreground = item.Kind == AlertKind.Error ? AppColors.Error : AppColors.Success,
            });
            // The muted detail line is added only when Detail is non-empty.
            if (!string.IsNullOrEmpty(item.Detail))
            {
                itemPanel.Children.Add(new TextBlock
                {
                    Text = item.Detail,
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = AppColors.TextMuted,
                    FontSize = 12,
                });
            }
            panel.Children.Add(itemPanel);
        }
    }

    private void RenderPanels(DashboardViewModel vm)
    {
        Grid container = dashboardPanels;
        TextBlock empty = dashboardPanelsEmpty;

        // Old cards are removed before the empty check, so the empty text never shows next to
        // stale panels.
        container.Children.Clear();
        bool hasPanels = vm.Panels.Count > 0;
        empty.IsVisible = !hasPanels;

        if (!hasPanels)
        {
            return;
        }

        // Builds one star column per panel, then inserts 16 px gutters between them. With 3
        // panels: *,*,* becomes *,16,*,16,*.
        container.ColumnDefinitions.Clear();
        foreach (PanelGroup group in vm.Panels)
        {
            container.ColumnDefinitions.Add(
                new ColumnDefinition(GridLength.Star));
        }
        for (int i = 1; i < vm.Panels.Count; i++)
        {
            // Index i*2-1 accounts for the gutters already inserted: i=1 goes to 1, and i=2 goes
            // to 3.
            container.ColumnDefinitions.Insert(
                i * 2 - 1,
                new ColumnDefinition(16, GridUnitType.Pixel));
        }

        for (int colIndex = 0; colIndex < vm.Panels.Count; colIndex++)
        {
            PanelGroup group = vm.Panels[colIndex];
            // Thickness 0 removes any border the card class would draw.
            Border border = new()
            {
                Classes = { "card" },
                BorderThickness = new Thickness(0),
                [Grid.ColumnProperty] = colIndex * 2,
            };
            StackPanel panel = new()
            {
                Orientation = Avalonia.Layout.Orientation.Vertical,
                Spacing = 10,
            };
            panel.Children.Add(new TextBlock
            {
                Text = group.Title,
                Classes = { "h2" },
            });

            foreach (PanelItem item in group.Items)
            {
                panel.Children.Add(new TextBlock
                {
                    Text = item.Label,
                    Foreground = AppColors.TextMuted,
                    FontSize = 14,
                });
                panel.Children.Add(new TextBlock
                {
                    Text = item.Value,
                    TextWrapping = TextWrapping.Wrap,
                });
            }

            border.Child = panel;
            container.Children.Add(border);
        }
    }
}
