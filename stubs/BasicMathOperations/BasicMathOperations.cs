// Stand-in for the maker's BasicMathOperations library, written from this code's calls:
// polynomial curves, linear interpolation and the matrix inverse of least-squares fits.
using System;
using System.Collections.Generic;
using System.Linq;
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

    internal static class LinearAlgebra
    {
        /// <summary>Gauss-Jordan inverse of the n × n matrix; null when it is singular.</summary>
        internal static double[,] Invert(double[,] a, int n)
        {
            var w = new double[n, 2 * n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    w[i, j] = a[i, j];
                }
                w[i, n + i] = 1;
            }
            double tolerance = 1e-12 * Enumerable.Range(0, n).Max(i => Math.Abs(a[i, i]));
            for (int col = 0; col < n; col++)
            {
                int pivot = Enumerable.Range(col, n - col).OrderByDescending(r => Math.Abs(w[r, col])).First();
                if (Math.Abs(w[pivot, col]) <= tolerance)
                {
                    return null;
                }
                for (int k = 0; k < 2 * n; k++)
                {
                    (w[col, k], w[pivot, k]) = (w[pivot, k], w[col, k]);
                }
                double scale = w[col, col];
                for (int k = 0; k < 2 * n; k++)
                {
                    w[col, k] /= scale;
                }
                for (int r = 0; r < n; r++)
                {
                    double f = r == col ? 0 : w[r, col];
                    for (int k = 0; k < 2 * n; k++)
                    {
                        w[r, k] -= f * w[col, k];
                    }
                }
            }
            var inverse = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    inverse[i, j] = w[i, n + j];
                }
            }
            return inverse;
        }
    }
}
