/*
 * Holds the last known licence state and the time it was checked, and turns them into a German
 * display text in which a suspension outranks the check time.
 */
namespace Oblevan.Desktop.Data;

public sealed record LicenceStand(
    string State,
    DateTimeOffset? CheckedAt
)
{
    public static LicenceStand Unknown { get; } = new("active", null);

    /// <summary>Ob der Stand schon beim Lizenzserver geprüft wurde.</summary>
    public bool IsChecked => CheckedAt is not null;

    public bool IsSuspended => string.Equals(State, "suspended", StringComparison.Ordinal);

    public string Anzeige =>
        IsSuspended
            ? "gesperrt"
            : CheckedAt is { } zeit
                ? $"Stand geprüft am {zeit:dd.MM.yyyy HH:mm}"
                : "Stand noch nicht geprüft";
}
