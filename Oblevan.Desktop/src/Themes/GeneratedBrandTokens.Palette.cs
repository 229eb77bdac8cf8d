// Generierte Markenfarben. Nicht von Hand bearbeiten.
namespace Oblevan.Desktop.Themes;

public static partial class GeneratedBrandTokens
{
    /// <summary>
    /// Each scale step is its own brush, built once when the class is first used. Color.Parse
    /// throws on a malformed string, and that surfaces as a type initialization failure.
    /// </summary>
    public static readonly Avalonia.Media.SolidColorBrush Brand50 = new(Avalonia.Media.Color.Parse("#EEF2FF"));

    public static readonly Avalonia.Media.SolidColorBrush Brand100 = new(Avalonia.Media.Color.Parse("#E0E7FF"));

    public static readonly Avalonia.Media.SolidColorBrush Brand200 = new(Avalonia.Media.Color.Parse("#C7D2FE"));

    public static readonly Avalonia.Media.SolidColorBrush Brand300 = new(Avalonia.Media.Color.Parse("#A5B4FC"));

    public static readonly Avalonia.Media.SolidColorBrush Brand400 = new(Avalonia.Media.Color.Parse("#818CF8"));

    public static readonly Avalonia.Media.SolidColorBrush Brand500 = new(Avalonia.Media.Color.Parse("#6366F1"));

    public static readonly Avalonia.Media.SolidColorBrush Brand600 = new(Avalonia.Media.Color.Parse("#4F46E5"));

    public static readonly Avalonia.Media.SolidColorBrush Brand700 = new(Avalonia.Media.Color.Parse("#4338CA"));

    public static readonly Avalonia.Media.SolidColorBrush Brand800 = new(Avalonia.Media.Color.Parse("#312E81"));

    public static readonly Avalonia.Media.SolidColorBrush Brand900 = new(Avalonia.Media.Color.Parse("#1E1B4B"));

    /// <summary>
    /// Highest step of the brand scale; the accent, success and danger scales below use fewer or
    /// different steps.
    /// </summary>
    public static readonly Avalonia.Media.SolidColorBrush Brand950 = new(Avalonia.Media.Color.Parse("#12102E"));

    /// <summary>
    /// Declared after Brand950 although by number it sits between Brand700 and Brand800; BrandDark
    /// refers to it.
    /// </summary>
    public static readonly Avalonia.Media.SolidColorBrush Brand750 = new(Avalonia.Media.Color.Parse("#3730A3"));

    /// <summary>
    /// Accent runs from 50 to 900, without a 950 step.
    /// </summary>
    public static readonly Avalonia.Media.SolidColorBrush Accent50 = new(Avalonia.Media.Color.Parse("#FFFBEB"));

    public static readonly Avalonia.Media.SolidColorBrush Accent100 = new(Avalonia.Media.Color.Parse("#FEF3C7"));

    public static readonly Avalonia.Media.SolidColorBrush Accent200 = new(Avalonia.Media.Color.Parse("#FDE68A"));

    public static readonly Avalonia.Media.SolidColorBrush Accent300 = new(Avalonia.Media.Color.Parse("#FCD34D"));

    public static readonly Avalonia.Media.SolidColorBrush Accent400 = new(Avalonia.Media.Color.Parse("#FBBF24"));

    public static readonly Avalonia.Media.SolidColorBrush Accent500 = new(Avalonia.Media.Color.Parse("#F59E0B"));

    public static readonly Avalonia.Media.SolidColorBrush Accent600 = new(Avalonia.Media.Color.Parse("#D97706"));

    public static readonly Avalonia.Media.SolidColorBrush Accent700 = new(Avalonia.Media.Color.Parse("#B45309"));

    public static readonly Avalonia.Media.SolidColorBrush Accent800 = new(Avalonia.Media.Color.Parse("#92400E"));

    public static readonly Avalonia.Media.SolidColorBrush Accent900 = new(Avalonia.Media.Color.Parse("#78350F"));

    /// <summary>
    /// Success has only five steps, so a reference to a missing step such as Success300 will not
    /// compile.
    /// </summary>
    public static readonly Avalonia.Media.SolidColorBrush Success50 = new(Avalonia.Media.Color.Parse("#ECFDF5"));

    public static readonly Avalonia.Media.SolidColorBrush Success100 = new(Avalonia.Media.Color.Parse("#D1FAE5"));

    public static readonly Avalonia.Media.SolidColorBrush Success500 = new(Avalonia.Media.Color.Parse("#10B981"));

    public static readonly Avalonia.Media.SolidColorBrush Success600 = new(Avalonia.Media.Color.Parse("#059669"));

    public static readonly Avalonia.Media.SolidColorBrush Success700 = new(Avalonia.Media.Color.Parse("#047857"));

    /// <summary>
    /// Danger adds a 900 step that success lacks.
    /// </summary>
    public static readonly Avalonia.Media.SolidColorBrush Danger50 = new(Avalonia.Media.Color.Parse("#FEF2F2"));

