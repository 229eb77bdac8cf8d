/*
 * Produces an export file for a time record query in the requested format. It loads the matching
 * records plus employees and projects (called with true) and turns ids into display names. For
 * "Excel" or "Pdf" it has TimeReportBuilder build a summary that the matching writer renders; any
 * other format string goes to TimeExportWriter as flat rows. When a company record exists, an
 * audit entry naming the format and record count is added and saved through the record store. The
 * injected clock supplies both the export time and the audit timestamp.
 */
using Oblevan.Core.Export;
using Oblevan.Core.Interfaces;
using Oblevan.Core.Services;

namespace Oblevan.Infrastructure.Export;

public sealed class TimeExportService : IExportService
{
    private readonly ITimeRecordStore _records;
    private readonly IMasterDataStore _masterData;
    private readonly ICurrentUserService _user;
    private readonly TimeProvider _clock;

    /// <summary>
    /// Every dependency is required; a null argument throws here rather than at export time.
    /// </summary>
    public TimeExportService(
        ITimeRecordStore records,
        IMasterDataStore masterData,
        ICurrentUserService user,
        TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(records);
        ArgumentNullException.ThrowIfNull(masterData);
        ArgumentNullException.ThrowIfNull(user);
        ArgumentNullException.ThrowIfNull(clock);
        _records = records;
        _masterData = masterData;
        _user = user;
        _clock = clock;
    }

    public async Task<TimeExportFile> ExportTimesAsync(Oblevan.Core.Services.TimeRecordQuery query, string format, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);
        var records = await _records.ListAsync(query, cancellationToken);
        var employees = await _masterData.ListEmployeesAsync(true, cancellationToken);
        var projects = await _masterData.ListProjectsAsync(true, cancellationToken);
        // ToDictionary throws if two employees share an Id, and the same holds for projects below.
        var employeeNames = employees.ToDictionary(person => person.Id, person => person.Name);
        // A project with Code "P7" and Name "Bau" shows as "P7 Bau"; with a blank code only the
        // name is used.
        var projectNames = projects.ToDictionary(
            project => project.Id,
            project => string.IsNullOrWhiteSpace(project.Code) ? project.Name : $"{project.Code} {project.Name}");
        // An employee or project id missing from the loaded master data shows as "unbekannt",
        // while a record without a project keeps a null project name.
        var rows = records.Select(record => new TimeExportRow(
            record.Id,
            record.EventTimestamp,
            record.EmployeeId,
            employeeNames.GetValueOrDefault(record.EmployeeId, "unbekannt"),
            record.ProjectId,
            record.ProjectId is Guid projectId ? projectNames.GetValueOrDefault(projectId, "unbekannt") : null,
            record.EventType,
            record.TimeSource,
            record.Note,
            record.SyncStatus,
            record.Version)).ToArray();
        // Without a company record the report shows an empty company name, and no audit entry is
        // written further down.
        var company = await _masterData.FindCompanyAsync(cancellationToken);
        // Times in the export are interpreted in the server process's local time zone.
        var context = new TimeExportContext(
            company?.Name ?? string.Empty,
            query,
            _clock.GetUtcNow(),
            TimeZoneInfo.Local);

        // The format match is exact and case-sensitive, so "pdf" goes to TimeExportWriter. The
        // holiday calendar is loaded only on the report branch.
        TimeExportFile file = format is "Excel" or "Pdf"
            ? Bericht(
                format,
                context,
                records,
                employees,
                projectNames,
                company?.WorkRules,
                await KalenderAsync(company, cancellationToken))
            : TimeExportWriter.Write(rows, format, context);
        // The audit entry is recorded against the company's Tenant entity and names the current
        // user and IP address.
        if (company is not null)
        {
            _records.AddAuditEntry(Oblevan.Core.Entities.AuditLogEntry.Create(
                nameof(Oblevan.Core.Entities.Tenant),
                company.Id,
                "Exported",
                reason: $"Zeiten als {format} ausgegeben: {file.RecordCount} Einträge.",
                tenantId: company.Id,
                performedBy: _user.EmployeeId,
                ipAddress: _user.IpAddress,
                timestamp: _clock.GetUtcNow()));
            // Saving happens only after the file has been built, so an export that throws leaves
            // no audit record.
            await _records.SaveChangesAsync(cancellationToken);
        }

        return file;
    }

    /// <summary>
    /// Uses the region "none" when there is no company, and adds the company's own holidays as
    /// extra days.
    /// </summary>
    private async Task<WorkCalendar> KalenderAsync(Oblevan.Core.Entities.Tenant? firma, CancellationToken cancellationToken)
    {
        var carriedHolidays = await _masterData.ListCompanyHolidaysAsync(cancellationToken);
        return new WorkCalendar(
            firma?.HolidayRegion ?? "none",
            carriedHolidays.Select(tag => new Holiday(tag.Day, tag.Name)));
    }

    /// <summary>
    /// Falls back to the default weekly hours and vacation days when the company has no work rules,
    /// and reports the raw record count rather than the number of report rows.
    /// </summary>
    private static TimeExportFile Bericht(
        string format,
        TimeExportContext context,
        IReadOnlyList<Oblevan.Core.Entities.TimeRecord> records,
        IReadOnlyList<Oblevan.Core.Entities.Employee> mitarbeiter,
        IReadOnlyDictionary<Guid, string> projektnamen,
        Oblevan.Core.Entities.WorkRules? firmenregeln,
        WorkCalendar kalender)
    {
        var report = TimeReportBuilder.Build(
            records,
            mitarbeiter.ToDictionary(person => person.Id),
            projektnamen,
            firmenregeln ?? Oblevan.Core.Entities.WorkRules.From(Oblevan.Core.Entities.WorkRules.DefaultWeeklyHours, Oblevan.Core.Entities.WorkRules.DefaultVacationDays),
            kalender,
            context);
        // Only "Excel" and "Pdf" reach this point, so every format other than "Excel" produces the
        // PDF.
        return format == "Excel"
            ? new TimeExportFile(
                TimeExportWriter.FileName(context, "xlsx"),
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                ExcelReportWriter.Erzeugen(report),
                records.Count)
            : new TimeExportFile(
                TimeExportWriter.FileName(context, "pdf"),
                "application/pdf",
                PdfReportWriter.Erzeugen(report),
                records.Count);
    }
}
