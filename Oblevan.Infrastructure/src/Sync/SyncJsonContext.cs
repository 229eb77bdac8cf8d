using System.Text.Json;
using System.Text.Json.Serialization;
using Oblevan.Core.Sync;

namespace Oblevan.Infrastructure.Sync;

/// <summary>
/// Source-generated serializer context for incoming time records and exchange envelopes.
/// `Write` serializes a record to its JSON payload and `Read` deserializes it back.
/// camelCase names, indented form.
/// </summary>
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, WriteIndented = true)]
[JsonSerializable(typeof(IncomingTimeRecord))]
[JsonSerializable(typeof(ExchangeEnvelope))]
internal sealed partial class SyncJsonContext : JsonSerializerContext
{
    /// <summary>Serializes a time record to its JSON payload.</summary>
    public static string Write(IncomingTimeRecord record)
    {
        // Without this guard, a null record would serialize to the JSON literal null instead of
        // failing at the call site.
        ArgumentNullException.ThrowIfNull(record);
        // The generated type info carries the camelCase and indented options, so changing the
        // attribute changes the text stored for identical records.
        return JsonSerializer.Serialize(record, Default.IncomingTimeRecord);
    }

    /// <summary>Deserializes a time record payload, or returns null for empty/whitespace input.</summary>
    public static IncomingTimeRecord? Read(string json) =>
        string.IsNullOrWhiteSpace(json) ? null : JsonSerializer.Deserialize(json, Default.IncomingTimeRecord);
}
