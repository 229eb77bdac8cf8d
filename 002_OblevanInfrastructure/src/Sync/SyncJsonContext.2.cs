using System.Text.Json.Serialization;
using Oblevan.Core.Sync;

namespace Oblevan.Infrastructure.Sync;

/// <summary>
/// Quellengenerierte Json-Kontext für die Austauschumschläge und Zeitdaten
/// der Synchronisation.
/// </summary>
[JsonSourceGenerationOptions(
    WriteIndented = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
[JsonSerializable(typeof(ExchangeEnvelope))]
[JsonSerializable(typeof(IncomingTimeRecord))]
internal sealed partial class SyncJsonContext : JsonSerializerContext;
