// Stand-in for the maker's DataVectorOperations library, written from this code's calls.
using BasicMathOperations;
using DataVectorInterfaces;

namespace DataVectorOperations
{
    public static class VectorTools
    {
        /// <summary>The Y value at x, linear between points; false when x is outside the data.</summary>
        public static bool ExtractElement(IDataVector dv, double x, out double y)
        {
            GetData(dv, out double[] xs, out double[] ys);
            y = LinearInterpolations.Interpolate(xs, ys, x);
            return (x - xs[0]) * (x - xs[xs.Length - 1]) <= 0;
        }

        public static bool GetXYPairs(ref IDataVector dv, ref IVectorAxis x, ref IVectorAxis y)
        {
            dv.GetAxisByType(DimensionTypes.X_axis, out x);
            dv.GetAxisByType(DimensionTypes.Y_axis, out y);
            return true;
        }

        internal static void GetData(IDataVector dv, out double[] x, out double[] y)
        {
            IVectorAxis xAxis = null, yAxis = null;
            GetXYPairs(ref dv, ref xAxis, ref yAxis);
            x = null;
            y = null;
            xAxis.GetData(ref x);
            yAxis.GetData(ref y);
        }
    }
}
