// Stand-in for the third-party NServiceKit.Text library, written from this code's calls:
// the JSV-like text of a value.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;

namespace NServiceKit.Text
{
    public static class TypeSerializer
    {
        /// <summary>A list as [1,2.5,3] in the invariant culture, another value as its text, null as null.</summary>
        public static string SerializeToString<T>(T value)
        {
            if (value == null)
                return null;
            if (value is IEnumerable items && !(value is string))
                return "[" + string.Join(",", items.Cast<object>().Select(Format)) + "]";
            return Format(value);
        }

        private static string Format(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
