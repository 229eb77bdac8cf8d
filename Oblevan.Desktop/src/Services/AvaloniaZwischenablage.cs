using Avalonia.Controls;
using Avalonia.Input.Platform;

namespace Oblevan.Desktop.Services;

/// <summary>
/// <see cref="IZwischenablage"/> auf Avalonias Zwischenablage. Ist keine Zwischenablage
/// erreichbar, geschieht nichts.
/// </summary>
public sealed class AvaloniaZwischenablage : IZwischenablage
{
    private Window _fenster;

    public AvaloniaZwischenablage(Window fenster) => _fenster = fenster;

    public async Task KopiereAsync(string text)
    {
        // Null is rejected even when no clipboard is available, so the same calls fail on every
        // platform.
        ArgumentNullException.ThrowIfNull(text);

        // Clipboard can be null on a window without platform clipboard access.
        var brett = _fenster.Clipboard;
        if (brett is not null)
        {
            await brett.SetTextAsync(text);
        }
    }
}
