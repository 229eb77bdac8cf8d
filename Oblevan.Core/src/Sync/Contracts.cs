using Oblevan.Core.Constants;
using Oblevan.Core.Entities;
using Oblevan.Core.Exceptions;
using System.Globalization;

namespace Oblevan.Core.Sync;

/// <summary>The outcome of presenting one record to another ledger.</summary>
public sealed record SyncDecision(
    Guid Id,
    string Outcome,
    string? Kind = null,
    string? Message = null,
    TimeRecord? Record = null,
    IncomingTimeRecord? Incoming = null,
    TimeRecord? Existing = null)
{
    /// <summary>A record was recorded and is to be appended.</summary>
    public bool IsAccepted => string.Equals(Outcome, "Accepted", StringComparison.Ordinal);

    /// <summary>The record clashes with what is already here.</summary>
    public bool IsConflict => string.Equals(Outcome, "Conflict", StringComparison.Ordinal);
}

/// <summary>The result of presenting a batch to a ledger.</summary>
public sealed record SyncOutcome(IReadOnlyList<SyncDecision> Decisions)
{
    /// <summary>How many were recorded.</summary>
    public int AcceptedCount => Count("Accepted");

    /// <summary>How many were already here.</summary>
    public int AlreadyKnownCount => Count("AlreadyKnown");

    /// <summary>How many were refused for integrity.</summary>
    public int RejectedCount => Count("Rejected");

    /// <summary>How many conflicted.</summary>
    public int ConflictCount => Count("Conflict");

    /// <summary>The records that were recorded and are to be appended.</summary>
    public IReadOnlyList<TimeRecord> AcceptedRecords
    => Decisions.Where(decision => decision.IsAccepted && decision.Record is not null)
    .Select(decision => decision.Record!)
    .ToList();

    /// <summary>The conflicts left for review.</summary>
    public IReadOnlyList<SyncDecision> Conflicts
    => Decisions.Where(decision => decision.IsConflict).ToList();

    /// <summary>
    /// The match is ordinal and exact, so "accepted" counts zero.
    /// </summary>
    public int Count(string outcome)
    => Decisions.Count(decision => string.Equals(decision.Outcome, outcome, StringComparison.Ordinal));
}

/// <summary>
/// A short, versioned text code that carries one typed value from one device to another.
/// </summary>
public sealed record TransferCode(int Version, string Kind, string Value)
{
    /// <summary>The prefix that identifies a code.</summary>
    public const string Prefix = "oblevan";

    /// <summary>The version this code is written at.</summary>
    public const int CurrentVersion = 1;

    /// <summary>The separator between the parts.</summary>
    public const char Separator = ':';

    /// <summary>The longest a code may be.</summary>
    public const int MaxLength = 512;

    /// <summary>Formats a code that carries a key.</summary>
    public static string ForKey(string key) => Format("key", key);

    /// <summary>Formats a code.</summary>
    public static string Format(string kind, string value)
    {
        if (!TransferKinds.IsKnown(kind))
            throw new ValidationException(nameof(kind), $"Unbekannte Art '{kind}'.");
        if (string.IsNullOrWhiteSpace(value))
            throw new ValidationException(nameof(value), "Der Wert fehlt.");

        // Invariant culture keeps the version written as plain digits on every device.
        string code =
            $"{Prefix}{Separator}{CurrentVersion.ToString(CultureInfo.InvariantCulture)}{Separator}{kind}{Separator}{value}";
        // The limit is on the whole code, not the value: with kind "key" the head
        // "oblevan:1:key:" takes 15 characters, leaving 497 for the value.
        if (code.Length > MaxLength)
            throw new ValidationException(nameof(value), $"Der Wert ist zu lang ({code.Length} Zeichen).");

        return code;
    }

    /// <summary>Parses a code, or returns null. Unknown version or kind is a miss, not a fault.</summary>
    public static TransferCode? TryParse(string? text)
    {
        string? trimmed = text?.Trim();
        if (string.IsNullOrEmpty(trimmed) || trimmed.Length > MaxLength)
            return null;
        // The prefix and its separator match in any case, so a code typed in capitals still reads.
        if (!trimmed.StartsWith(Prefix + Separator, StringComparison.OrdinalIgnoreCase))
            return null;

        // Splitting into at most four parts leaves any further separators inside the value, so
        // "oblevan:1:key:a:b" reads with the value "a:b".
        string[] parts = trimmed.Split(Separator, 4);
        if (parts.Length != 4)
            return null;
        // NumberStyles.None refuses signs and surrounding spaces, so "+1" or " 1" is a miss, and
        // only the current version is read.
        if (!int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out int version)
        || version != CurrentVersion)
            return null;

        // The kind is lowercased before the lookup, so "KEY" reads as "key".
        string kind = parts[2].ToLowerInvariant();
        if (!TransferKinds.IsKnown(kind))
            return null;

        string value = parts[3];
        // A blank value is a miss, as Format refuses to write one.
        if (string.IsNullOrWhiteSpace(value))
            return null;

        return new TransferCode(version, kind, value);
    }
}
