using System.Text.Json.Serialization;
using Oblevan.Contracts.Requests;
using Oblevan.Contracts.Responses;

namespace Oblevan.Desktop.Data;

[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
[JsonSerializable(typeof(LicenceCheckRequest))]
[JsonSerializable(typeof(LicenceCheckResponse))]
internal sealed partial class ActivationJsonContext : JsonSerializerContext;
