namespace Oblevan.Contracts.Responses;

/// <summary>The result of synchronizing a batch of entries: what the server accepted, what it rejected, and any conflicts.</summary>
public sealed record SyncResult(
    int Accepted,
    int AlreadyKnown,
    int Rejected,
    int Conflicts,
    DateTimeOffset ServerTimestamp,
    IReadOnlyList<ConflictDto> ConflictDetails)
{
    /// <summary>
    /// Not a constructor parameter, so a result built without it gets an empty list rather than
    /// null.
    /// </summary>
    public IReadOnlyList<SyncEntryResult> Entries { get; init; } = [];
}
