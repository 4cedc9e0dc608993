// Stand-in for the third-party eigenvector model interpreter, written from this code's calls:
// a linear regression model with its principal components, read from a plain text file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Pegasus.Backend.ThirdParty.EigenvectorModel
{
    public class Matrix
    {
        internal readonly double[,] Values;

        public Matrix(int rows, int cols)
        {
            Values = new double[rows, cols];
        }

        public double this[int row, int col]
        {
            get { return Values[row, col]; }
            set { Values[row, col] = value; }
        }
    }

    /// <summary>The outputs of the last apply(), each a 1 × 1 matrix.</summary>
    public class ModelResults
    {
        internal readonly Dictionary<string, Matrix> Vars = new Dictionary<string, Matrix>();

        public Matrix getVar(string name)
        {
            return Vars[name];
        }
    }

    /// <summary>
    /// The model file is text, one item per line, numbers separated by blanks in the invariant
    /// culture, lines starting with # are comments:
    ///   inputDataSize n
    ///   mean m1 … mn          (mean spectrum of the calibration set)
    ///   b b1 … bn             (regression vector)
    ///   offset c
    ///   eigenvalues l1 … lk
    ///   loading p1 … pn       (k lines, orthonormal, in the order of the eigenvalues)
    /// With x = input − mean (input points past the input's columns count as 0): yhat = x·b + c,
    /// scores t = P x, T2 = Σ t²/l, Q = |x − Pᵀt|².
    /// </summary>
    public class ModelInterpreter
    {
        private readonly double[] _mean;
        private readonly double[] _b;
        private readonly double _offset;
        private readonly double[] _eigenvalues;
        private readonly List<double[]> _loadings = new List<double[]>();

        public int inputDataSize { get; }
        public Matrix inputdata { get; set; }
        public ModelResults results { get; } = new ModelResults();

        public ModelInterpreter(string modelFilePath)
        {
            foreach (var line in File.ReadAllLines(modelFilePath))
            {
                var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts[0].StartsWith("#"))
                    continue;
                var values = parts.Skip(1).Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                switch (parts[0])
                {
                    case "inputDataSize": inputDataSize = (int)values[0]; break;
                    case "mean": _mean = values; break;
                    case "b": _b = values; break;
                    case "offset": _offset = values[0]; break;
                    case "eigenvalues": _eigenvalues = values; break;
                    case "loading": _loadings.Add(values); break;
                    default: throw new InvalidDataException("Unknown model item " + parts[0]);
                }
            }
        }

        public void apply()
        {
            var columns = inputdata.Values.GetLength(1);
            var x = new double[inputDataSize];
            for (var i = 0; i < inputDataSize; i++)
                x[i] = (i < columns ? inputdata[0, i] : 0) - _mean[i];

            var t2 = 0.0;
            var residual = (double[])x.Clone();
            for (var j = 0; j < _loadings.Count; j++)
            {
                var loading = _loadings[j];
                var t = x.Zip(loading, (a, p) => a * p).Sum();
                t2 += t * t / _eigenvalues[j];
                for (var i = 0; i < inputDataSize; i++)
                    residual[i] -= t * loading[i];
            }

            results.Vars["yhat"] = Scalar(x.Zip(_b, (a, b) => a * b).Sum() + _offset);
            results.Vars["T2"] = Scalar(t2);
            results.Vars["Q"] = Scalar(residual.Sum(r => r * r));
        }

        private static Matrix Scalar(double value)
        {
            var matrix = new Matrix(1, 1);
            matrix[0, 0] = value;
            return matrix;
        }
    }
}