    public static readonly Avalonia.Media.SolidColorBrush Danger100 = new(Avalonia.Media.Color.Parse("#FEE2E2"));

    public static readonly Avalonia.Media.SolidColorBrush Danger500 = new(Avalonia.Media.Color.Parse("#EF4444"));

    public static readonly Avalonia.Media.SolidColorBrush Danger600 = new(Avalonia.Media.Color.Parse("#DC2626"));

    public static readonly Avalonia.Media.SolidColorBrush Danger700 = new(Avalonia.Media.Color.Parse("#B91C1C"));

    public static readonly Avalonia.Media.SolidColorBrush Danger900 = new(Avalonia.Media.Color.Parse("#7F1D1D"));

    /// <summary>
    /// Ink is the full neutral scale from 50 to 950; Surface, Ink, Muted, Line, Idle and Offline
    /// all point into it.
    /// </summary>
    public static readonly Avalonia.Media.SolidColorBrush Ink50 = new(Avalonia.Media.Color.Parse("#F8FAFC"));

    public static readonly Avalonia.Media.SolidColorBrush Ink100 = new(Avalonia.Media.Color.Parse("#F1F5F9"));

    public static readonly Avalonia.Media.SolidColorBrush Ink200 = new(Avalonia.Media.Color.Parse("#E2E8F0"));

    public static readonly Avalonia.Media.SolidColorBrush Ink300 = new(Avalonia.Media.Color.Parse("#CBD5E1"));

    public static readonly Avalonia.Media.SolidColorBrush Ink400 = new(Avalonia.Media.Color.Parse("#94A3B8"));

    public static readonly Avalonia.Media.SolidColorBrush Ink500 = new(Avalonia.Media.Color.Parse("#64748B"));

    public static readonly Avalonia.Media.SolidColorBrush Ink600 = new(Avalonia.Media.Color.Parse("#475569"));

    public static readonly Avalonia.Media.SolidColorBrush Ink700 = new(Avalonia.Media.Color.Parse("#334155"));

    public static readonly Avalonia.Media.SolidColorBrush Ink800 = new(Avalonia.Media.Color.Parse("#1E293B"));

    public static readonly Avalonia.Media.SolidColorBrush Ink900 = new(Avalonia.Media.Color.Parse("#0F172A"));

    public static readonly Avalonia.Media.SolidColorBrush Ink950 = new(Avalonia.Media.Color.Parse("#020617"));

    /// <summary>
    /// Plain white, not part of any scale.
    /// </summary>
    public static readonly Avalonia.Media.SolidColorBrush White = new(Avalonia.Media.Color.Parse("#FFFFFF"));

    /// <summary>
    /// From here on the fields are aliases: each holds the same brush instance as its source, not a
    /// copy, because SolidColorBrush is a reference type.
    /// </summary>
    public static readonly Avalonia.Media.SolidColorBrush Brand = Brand600;

    /// <summary>
    /// Static initializers in one file run in text order, so each alias must follow the field it
    /// reads; placed above it, the source would still be null.
    /// </summary>
    public static readonly Avalonia.Media.SolidColorBrush BrandDark = Brand750;

    public static readonly Avalonia.Media.SolidColorBrush Accent = Accent500;

    /// <summary>
    /// Surface and Line take low ink steps, while Ink and Muted take high ones.
    /// </summary>
    public static readonly Avalonia.Media.SolidColorBrush Surface = Ink50;

    public static readonly Avalonia.Media.SolidColorBrush Ink = Ink900;

    public static readonly Avalonia.Media.SolidColorBrush Muted = Ink600;

    public static readonly Avalonia.Media.SolidColorBrush Line = Ink200;

    /// <summary>
    /// Running, Synced and Success share Success600. Brushes are mutable, so changing its Color
    /// would change all three.
    /// </summary>
    public static readonly Avalonia.Media.SolidColorBrush Running = Success600;

    /// <summary>
    /// Pause, Pending and Accent share Accent500.
    /// </summary>
    public static readonly Avalonia.Media.SolidColorBrush Pause = Accent500;

    /// <summary>
    /// Overbreak, SyncError and Danger share Danger600.
    /// </summary>
    public static readonly Avalonia.Media.SolidColorBrush Overbreak = Danger600;

    /// <summary>
    /// Idle uses Ink400, a step that no other alias uses.
    /// </summary>
    public static readonly Avalonia.Media.SolidColorBrush Idle = Ink400;

    public static readonly Avalonia.Media.SolidColorBrush Synced = Success600;

    public static readonly Avalonia.Media.SolidColorBrush Pending = Accent500;

    public static readonly Avalonia.Media.SolidColorBrush SyncError = Danger600;

    /// <summary>
    /// Offline shares Ink600 with Muted.
    /// </summary>
    public static readonly Avalonia.Media.SolidColorBrush Offline = Ink600;

    public static readonly Avalonia.Media.SolidColorBrush Success = Success600;

    /// <summary>
    /// Last alias; a new alias must reference a field declared above it.
    /// </summary>
    public static readonly Avalonia.Media.SolidColorBrush Danger = Danger600;
}
