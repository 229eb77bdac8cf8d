using Oblevan.Core.Constants;
using Oblevan.Core.Entities;

namespace Oblevan.Core.Sync;

/// <summary>One stretch of time of a given kind, between two marks.</summary>
internal readonly record struct WorkInterval(
    Guid EmployeeId,
    IntervalKind Kind,
    DateTimeOffset From,
    DateTimeOffset To)
{
    /// <summary>True when the interval has no end.</summary>
    public bool IsOpen => To == DateTimeOffset.MaxValue;

    /// <summary>True when the interval covers no time at all.</summary>
    public bool IsEmpty => To <= From;

    /// <summary>Whether this overlaps another interval of the same employee and kind.</summary>
    public bool Overlaps(WorkInterval other) =>
        EmployeeId == other.EmployeeId
        && Kind == other.Kind
        && !IsEmpty && !other.IsEmpty
        && From < other.To && other.From < To;
}

/// <summary>The intervals a change affects, and whether it arrived out of order.</summary>
internal readonly record struct TimelineChange(
    IReadOnlyList<WorkInterval> Intervals,
    bool IsOutOfOrder);
