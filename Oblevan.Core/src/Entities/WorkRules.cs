using Oblevan.Core.Exceptions;

namespace Oblevan.Core.Entities;

/// <summary>Die <b>verrechenbare Arbeit je Kalenderwoche</b> und der <b>Urlaubsanspruch je Jahr</b>.</summary>
/// <remarks>
///     Zwei Größen, bewusst nichts anderes – <b>kein</b> Pausenprofil, <b>keinerlei</b> Arbeitszeitrecht-Regelwerk. Es gibt
///     keine Regelpause, keinen Zuschlag, keine Höchstarbeitszeit. Oblevan hält die verrechenbare Arbeitszeit und den
///     Anspruch fest und rechnet an ihnen – nicht mehr.
/// </remarks>
public sealed class WorkRules
{
    /// <summary>Die <b>verrechenbaren Stunden je Woche</b>; ohne Angabe <see cref="DefaultWeeklyHours" />.</summary>
    public decimal WeeklyHours
    {
        get;
        private set;
    } = DefaultWeeklyHours;

    /// <summary>Der <b>Urlaubsanspruch je Jahr</b> in Tagen; ohne Angabe <see cref="DefaultVacationDays" />.</summary>
    public decimal VacationDays
    {
        get;
        private set;
    } = DefaultVacationDays;

    /// <summary>Setzt beide Werte nach Prüfung.</summary>
    public void Set(decimal weeklyHours, decimal vacationDays)
    {
        // Both values are checked before either property is written, so a rejected pair leaves the
        // earlier values in place.
        EnsureValid(weeklyHours, vacationDays);
        WeeklyHours = weeklyHours;
        VacationDays = vacationDays;
    }

    /// <summary>Ein geprüftes Wertepaar.</summary>
    public static WorkRules From(decimal weeklyHours, decimal vacationDays)
    {
        // The new instance starts at the defaults, which Set then overwrites.
        var rules = new WorkRules();
        rules.Set(weeklyHours, vacationDays);
        return rules;
    }

    /// <summary>
    ///     Die <b>wirksame</b> Regel einer Kraft: ihre Abweichung – das kann jede der beiden Kennzahlen sein –
    ///     oder nichts, dann gilt der Betrieb unverändert.
    /// </summary>
    public static WorkRules Effective(WorkRules company, decimal? weeklyHours, decimal? vacationDays)
    {
        ArgumentNullException.ThrowIfNull(company);
        // Each missing override falls back to the company value on its own. For example, company
        // 40/30 with weeklyHours 20 and no vacationDays gives 20 hours and 30 days. The result is
        // a new, re-checked instance, and company is not changed.
        return From(weeklyHours ?? company.WeeklyHours, vacationDays ?? company.VacationDays);
    }

    /// <summary>Lehnt Werte außerhalb der plausiblen Grenzen ab.</summary>
    public static void EnsureValid(decimal weeklyHours, decimal vacationDays)
    {
        // Weekly hours must be above 0 and at most 168; zero hours is rejected.
        if (weeklyHours is <= 0 or > MaxWeeklyHours)
        {
            throw new ValidationException(nameof(weeklyHours), $"Die Sollstunden je Woche müssen zwischen 0 und {MaxWeeklyHours} liegen.");
        }

        // Unlike the hours, zero vacation days is allowed; 366 is the inclusive limit.
        if (vacationDays is < 0 or > MaxVacationDays)
        {
            throw new ValidationException(nameof(vacationDays), $"Der Urlaubsanspruch muss zwischen 0 und {MaxVacationDays} Tagen liegen.");
        }
    }

    /// <summary>Von Menschen lesbar.</summary>
    public string OneLine => $"{WeeklyHours:0.##} Std./Woche, {VacationDays:0.#} Urlaubstage";

    /// <summary>Die Stunden je Woche ohne Angabe.</summary>
    public const decimal DefaultWeeklyHours = 40m;

    /// <summary>Die Urlaubstage je Jahr ohne Angabe.</summary>
    public const decimal DefaultVacationDays = 30m;

    /// <summary>Mehr Stunden hat eine Woche nicht.</summary>
    public const decimal MaxWeeklyHours = 168m;

    /// <summary>Mehr Tage hat ein Jahr nicht.</summary>
    public const decimal MaxVacationDays = 366m;
}
