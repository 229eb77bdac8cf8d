using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Oblevan.Core.Sync;

namespace Oblevan.Infrastructure.Sync;

internal sealed partial class SyncJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    /// <summary>
    /// Builds metadata for the five ExchangeSummary properties. Each entry's type argument must
    /// match the property type: four are int, and Minutes is long.
    /// </summary>
    private static JsonPropertyInfo[] ExchangeSummaryPropInit(JsonSerializerOptions options)
    {
        // The array length must equal the number of properties filled in below, or a slot is left
        // null.
        JsonPropertyInfo[] properties = new JsonPropertyInfo[5];
        JsonPropertyInfoValues<int> info0 = new JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ExchangeSummary),
            Converter = null,
            Getter = static obj => ((ExchangeSummary)obj).Employees,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Employees",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(ExchangeSummary).GetProperty("Employees", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };
        // The Setter always throws because the properties are init-only. On reading, values reach
        // the object through the constructor parameters in ExchangeSummaryCtorParamInit instead.
        properties[0] = JsonMetadataServices.CreatePropertyInfo<int>(options, info0);
        JsonPropertyInfoValues<int> info1 = new JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ExchangeSummary),
            Converter = null,
            Getter = static obj => ((ExchangeSummary)obj).Customers,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Customers",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(ExchangeSummary).GetProperty("Customers", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };
        properties[1] = JsonMetadataServices.CreatePropertyInfo<int>(options, info1);
        JsonPropertyInfoValues<int> info2 = new JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ExchangeSummary),
            Converter = null,
            Getter = static obj => ((ExchangeSummary)obj).Projects,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Projects",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(ExchangeSummary).GetProperty("Projects", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };
        properties[2] = JsonMetadataServices.CreatePropertyInfo<int>(options, info2);
        JsonPropertyInfoValues<int> info3 = new JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ExchangeSummary),
            Converter = null,
            Getter = static obj => ((ExchangeSummary)obj).TimeRecords,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "TimeRecords",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(ExchangeSummary).GetProperty("TimeRecords", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };
        properties[3] = JsonMetadataServices.CreatePropertyInfo<int>(options, info3);
        JsonPropertyInfoValues<long> info4 = new JsonPropertyInfoValues<long>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ExchangeSummary),
            Converter = null,
            Getter = static obj => ((ExchangeSummary)obj).Minutes,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Minutes",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(ExchangeSummary).GetProperty("Minutes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(long), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };
        // Minutes is the only long here, so a large total of minutes does not overflow the int
        // range the other four counts use.
        properties[4] = JsonMetadataServices.CreatePropertyInfo<long>(options, info4);
        return properties;
    }

    /// <summary>
    /// Fast-path writer that skips the per-property metadata. The member order here fixes the
    /// member order of the written JSON.
    /// </summary>
    private void ExchangeSummarySerializeHandler(Utf8JsonWriter writer, ExchangeSummary value)
    {
        // A null summary is written as a JSON null, not as an empty object.
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        // The PropName_* fields hold the encoded member names. Renaming a property means changing
        // both these names and the metadata above.
        writer.WriteNumber(PropName_employees, value.Employees);
        writer.WriteNumber(PropName_customers, value.Customers);
        writer.WriteNumber(PropName_projects, value.Projects);
        writer.WriteNumber(PropName_timeRecords, value.TimeRecords);
        writer.WriteNumber(PropName_minutes, value.Minutes);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Position must match the argument order of the ExchangeSummary constructor.
    /// </summary>
    private static JsonParameterInfoValues[] ExchangeSummaryCtorParamInit() => new JsonParameterInfoValues[]
    {
        new JsonParameterInfoValues
        {
            // The parameter Name equals the property name, so a JSON member bound to the property
            // also feeds this parameter. None has a default, so a missing member falls back to 0
            // unless the options require constructor parameters.
            Name = "Employees",
            ParameterType = typeof(int),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new JsonParameterInfoValues
        {
            Name = "Customers",
            ParameterType = typeof(int),
            Position = 1,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new JsonParameterInfoValues
        {
            Name = "Projects",
            ParameterType = typeof(int),
            Position = 2,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new JsonParameterInfoValues
        {
            Name = "TimeRecords",
            ParameterType = typeof(int),
            Position = 3,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new JsonParameterInfoValues
        {
            Name = "Minutes",
            ParameterType = typeof(long),
            Position = 4,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        }
    };

    public JsonTypeInfo<IncomingTimeRecord> IncomingTimeRecord
    {
        // The type info is cached after the first lookup. It is fetched through Options, so the
        // instance comes from those options' configured resolver chain.
        get => _IncomingTimeRecord ??= (JsonTypeInfo<IncomingTimeRecord>)Options.GetTypeInfo(typeof(IncomingTimeRecord));
    }

    private JsonTypeInfo<IncomingTimeRecord> Create_IncomingTimeRecord(JsonSerializerOptions options)
    {
        // If the options carry a custom converter for IncomingTimeRecord, that converter wins and
        // the generated metadata below is skipped.
        if (!TryGetTypeInfoForRuntimeCustomConverter<IncomingTimeRecord>(options, out JsonTypeInfo<IncomingTimeRecord> jsonTypeInfo))
        {
            // ObjectCreator is null, so a record is only ever built through its ten-argument
            // constructor. The args indices 0–9 must line up with the Position values in
            // IncomingTimeRecordCtorParamInit. Only args[6] may be null, because it is a Guid?.
            // The type list in ConstructorAttributeProviderFactory must match the constructor
            // signature exactly, or the lookup returns null.
            JsonObjectInfoValues<IncomingTimeRecord> objectInfo = new JsonObjectInfoValues<IncomingTimeRecord>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new IncomingTimeRecord((global::System.Guid)args[0], (global::System.Guid)args[1], (string)args[2], (global::System.DateTimeOffset)args[3], (string)args[4], (string)args[5], (global::System.Guid?)args[6], (long)args[7], (string)args[8], (global::System.DateTimeOffset)args[9]),
                PropertyMetadataInitializer = _ => SyncJsonContext.IncomingTimeRecordPropInit(options),
                ConstructorParameterMetadataInitializer = SyncJsonContext.IncomingTimeRecordCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(IncomingTimeRecord).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, new global::System.Type[] { typeof(global::System.Guid), typeof(global::System.Guid), typeof(string), typeof(global::System.DateTimeOffset), typeof(string), typeof(string), typeof(global::System.Guid?), typeof(long), typeof(string), typeof(global::System.DateTimeOffset) }, modifiers: null),
                SerializeHandler = IncomingTimeRecordSerializeHandler
            };
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<IncomingTimeRecord>(options, objectInfo);
            // A null NumberHandling lets the options' own number handling apply.
            jsonTypeInfo.NumberHandling = null;
        }
        // This is set on both paths, including the custom-converter one, so the type info is
        // always tied to this context.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
