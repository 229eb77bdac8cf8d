namespace Oblevan.Core.Services;

/// <summary>Zeitsummen: Gesamtzeit inklusive Pause (Brutto), Pausenzeit und Zeit ohne Pause (Netto).</summary>
public sealed record WorkTimeSummary(TimeSpan Gross, TimeSpan Break)
{
    /// <summary>Die Zeit ohne Pause (Bruttozeit abzueglich Pausenzeit).</summary>
    public TimeSpan Net => Gross - Break;

    /// <summary>Gesamtzeit inklusive Pause (Brutto) in Stunden, kaufmaennisch auf zwei Nachkommastellen gerundet.</summary>
    public decimal GrossHours => Round(Gross);

    /// <summary>Pausenzeit in Stunden, kaufmaennisch auf zwei Nachkommastellen gerundet.</summary>
    public decimal BreakHours => Round(Break);

    /// <summary>Zeit ohne Pause (Netto) in Stunden, kaufmaennisch auf zwei Nachkommastellen gerundet.</summary>
    public decimal NetHours => Round(Net);

    /// <summary>
    /// Hours are rounded half away from zero to two places. Each property rounds separately.
    /// Example: 20 min gross, 10 min break: 0.33, 0.17 and 0.17, not 0.16.
    /// </summary>
    private static decimal Round(TimeSpan value) => decimal.Round((decimal)value.TotalHours, 2, MidpointRounding.AwayFromZero);
}
