/*
 * Caches the outcome of the last licence check in a small JSON file, tied to one licence by its
 * fingerprint. Load falls back to LicenceStand.Unknown when the file is missing, unreadable,
 * malformed or written for a different licence, so a replaced licence starts without a stored
 * state. Save overwrites the file.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using Oblevan.Core.Licensing;

namespace Oblevan.Desktop.Data;

internal static class LocalLicenceState
{
    public const string FileName = "lizenz-status.json";

    public static string Pfad(string folder) => Path.Combine(folder, FileName);

    public static LicenceStand Load(string folder, Licence licence)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(folder);
        ArgumentNullException.ThrowIfNull(licence);

        string pfad = Pfad(folder);
        if (!File.Exists(pfad))
            return LicenceStand.Unknown;

        try
        {
            using JsonDocument dokument = JsonDocument.Parse(File.ReadAllText(pfad));
            var wurzel = dokument.RootElement;

            // Unknown is returned if either property is missing, if the stored fingerprint differs
            // from the current licence's, or if the state is null or not one that LicenceStates
            // knows.
            return !wurzel.TryGetProperty("fingerprint", out var fp)
                || !wurzel.TryGetProperty("state", out var z)
                || fp.GetString() != LicenceCodec.Fingerprint(licence)
                || z.GetString() is not { } state
                || !LicenceStates.IsKnown(state)
                ? LicenceStand.Unknown
                : new LicenceStand(state, LiesZeitpunkt(wurzel));
        }
        catch (JsonException)
        {
            return LicenceStand.Unknown;
        }
        catch (IOException)
        {
            return LicenceStand.Unknown;
        }
    }

    public static void Save(string folder, Licence licence, LicenceStand stand)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(folder);
        ArgumentNullException.ThrowIfNull(licence);
        ArgumentNullException.ThrowIfNull(stand);

        // The invariant culture keeps separators and digits fixed, and the time is written in UTC
        // to whole seconds. A null CheckedAt becomes an empty string, which LiesZeitpunkt cannot
        // parse and reads back as null.
        string inhalt = string.Create(
            CultureInfo.InvariantCulture,
            $"{{\n  \"fingerprint\": \"{LicenceCodec.Fingerprint(licence)}\",\n"
                + $"  \"state\": \"{stand.State}\",\n"
                + $"  \"checkedAt\": \"{stand.CheckedAt?.ToUniversalTime():yyyy-MM-ddTHH:mm:ssZ}\"\n}}\n"
        );

        File.WriteAllText(Pfad(folder), inhalt);
    }

    private static DateTimeOffset? LiesZeitpunkt(JsonElement wurzel) =>
        wurzel.TryGetProperty("checkedAt", out var wert)
        && wert.ValueKind == JsonValueKind.String
        && DateTimeOffset.TryParse(
            wert.GetString(),
            CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal,
            out var zeit
        )
            ? zeit
            : null;
}
