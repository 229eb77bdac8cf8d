/*
 * Labels a time interval as either work or a break.
 */
namespace Oblevan.Core.Sync;

/// <summary>
/// Internal, so only code in the same assembly can use it.
/// </summary>
internal enum IntervalKind { Work, Break }
