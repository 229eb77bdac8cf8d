namespace Oblevan.Infrastructure.Sync
{
    using global::System.Text.Json.Serialization;
    using global::Oblevan.Core.Sync;

    [JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, WriteIndented = true)]
    [JsonSerializable(typeof(ExchangeEnvelope))]
    [JsonSerializable(typeof(IncomingTimeRecord))]
    internal sealed partial class SyncJsonContext : JsonSerializerContext
    {
    }
}
