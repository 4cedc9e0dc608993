/*
 * Builds a typed request message from a JSON file. Read finds the interface named by "MessageType"
 * and wraps it in a RequestProxy. Each property getter on that proxy calls Value once and caches
 * the result. Value reads most properties with Options. MeasurementTO properties go through
 * Measurement instead, which turns Spectrum entries into data-vector text with ReadSpectrum and
 * serializes the rest of the blob as it stands. Spectrum paths are resolved against the request
 * file's absolute folder, which Init stores before any getter runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using DataVectorBaseItems;
using DataVectorInterfaces;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.Utilities;
using UVCollectParameters;

namespace Example
{
    /// <summary>
    /// Reads a request file: JSON with "MessageType" (the name of the request interface) and the
    /// message's properties. A measurement ("MeasurementTO" or "Measurement") has "Id",
    /// "ExperimentId" and "Blob"; a blob entry given as { "Spectrum": "file.csv", "Pathlength": mm }
    /// becomes the data-vector text of that CSV file (lines "wavelength,absorbance", the path
    /// relative to the request file).
    /// </summary>
    public static class RequestReader
    {
        /// <summary>
        /// Applies only below the top level. Names inside nested objects match case-insensitively,
        /// enums are read from their names, and properties typed object go through
        /// PlainValueConverter. The top-level lookup in Value uses JsonElement.TryGetProperty,
        /// which is case-sensitive, so request property names must match the interface's exactly.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter(), new PlainValueConverter() }
        };

        /// <summary>The message: the request interface implemented over the file's JSON.</summary>
        public static object Read(string path)
        {
            var json = JsonSerializer.Deserialize<JsonElement>(File.ReadAllText(path));
            var messageType = json.GetProperty("MessageType").GetString();
            // Searches only the assembly declaring MeasurementTO and matches the simple interface
            // name. Single throws when no interface, or more than one, has that name, and
            // GetProperty throws when "MessageType" is absent.
            var type = typeof(MeasurementTO).Assembly.GetTypes().Single(t => t.IsInterface && t.Name == messageType);
            // Every call on the returned object goes to RequestProxy.Invoke. Init has to run
            // first, because getters read the JSON and folder it stores.
            var message = DispatchProxy.Create(type, typeof(RequestProxy));
            ((RequestProxy)message).Init(json, Path.GetDirectoryName(Path.GetFullPath(path)));
            return message;
        }

        /// <summary>
        /// A missing property gives default for a value type and null for a reference type. For
        /// example, a missing "Id" gives Guid.Empty and a missing "Factor" gives 0.0. A missing
        /// settings object is therefore null, not an empty instance.
        /// </summary>
        internal static object Value(JsonElement json, string name, Type type, string folder)
        {
            if (!json.TryGetProperty(name, out var value))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            return type == typeof(MeasurementTO) ? Measurement(value, folder) : value.Deserialize(type, Options);
        }

        /// <summary>
        /// GetProperty throws when "Blob" is absent, and EnumerateObject throws when it is not an
        /// object. Entries that are not Spectrum objects stay JsonElements and serialize back as
        /// their own JSON. For example, {"S":{"Spectrum":"a.csv","Pathlength":1},"F":50} gives a
        /// blob whose S is a.csv's vector text and whose F is 50.
        /// </summary>
        private static MeasurementTO Measurement(JsonElement json, string folder)
        {
            var blob = new Dictionary<string, object>();
            foreach (var entry in json.GetProperty("Blob").EnumerateObject())
            {
                // Only an object holding "Spectrum" is converted, and it must also hold a numeric
                // "Pathlength", or GetProperty throws.
                blob[entry.Name] = entry.Value.ValueKind == JsonValueKind.Object && entry.Value.TryGetProperty("Spectrum", out var file)
                    ? ReadSpectrum(Path.Combine(folder, file.GetString()), entry.Value.GetProperty("Pathlength").GetDouble()).SerializeDVToString()
                    : entry.Value;
            }
            // A missing Id or ExperimentId becomes Guid.Empty through Value.
            return new MeasurementTO
            {
                Id = (Guid)Value(json, "Id", typeof(Guid), folder),
                ExperimentId = (Guid)Value(json, "ExperimentId", typeof(Guid), folder),
                Blob = JsonSerializer.SerializeToUtf8Bytes(blob)
            };
        }

        /// <summary>
        /// Blank and whitespace-only lines are skipped. Each other line is split on commas and
        /// parsed with the invariant culture, so decimals use a point. Column one becomes X and
        /// column two Y, extra columns are ignored, and a one-value line throws
        /// IndexOutOfRangeException. For example, "260,1.25" adds X 260 and Y 1.25.
        /// </summary>
        private static IDataVector ReadSpectrum(string path, double pathlength)
        {
            var points = File.ReadAllLines(path).Where(line => line.Trim().Length > 0)
                .Select(line => line.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
            // The title is the file name without its extension ("sample" for "sample.csv"). The
            // pathlength travels in the collect status, which SerializeDVToString writes into the
            // text.
            var dv = new GeneralXYPairDataVector
            {
                Title = Path.GetFileNameWithoutExtension(path),
                CollectStatus = new UVCollectStatus { EffectivePathlength = pathlength }
            };
            dv.GetAxisByType(DimensionTypes.X_axis, out var x);
            x.SetData(points.Select(p => p[0]).ToArray());
            dv.GetAxisByType(DimensionTypes.Y_axis, out var y);
            y.SetData(points.Select(p => p[1]).ToArray());
            return dv;
        }

        /// <summary>Values typed object come back as the blob's values do: string, double, bool, null or JSON text.</summary>
        private class PlainValueConverter : JsonConverter<object>
        {
            /// <summary>
            /// Wraps the raw value as {"v":...} and reuses DeserializeDictionaryFromBytes, so
            /// object-typed values follow the blob's mapping. For example, 3 becomes the double
            /// 3.0, "a" stays a string, and [1,2] becomes the text "[1,2]".
            /// </summary>
            public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                // ParseValue consumes the whole value, nested objects and arrays included, which a
                // converter's Read must do before returning.
                using (var document = JsonDocument.ParseValue(ref reader))
                {
                    return Encoding.UTF8.GetBytes("{\"v\":" + document.RootElement.GetRawText() + "}").DeserializeDictionaryFromBytes()["v"];
                }
            }

            public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
            {
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>A request message: each property getter reads the JSON property of that name once.</summary>
    public class RequestProxy : DispatchProxy
    {
        /// <summary>
        /// Holds each property's value by name, null included, so Value runs at most once per
        /// property and a spectrum file is read at most once. Every call returns the same instance,
        /// so changes made to it are seen by later callers.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private JsonElement _json;
        private string _folder;

        /// <summary>
        /// Until this runs, _json is a default JsonElement, and TryGetProperty on it throws
        /// InvalidOperationException.
        /// </summary>
        internal void Init(JsonElement json, string folder)
        {
            _json = json;
            _folder = folder;
        }

        /// <summary>
        /// Treats every call as a property getter. The name after "get_" is the JSON property, so
        /// get_CorrelationId reads "CorrelationId", and the getter's return type decides how the
        /// value is read.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var name = targetMethod.Name.Substring("get_".Length);
            if (!_values.TryGetValue(name, out var value))
            {
                _values[name] = value = RequestReader.Value(_json, name, targetMethod.ReturnType, _folder);
            }
            return value;
        }
    }
}
