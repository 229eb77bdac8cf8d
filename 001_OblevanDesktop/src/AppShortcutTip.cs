using Avalonia;
using Avalonia.Media;

namespace Oblevan.Desktop;

internal static class AppShortcutTip
{
    public static AttachedProperty<OsShortcutParts> PartsProperty { get; } =
        AvaloniaProperty.RegisterAttached<OsShortcutParts>(
            "Parts", typeof(AppShortcutTip), typeof(Avalonia.Controls.Control));

    /// <summary>
    /// Replaces the element's tooltip with a newly built panel on every call; the value is not kept
    /// in PartsProperty.
    /// </summary>
    public static void SetParts(Avalonia.Controls.Control element, OsShortcutParts value)
    {
        global::Avalonia.Controls.ToolTip.SetTip(element, BuildTip(value));
    }

    /// <summary>
    /// Two lines: the base label in semi-bold above the key text in the mono font.
    /// </summary>
    private static object BuildTip(OsShortcutParts p)
    {
        Avalonia.Controls.StackPanel stack = new()
        {
            Orientation = Avalonia.Layout.Orientation.Vertical,
            Spacing = 0,
        };
        Avalonia.Controls.TextBlock bold = new()
        {
            Text = p.Base,
            FontWeight = FontWeight.SemiBold,
        };
        Avalonia.Controls.TextBlock mono = new()
        {
            Text = p.Mono,
            FontFamily = AppFonts.Mono,
        };
        stack.Children.Add(bold);
        stack.Children.Add(mono);
        return stack;
    }
}
