/*
 * Reads a spectrum's absorbance at a fixed baseline wavelength of 340. It takes the Y value of an
 * exact X match, or interpolates linearly between the first pair of neighbours that straddle 340.
 */
using DataVectorInterfaces;

namespace Pegasus.Common.Utilities
{
    public static class DataVectorExtensions
    {
        private const double BaseLineWavelength = 340.0;

        /// <summary>The absorbance at 340 nm, linear between points; NaN outside the spectrum.</summary>
        public static double GetBaseLineValue(this IDataVector dv)
        {
            var x = dv.AxisData(DimensionTypes.X_axis);
            var y = dv.AxisData(DimensionTypes.Y_axis);
            for (int i = 0; i < x.Length; i++)
            {
                // Checked before the straddle test, because a point exactly at 340 makes that
                // test's product 0, which fails "< 0".
                if (x[i] == BaseLineWavelength)
                {
                    return y[i];
                }
                // A negative product means the two neighbours lie on opposite sides of 340,
                // whatever the X order. For example, X 330 and 350 with Y 0.1 and 0.3 give 0.1 +
                // 0.2 × 10 / 20 = 0.2.
                if (i > 0 && (x[i - 1] - BaseLineWavelength) * (x[i] - BaseLineWavelength) < 0)
                {
                    return y[i - 1] + (y[i] - y[i - 1]) * (BaseLineWavelength - x[i - 1]) / (x[i] - x[i - 1]);
                }
            }
            return double.NaN;
        }
    }
}
