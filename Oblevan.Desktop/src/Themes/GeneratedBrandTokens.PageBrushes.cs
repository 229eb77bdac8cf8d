/*
 * Supplies design-token brushes as static properties. Each getter builds a new
 * ImmutableSolidColorBrush from a packed ARGB value on every access, so callers such as AppColors
 * get equal but separate, unchangeable instances.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Oblevan.Desktop.Themes;

/// <summary>Design-Token-<see cref="IBrush"/>s, generiert aus der Design-Quelle.
/// Nur vom Release-Gate geschrieben — von Hand nicht ändern.</summary>
public static partial class GeneratedBrandTokens
{
    public static IBrush BgPrint => new ImmutableSolidColorBrush(Color.FromUInt32(0xFFFFFFFFu));

    public static IBrush Bg => new ImmutableSolidColorBrush(Color.FromUInt32(0xFFEFF1F0u));
    public static IBrush Text => new ImmutableSolidColorBrush(Color.FromUInt32(0xFF1A1D1Fu));
    public static IBrush Warning => new ImmutableSolidColorBrush(Color.FromUInt32(0xFFC58108u));
    public static IBrush CardBg => new ImmutableSolidColorBrush(Color.FromUInt32(0xFFFFFFFFu));
    public static IBrush Subtle => new ImmutableSolidColorBrush(Color.FromUInt32(0xFFF6F7F7u));
    public static IBrush Border => new ImmutableSolidColorBrush(Color.FromUInt32(0xFFE0E3E1u));
    public static IBrush BorderStrong => new ImmutableSolidColorBrush(Color.FromUInt32(0xFFCCD0CCu));
    /// <summary>
    /// Color.FromUInt32 reads the top byte as alpha. Here 0x7F makes the stripe about half
    /// transparent, so it tints rows over what lies beneath, unlike the opaque 0xFF tokens.
    /// </summary>
    public static IBrush BgStripe => new ImmutableSolidColorBrush(Color.FromUInt32(0x7FF6F7F7u));
    public static IBrush Text2 => new ImmutableSolidColorBrush(Color.FromUInt32(0xFF44494Cu));
}
