using System;

namespace Oblevan.Core.Export;

/// <summary>
/// Hält die Zeilen des Berichts: je Buchung ein Tag, eine Uhrzeit, wer,
/// welches Projekt, Kommen oder Gehen, wie es kam und die Notiz.
/// </summary>
/// <param name="Day">Datum.</param>
/// <param name="Time">Uhrzeit.</param>
/// <param name="Employee">Mitarbeiter.</param>
/// <param name="Project">Projekt, leer ohne Projektbezug.</param>
/// <param name="Kind">Art, schon in Berichtssprache umgesetzt.</param>
/// <param name="Source">Herkunft, ebenso.</param>
/// <param name="Note">Notiz.</param>
public sealed record TimeReportRow(
    string Day, string Time, string Employee, string Project, string Kind, string Source, string Note);

/// <summary>
/// Hält je Mitarbeiter die Stunden des Zeitraums und das Soll, falls hinterlegt.
/// </summary>
/// <param name="Name">Anzeigename.</param>
/// <param name="WeeklyHours">Hinterlegte Woche in Stunden.</param>
/// <param name="Target">Soll des Zeitraums, leer ohne Arbeitstag.</param>
/// <param name="Gross">Stunden zwischen Kommen und Gehen.</param>
/// <param name="Break">Pausen, die als solche gebucht wurden.</param>
/// <param name="Net">Vergütete Stunden.</param>
/// <param name="Balance">Saldo zum Soll, leer ohne Soll.</param>
/// <param name="VacationDays">Urlaubstage im Zeitraum.</param>
public sealed record TimeReportEmployee(
    string Name, decimal WeeklyHours, TimeSpan? Target, TimeSpan Gross, TimeSpan Break, TimeSpan Net,
    TimeSpan? Balance, decimal VacationDays)
{
    /// <summary>Soll in deutscher Minutenschreibweise.</summary>
    public string TargetText => Text(Target) ?? "–";

    /// <summary>Brutto in deutscher Minutenschreibweise.</summary>
    public string GrossText => Text(Gross) ?? "–";

    /// <summary>Pause in deutscher Minutenschreibweise.</summary>
    public string BreakText => Text(Break) ?? "–";

    /// <summary>Netto in deutscher Minutenschreibweise.</summary>
    public string NetText => Text(Net) ?? "–";

    /// <summary>Saldo mit Vorzeichen, leer ohne Soll.</summary>
    public string BalanceText => Balance is not { } saldo
        ? "–"
        : (saldo < TimeSpan.Zero ? "-" : "+") + Text(saldo.Duration());

    /// <summary>Urlaubstage ohne überflüssige Nachkommastellen.</summary>
    public string VacationText => VacationDays.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Hours are the truncated total, so they run past 24: 26 h 5 min gives "26:05" and 90 min
    /// gives "1:30". Seconds are dropped, not rounded: 1:29:59 gives "1:29". Only the minutes are
    /// made absolute, so a negative span under one hour would lose its sign. BalanceText therefore
    /// passes saldo.Duration() and adds "+" or "-" itself. Null yields null, which the properties
    /// show as "–".
    /// </summary>
    private static string? Text(TimeSpan? wert) => wert is not { } spanne
        ? null
        : string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"{(int)spanne.TotalHours}:{Math.Abs(spanne.Minutes):00}");
}
