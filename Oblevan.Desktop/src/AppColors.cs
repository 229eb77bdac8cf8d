using Avalonia.Media;
using Oblevan.Desktop.Themes;

namespace Oblevan.Desktop;

/// <summary>SE-Farben, generiert aus der Design-Quelle.
/// Quelle: oblevan-design-2/project/colors_and_type.css (:root → wire-oblevan.css).
/// App-Farbwerte nie von Hand andern — Design-Quelle ändern, Token neu generieren.</summary>
public static class AppColors
{
    /// <summary>
    /// Each page colour reads its token on every access, so a regenerated token applies without any
    /// change here.
    /// </summary>
    public static IBrush BgPage => GeneratedBrandTokens.Bg;
    public static IBrush BgCard => GeneratedBrandTokens.CardBg;
    public static IBrush BgMuted => GeneratedBrandTokens.Muted;
    public static IBrush BgSubtle => GeneratedBrandTokens.Subtle;

    public static IBrush Border => GeneratedBrandTokens.Border;
    public static IBrush BorderStrong => GeneratedBrandTokens.BorderStrong;

    public static IBrush TextPrimary => GeneratedBrandTokens.Text;
    public static IBrush TextSecondary => GeneratedBrandTokens.Text2;
    /// <summary>
    /// Same token as BgMuted, so changing Muted in the design source moves muted text and muted
    /// backgrounds together.
    /// </summary>
    public static IBrush TextMuted => GeneratedBrandTokens.Muted;

    // Zugriffe über GeneratedBrandTokens, API unverändert per Delegation.
    public static IBrush Success => GeneratedBrandTokens.Success;
    public static IBrush Warning => GeneratedBrandTokens.Warning;
    /// <summary>
    /// Exposed as Error but maps to the Danger token.
    /// </summary>
    public static IBrush Error => GeneratedBrandTokens.Danger;

    public static IBrush RowAltBackground => GeneratedBrandTokens.BgStripe;
}
