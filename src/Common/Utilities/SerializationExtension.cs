using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using DataVectorBaseItems;
using DataVectorInterfaces;
using ParamObj;
using UVCollectParameters;

namespace Pegasus.Common.Utilities
{
    /// <summary>
    /// The text forms of the measurement blob (UTF-8 JSON of a string-keyed object) and of a data
    /// vector (JSON of its title, X and Y data and collect status).
    /// </summary>
    public static class SerializationExtension
    {
        private class DataVectorText
        {
            public string Title { get; set; }

            public double[] X { get; set; }

            public double[] Y { get; set; }

            public UVCollectStatus CollectStatus { get; set; }
        }

        /// <summary>Values come back as string, double, bool or null; objects and arrays as their JSON text.</summary>
        public static Dictionary<string, object> DeserializeDictionaryFromBytes(this byte[] blob)
        {
            return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(blob).ToDictionary(kv => kv.Key, kv => PlainValue(kv.Value));
        }

        public static string SerializeDVToString(this IDataVector dv)
        {
            return JsonSerializer.Serialize(new DataVectorText
            {
                Title = dv.Title,
                X = dv.AxisData(DimensionTypes.X_axis),
                Y = dv.AxisData(DimensionTypes.Y_axis),
                CollectStatus = (dv as IParamObjectList)?.GetParamObjectByName(typeof(UVCollectStatus).FullName) as UVCollectStatus
            });
        }

        public static IDataVector DeserializeDVFromString(this string text)
        {
            var data = JsonSerializer.Deserialize<DataVectorText>(text);
            var dv = new GeneralXYPairDataVector { Title = data.Title, CollectStatus = data.CollectStatus };
            dv.GetAxisByType(DimensionTypes.X_axis, out var x);
            x.SetData(data.X);
            dv.GetAxisByType(DimensionTypes.Y_axis, out var y);
            y.SetData(data.Y);
            return dv;
        }

        internal static double[] AxisData(this IDataVector dv, DimensionTypes type)
        {
            dv.GetAxisByType(type, out var axis);
            double[] data = null;
            axis.GetData(ref data);
            return data;
        }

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
