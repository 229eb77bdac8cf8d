using Oblevan.Core.Sync;

namespace Oblevan.Core.Interfaces;

/// <summary>Prüft eingehende Erfassungen und rechnet sie ein.</summary>
public interface ISyncEngine
{
    /// <summary>Wendet die eingehenden Erfassungen im gegebenen Zusammenhang an.</summary>
    SyncOutcome Apply(SyncContext context, IReadOnlyList<IncomingTimeRecord> incoming);
}
