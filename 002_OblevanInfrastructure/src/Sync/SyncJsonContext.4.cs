using System.Text.Json.Serialization;
using Oblevan.Core.Sync;

namespace Oblevan.Infrastructure.Sync;

/// <summary>
/// Source-generated serializer context for the sync exchange format (camelCase, indented).
/// </summary>
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, WriteIndented = true)]
[JsonSerializable(typeof(ExchangeEnvelope))]
[JsonSerializable(typeof(IncomingTimeRecord))]
internal sealed partial class SyncJsonContext : JsonSerializerContext;
