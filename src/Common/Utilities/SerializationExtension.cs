/*
 * Converts the measurement blob and data vectors to and from text. The blob is parsed into a
 * dictionary of plain values through PlainValue. A vector is copied into the private
 * DataVectorText and serialized with default options. DeserializeDVFromString rebuilds a
 * GeneralXYPairDataVector from that text, keeping the title, the X and Y arrays, the collect
 * status and any axis texts. Other vector details are not written.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using DataVectorBaseItems;
using DataVectorInterfaces;
using ParamObj;
using UVCollectParameters;

namespace Pegasus.Common.Utilities
{
    /// <summary>
    /// The text forms of the measurement blob (UTF-8 JSON of a string-keyed object) and of a data
    /// vector (JSON of its title, X and Y data, collect status and the axes' unit texts and titles where set).
    /// </summary>
    public static class SerializationExtension
    {
        private class DataVectorText
        {
            public string Title { get; set; }

            public double[] X { get; set; }

            public double[] Y { get; set; }

            public UVCollectStatus CollectStatus { get; set; }

            /// <summary>
            /// Left out of the JSON when null, i.e., when GetAxisText finds no text on that axis.
            /// </summary>
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public AxisText XAxis { get; set; }

            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public AxisText YAxis { get; set; }
        }

        private class AxisText
        {
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public string AxisUnitTextLong { get; set; }

            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public string AxisUnitTextShort { get; set; }

            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public string AxisShortTitle { get; set; }

            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public string AxisLongTitle { get; set; }
        }

        /// <summary>Values come back as string, double, bool or null; objects and arrays as their JSON text.</summary>
        public static Dictionary<string, object> DeserializeDictionaryFromBytes(this byte[] blob)
        {
            // The blob must be a JSON object. A number becomes a double, so 50 becomes 50.0, and
            // {"a":{"b":1}} gives "a" the text {"b":1}.
            return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(blob).ToDictionary(kv => kv.Key, kv => PlainValue(kv.Value));
        }

        public static string SerializeDVToString(this IDataVector dv)
        {
            // Uses default options on both sides, so property names are written as declared and
            // must match case-sensitively on reading.
            return JsonSerializer.Serialize(new DataVectorText
            {
                Title = dv.Title,
                X = dv.AxisData(DimensionTypes.X_axis),
                Y = dv.AxisData(DimensionTypes.Y_axis),
                CollectStatus = (dv as IParamObjectList)?.GetParamObjectByName(typeof(UVCollectStatus).FullName) as UVCollectStatus,
                XAxis = dv.GetAxisText(DimensionTypes.X_axis),
                YAxis = dv.GetAxisText(DimensionTypes.Y_axis)
            });
        }

        public static IDataVector DeserializeDVFromString(this string text)
        {
            // Both axes come from the stored arrays. An axis written without text keeps its
            // default titles, because SetAxisText returns early on null.
            var data = JsonSerializer.Deserialize<DataVectorText>(text);
            var dv = new GeneralXYPairDataVector { Title = data.Title, CollectStatus = data.CollectStatus };
            dv.GetAxisByType(DimensionTypes.X_axis, out var x);
            x.SetData(data.X);
            x.SetAxisText(data.XAxis);
            dv.GetAxisByType(DimensionTypes.Y_axis, out var y);
            y.SetData(data.Y);
            y.SetAxisText(data.YAxis);
            return dv;
        }

        private static AxisText GetAxisText(this IDataVector dv, DimensionTypes type)
        {
            dv.GetAxisByType(type, out var axis);
            // Returns null only when all four texts are null, so the JSON omits the axis entirely.
            if (axis.AxisUnitTextLong == null && axis.AxisUnitTextShort == null && axis.AxisShortTitle == null && axis.AxisLongTitle == null)
                return null;
            return new AxisText
            {
                AxisUnitTextLong = axis.AxisUnitTextLong,
                AxisUnitTextShort = axis.AxisUnitTextShort,
                AxisShortTitle = axis.AxisShortTitle,
                AxisLongTitle = axis.AxisLongTitle
            };
        }

        private static void SetAxisText(this IVectorAxis axis, AxisText text)
        {
            if (text == null)
                return;
            // Copies all four fields, nulls included, so a field missing from the text clears that
            // axis field.
            axis.AxisUnitTextLong = text.AxisUnitTextLong;
            axis.AxisUnitTextShort = text.AxisUnitTextShort;
            axis.AxisShortTitle = text.AxisShortTitle;
            axis.AxisLongTitle = text.AxisLongTitle;
        }

        internal static double[] AxisData(this IDataVector dv, DimensionTypes type)
        {
            dv.GetAxisByType(type, out var axis);
            double[] data = null;
            // Starts from null and lets the axis supply the array. The result is always explicit
            // values, even for an axis defined only by its range.
            axis.GetData(ref data);
            return data;
        }

        /// <summary>
        /// Maps a blob value to a plain object. Strings stay strings, any number becomes a double
        /// (2 gives 2.0), true and false become bool, and null stays null. Objects and arrays come
        /// back as their raw JSON text, e.g., "[1,2]".
        /// </summary>
        private static object PlainValue(JsonElement value)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.String:
                    return value.GetString();
                case JsonValueKind.Number:
                    return value.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return value.GetBoolean();
                case JsonValueKind.Null:
                    return null;
                default:
                    return value.GetRawText();
            }
        }
    }
}
