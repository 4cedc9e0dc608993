// Stand-in for the maker's BasicMathOperations library, written from this code's calls:
// polynomial curves and linear interpolation.
using System;
using System.Collections.Generic;
using DataVectorInterfaces;
using ParamObj;

namespace BasicMathOperations
{
    public enum SortTypes
    {
        Paired_XY
    }

    public enum SortDirections
    {
        Ascending
    }

    public class PolynomialCurves
    {
        /// <summary>Fills target with points X values evenly spaced from first to last and Y = polynomial(X).</summary>
        public bool GenerateCurve(IDataVector target, ListWithEvents<double> polynomial, double first, double last, int points)
        {
            if (polynomial == null || points < 2)
            {
                return false;
            }
            var x = new double[points];
            var y = new double[points];
            for (int i = 0; i < points; i++)
            {
                x[i] = first + (last - first) * i / (points - 1);
                y[i] = Evaluate(polynomial, x[i]);
            }
            target.GetAxisByType(DimensionTypes.X_axis, out IVectorAxis xAxis);
            target.GetAxisByType(DimensionTypes.Y_axis, out IVectorAxis yAxis);
            xAxis.SetData(x);
            xAxis.First = first;
            xAxis.Last = last;
            yAxis.SetData(y);
            return true;
        }

        /// <summary>The polynomial with coefficients constant first at x.</summary>
        internal static double Evaluate(IList<double> coefficients, double x)
        {
            double value = 0;
            for (int i = coefficients.Count - 1; i >= 0; i--)
            {
                value = value * x + coefficients[i];
            }
            return value;
        }
    }

    public class LinearInterpolations
    {
        /// <summary>Sorts the pairs by x, in place.</summary>
        public void SortDataPairs(double[] x, double[] y, SortTypes type, SortDirections direction)
        {
            Array.Sort(x, y);
        }

        /// <summary>y at the given x, linear between the points (x in either order); the end value outside them.</summary>
        internal static double Interpolate(double[] x, double[] y, double at)
        {
            for (int i = 0; i < x.Length - 1; i++)
            {
                if ((at - x[i]) * (at - x[i + 1]) <= 0)
                {
                    return x[i] == x[i + 1] ? y[i] : y[i] + (y[i + 1] - y[i]) * (at - x[i]) / (x[i + 1] - x[i]);
                }
            }
            return Math.Abs(at - x[0]) <= Math.Abs(at - x[x.Length - 1]) ? y[0] : y[y.Length - 1];
        }
    }
}
