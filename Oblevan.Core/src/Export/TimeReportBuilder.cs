/*
 * Builds a time report from raw bookings: one display row per booking in chronological order, then
 * one summary per employee who has bookings, then company totals. Rows and summaries both come
 * from the same record list, so an employee without bookings gets no summary. Targets and balances
 * are computed only when the query has both From and To; otherwise they stay null throughout.
 */
using Oblevan.Core.Entities;
using Oblevan.Core.Services;

namespace Oblevan.Core.Export;

/// <summary>
/// Zusammenstellung des Zeitverlaufs.
/// </summary>
public static class TimeReportBuilder
{
    public static TimeReport Build(
        IReadOnlyList<TimeRecord> records,
        IReadOnlyDictionary<Guid, Employee> employees,
        IReadOnlyDictionary<Guid, string> projectNames,
        WorkRules companyRules,
        WorkCalendar calendar,
        TimeExportContext context,
        TimeCalculationService? calculation = null)
    {
        ArgumentNullException.ThrowIfNull(records);
        ArgumentNullException.ThrowIfNull(employees);
        ArgumentNullException.ThrowIfNull(projectNames);
        ArgumentNullException.ThrowIfNull(companyRules);
        ArgumentNullException.ThrowIfNull(calendar);
        ArgumentNullException.ThrowIfNull(context);

        TimeCalculationService calc = calculation ?? new TimeCalculationService();
        bool range = context.Query.From.HasValue && context.Query.To.HasValue;

        // Sorting by CreatedAt after EventTimestamp keeps bookings with identical timestamps in a
        // repeatable order.
        TimeReportRow[] rows = [.. records
            .OrderBy(record => record.EventTimestamp)
            .ThenBy(record => record.CreatedAt)
            .Select(record =>
            {
                // Converting to context.Zone makes the day and time columns show local wall-clock
                // time; the invariant culture keeps the formats fixed regardless of the server's
                // culture.
                DateTimeOffset local = TimeZoneInfo.ConvertTime(record.EventTimestamp, context.Zone);
                return new TimeReportRow(
                    Day: local.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture),
                    Time: local.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture),
                    Employee: Name(employees, record.EmployeeId),
                    Project: record.ProjectId is { } project
                        ? projectNames.GetValueOrDefault(project, "unbekannt")
                        : "–",
                    Kind: TimeLabels.Event(record.EventType),
                    Source: TimeLabels.Source(record.TimeSource),
                    Note: record.Note ?? string.Empty);
            })];

        List<TimeReportEmployee> employeeSummaries = [];
        WorkTimeSummary total = new(TimeSpan.Zero, TimeSpan.Zero);
        // A null start means every later addition also yields null, so the total target appears
        // only for a closed range.
        TimeSpan? totalTarget = range ? TimeSpan.Zero : null;

        foreach (IGrouping<Guid, TimeRecord> group in records.GroupBy(record => record.EmployeeId))
        {
            Employee? employee = employees.GetValueOrDefault(group.Key);
            // An employee missing from the dictionary passes null overrides, so the company rules
            // are used for that employee's bookings.
            WorkRules rules = WorkRules.Effective(
                companyRules, employee?.WeeklyHours, employee?.VacationDays);
            WorkTimeSummary summary = range
                ? calc.CalculateWorkHours(group, context.Query.From!.Value, context.Query.To!.Value)
                : calc.CalculateWorkHours(group);
            // Per-employee weekly hours feed the target, so two employees in the same period can
            // have different targets.
            TimeSpan? target = range
                ? TargetHours.ForPeriod(rules.WeeklyHours, calendar, context.Zone,
                    context.Query.From!.Value, context.Query.To!.Value)
                : null;

            // An unknown employee is listed as "unbekannt"; several unknown ids become separate
            // rows with that same name.
            employeeSummaries.Add(new TimeReportEmployee(
                Name: employee?.Name ?? Name(employees, group.Key),
                WeeklyHours: rules.WeeklyHours,
                Target: target,
                Gross: summary.Gross,
                Break: summary.Break,
                Net: summary.Net,
                Balance: target is { } t ? summary.Net - t : null,
                VacationDays: rules.VacationDays));

            total = new WorkTimeSummary(total.Gross + summary.Gross, total.Break + summary.Break);
            // A missing target adds zero instead of discarding the running sum.
            totalTarget = totalTarget is { } sum ? sum + (target ?? TimeSpan.Zero) : null;
        }

        // To is printed one day earlier, as an exclusive end. For example, From 01.03 and To 01.04
        // prints "01.03.… bis 31.03.…". Both bounds are formatted in context.Zone, as the rows are.
        string period = range
            ? TimeZoneInfo.ConvertTime(context.Query.From!.Value, context.Zone).ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture) + " bis "
              + TimeZoneInfo.ConvertTime(context.Query.To!.Value, context.Zone).AddDays(-1).ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture)
            : "alle Einträge";

        // Employee summaries are sorted by name in the current culture, while rows stay in time
        // order.
        return new TimeReport(
            Company: context.CompanyName,
            Period: period,
            GeneratedAt: context.GeneratedAt,
            Employees: [.. employeeSummaries.OrderBy(zeile => zeile.Name, StringComparer.CurrentCulture)],
            Rows: rows,
            Total: total,
            TotalTarget: totalTarget,
            TotalBalance: totalTarget is { } t2 ? total.Net - t2 : null);
    }

    /// <summary>
    /// Shared fallback for rows and summaries, so both print the same placeholder for an unknown
    /// id.
    /// </summary>
    private static string Name(IReadOnlyDictionary<Guid, Employee> employees, Guid id) =>
        employees.TryGetValue(id, out Employee? employee) ? employee.Name : "unbekannt";
}
