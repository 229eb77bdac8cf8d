using Oblevan.Core.Services;

namespace Oblevan.Core.Export;

/// <summary>Stellt die Zeiten als Auswertung zusammen.</summary>
public interface IExportService
{
    /// <summary>Die Zeiten als Datei, dem Filter gemäß.</summary>
    Task<TimeExportFile> ExportTimesAsync(TimeRecordQuery query, string format,
        CancellationToken cancellationToken = default);
}
