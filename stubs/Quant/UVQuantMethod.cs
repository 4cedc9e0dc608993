// Stand-in for the maker's Quant library, written from this code's calls: the UV Beer's-law
// quant method (method type 1), a plug-in that RobsonUtilities.FindObjectSingleton registers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BasicMathOperations;
using DataVectorInterfaces;
using DataVectorOperations;
using ParamObj;
using ParamProperties;
using QuantFileFormat;
using QuantInterfaces;

namespace Quant
{
    /// <summary>
    /// Beer's-law quantification on UVQuantParamObject parameters. Every absorbance is normalised
    /// to 10 mm. Components get their concentration from the value of the region that feeds them,
    /// by extinction factor or, for ReportWithoutCorrection, off the calibration curve that
    /// Calibrate fits to the standards; measurements and composites are reported as computed.
    /// </summary>
    [QuantMethodType((int)MethodTypeEnum.Standard)]
    public class UVQuantMethod : IQuantMethodInterface
    {
        public IQuantParameters QuantParameters { get; set; }

        /// <summary>Groups Components, Measurements and Composites of QuantResultElement.</summary>
        public IReportable QuantResults { get; private set; }

        /// <summary>Each region's RegionUsed marks its own index, so region i feeds component i.</summary>
        public void UpdateRegionUsedForFactorMethod()
        {
            var regions = ((UVQuantParamObject)QuantParameters).QuantRegions.RegionList;
            for (int r = 0; r < regions.Count; r++)
            {
                regions[r].RegionUsed.Clear();
                for (int i = 0; i < regions.Count; i++)
                {
                    regions[r].RegionUsed.Add(i == r ? 1 : 0);
                }
            }
        }

        /// <summary>
        /// Writes each standard's point (x = concentration, y = the component's value, replicate
        /// count) to its Beers lists and fits the curves of the ReportWithoutCorrection components.
        /// False when a curve has too few points; MethodCalibrated is set to the result.
        /// </summary>
        public bool Calibrate()
        {
            var q = (UVQuantParamObject)QuantParameters;
            bool calibrated = true;
            try
            {
                List<QuantStandard> standards = CalibrationStandards(q);
                List<Sample> measured = standards.Select(s => q.QuantStandards.MeasureStandards && s.StandardData.Count > 0 ? new Sample(q, s.StandardData[0], Pathlength(q, s.StandardPathlength)) : null).ToList();
                bool combine = q.QuantStandards.CombineReplicateStds == 1;
                for (int k = 0; k < q.QuantComponents.ComponentList.Count; k++)
                {
                    double[] x = standards.Select(s => s.StandardConcentrations.Count > k ? s.StandardConcentrations[k] : 0).ToArray();
                    double[] y = standards.Select((s, j) => measured[j] != null ? measured[j].ComponentValue(k) : s.StandardBeersYValue.Count > k ? s.StandardBeersYValue[k] : 0).ToArray();
                    var px = new List<double>();
                    var py = new List<double>();
                    for (int j = 0; j < standards.Count; j++)
                    {
                        // The first standard of a concentration carries the mean and the count of its replicates.
                        int[] group = Enumerable.Range(0, x.Length).Where(i => combine ? x[i] == x[j] : i == j).ToArray();
                        bool first = group[0] == j;
                        double yj = first ? group.Average(i => y[i]) : y[j];
                        Set(standards[j].StandardBeersXValue, k, x[j]);
                        Set(standards[j].StandardBeersYValue, k, yj);
                        Set(standards[j].StandardBeersReplicateCount, k, first ? group.Length : 0);
                        if (first)
                        {
                            px.Add(x[j]);
                            py.Add(yj);
                        }
                    }
                    QuantComponent component = q.QuantComponents.ComponentList[k];
                    if (component.ComponentUseExtinction == ExtinctionCoefficientTypes.ReportWithoutCorrection)
                    {
                        calibrated &= Fit(component, px.ToArray(), py.ToArray());
                    }
                }
            }
            catch (InvalidOperationException)
            {
                calibrated = false;
            }
            q.QuantGeneral.MethodCalibrated = calibrated;
            return calibrated;
        }

        public bool Predict(IDataVector dv)
        {
            List<string> errors = null;
            return Predict(QuantParameters, dv, true, ref errors);
        }

        public bool Predict(IDataVector dv, ref List<string> errors)
        {
            return Predict(QuantParameters, dv, true, ref errors);
        }

        public bool Predict(IQuantParameters parameters, IDataVector dv, bool newPrediction, ref List<string> errors)
        {
            errors = errors ?? new List<string>();
            QuantResults = null;
            var q = (UVQuantParamObject)parameters;
            if (!q.QuantGeneral.MethodCalibrated)
            {
                errors.Add("The quant method is not calibrated");
                return false;
            }
            try
            {
                var sample = new Sample(q, dv, Pathlength(q, q.QuantPathlength.CurrentPathlength));
                var components = new SpectrumResults { Name = "Components" };
                for (int i = 0; i < q.QuantComponents.ComponentList.Count; i++)
                {
                    QuantComponent c = q.QuantComponents.ComponentList[i];
                    double value = sample.ComponentValue(i);
                    double concentration = (c.ComponentUseExtinction == ExtinctionCoefficientTypes.ReportWithoutCorrection ? FromCurve(q, i, value) : value * c.ComponentExtinctionFactor)
                        * Math.Pow(10, c.ComponentUnitPredictionMultiplier - c.ComponentUnitStdMultiplier);
                    if (q.QuantGeneral.InsightPostCorrect == PostCorrectionTypes.Factor)
                    {
                        concentration /= q.QuantGeneral.InsightPostFactor;
                    }
                    else if (q.QuantGeneral.InsightPostCorrect == PostCorrectionTypes.Equation)
                    {
                        concentration /= new Expression(q.QuantGeneral.InsightPostEquation, sample).Value();
                    }
                    Report(components, c.ComponentReportOption, c.ComponentResultType, concentration, c.ComponentDecimals);
                }
                var measurements = new SpectrumResults { Name = "Measurements" };
                for (int i = 0; i < q.QuantMeasurements.MeasurementList.Count; i++)
                {
                    QuantMeasurement m = q.QuantMeasurements.MeasurementList[i];
                    Report(measurements, m.MeasReportOption, m.MeasResultType, sample.Measurements[i], m.MeasDecimals);
                }
                var composites = new SpectrumResults { Name = "Composites" };
                foreach (QuantComposite c in q.QuantComposites.CompositeList)
                {
                    Report(composites, c.CompositeReportOption, c.CompositeResultType, new Expression(c.CompositeEquation, sample).Value(), c.CompositeDecimals);
                }
                var report = new SpectrumResults { Name = dv.Title };
                report.Items.AddRange(new IReportable[] { components, measurements, composites });
                QuantResults = report;
                return true;
            }
            catch (InvalidOperationException e)
            {
                errors.Add(e.Message);
                return false;
            }
        }

        private static double Pathlength(UVQuantParamObject q, double pathlength)
        {
            return pathlength > 0 ? pathlength : q.QuantPathlength.DefaultPathlength;
        }

        private static List<QuantStandard> CalibrationStandards(UVQuantParamObject q)
        {
            var standards = q.QuantStandards.PredefinedStandardList.Count > 0 ? q.QuantStandards.PredefinedStandardList : q.QuantStandards.StandardList;
            return standards.Where(s => s.StandardUsage == StandardUsageTypes.kForCalibration).ToList();
        }

        private static void Set<T>(List<T> list, int index, T value)
        {
            if (list.Count > index)
            {
                list[index] = value;
            }
            else
            {
                list.Add(value);
            }
        }

        private static void Report(SpectrumResults group, ReportingTypes option, string resultType, double value, int decimals)
        {
            if (option != ReportingTypes.DoNotIncludeInResults)
            {
                group.Items.Add(new QuantResultElement { ResultType = resultType, Value = decimals < 0 ? value : Math.Round(value, Math.Min(decimals, 15), MidpointRounding.AwayFromZero) });
            }
        }

        /// <summary>Least-squares polynomial (through zero when CorrectCompZeroTreatment = 1); order 100 or more: interpolation, nothing to fit.</summary>
        private static bool Fit(QuantComponent c, double[] x, double[] y)
        {
            c.CorrectionPolynomial.Clear();
            c.ComponentSqCorrelationCoeff = 0;
            if (c.CorrectCompPolyOrder >= 100)
            {
                c.ComponentSqCorrelationCoeff = 1;
                return x.Length >= 2;
            }
            int first = c.CorrectCompZeroTreatment == 1 ? 1 : 0;
            int n = c.CorrectCompPolyOrder + 1 - first;
            if (n < 1 || x.Length < n)
            {
                return false;
            }
            var a = new double[n, n];
            var b = new double[n];
            for (int p = 0; p < x.Length; p++)
            {
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < n; j++)
                    {
                        a[i, j] += Math.Pow(x[p], i + j + 2 * first);
                    }
                    b[i] += Math.Pow(x[p], i + first) * y[p];
                }
            }
            double[,] inverse = LinearAlgebra.Invert(a, n);
            if (inverse == null)
            {
                return false;
            }
            if (first == 1)
            {
                c.CorrectionPolynomial.Add(0);
            }
            c.CorrectionPolynomial.AddRange(Enumerable.Range(0, n).Select(i => Enumerable.Range(0, n).Sum(j => inverse[i, j] * b[j])));
            double mean = y.Average();
            double residual = 0, total = 0;
            for (int p = 0; p < x.Length; p++)
            {
                residual += Math.Pow(y[p] - PolynomialCurves.Evaluate(c.CorrectionPolynomial, x[p]), 2);
                total += Math.Pow(y[p] - mean, 2);
            }
            c.ComponentSqCorrelationCoeff = total > 0 ? 1 - residual / total : 1;
            return true;
        }

        /// <summary>
        /// The concentration at which the calibration curve of component k gives y: order 1
        /// directly, interpolation piecewise-linear, else the root nearest the middle of the
        /// calibration range, searched over that range widened by its span.
        /// </summary>
        private static double FromCurve(UVQuantParamObject q, int k, double y)
        {
            QuantComponent c = q.QuantComponents.ComponentList[k];
            var points = CalibrationStandards(q).Where(s => s.StandardBeersReplicateCount.Count > k && s.StandardBeersReplicateCount[k] > 0)
                .Select(s => (X: s.StandardBeersXValue[k], Y: s.StandardBeersYValue[k])).OrderBy(p => p.X).ToArray();
            if (c.CorrectCompPolyOrder >= 100)
            {
                return LinearInterpolations.Interpolate(points.Select(p => p.Y).ToArray(), points.Select(p => p.X).ToArray(), y);
            }
            ListWithEvents<double> poly = c.CorrectionPolynomial;
            if (c.CorrectCompPolyOrder == 1)
            {
                return (y - poly[0]) / poly[1];
            }
            double min = points.Min(p => p.X), max = points.Max(p => p.X);
            if (c.CorrectCompZeroTreatment == 1)
            {
                min = Math.Min(min, 0);
                max = Math.Max(max, 0);
            }
            double lo = 2 * min - max, hi = 2 * max - min, middle = (min + max) / 2, best = double.NaN;
            const int steps = 1000;
            Func<double, double> f = x => PolynomialCurves.Evaluate(poly, x) - y;
            for (int i = 0; i < steps; i++)
            {
                double a = lo + (hi - lo) * i / steps, b = lo + (hi - lo) * (i + 1) / steps;
                if (f(a) * f(b) > 0)
                {
                    continue;
                }
                for (int n = 0; n < 60; n++)
                {
                    double m = (a + b) / 2;
                    if (f(a) * f(m) <= 0)
                    {
                        b = m;
                    }
                    else
                    {
                        a = m;
                    }
                }
                double root = (a + b) / 2;
                if (double.IsNaN(best) || Math.Abs(root - middle) < Math.Abs(best - middle))
                {
                    best = root;
                }
            }
            if (double.IsNaN(best))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The value {0} is outside the calibration curve of {1}", y, c.ComponentName));
            }
            return best;
        }

        /// <summary>A spectrum under the method: its measurement and region values, normalised to 10 mm.</summary>
        private class Sample
        {
            private readonly double[] _x;
            private readonly double[] _y;
            private readonly double[] _regions;

            public Sample(UVQuantParamObject q, IDataVector dv, double path)
            {
                Parameters = q;
                Path = path;
                VectorTools.GetData(dv, out _x, out _y);
                var regions = q.QuantRegions.RegionList;
                var measurements = q.QuantMeasurements.MeasurementList;
                // Region equations see the measurements before their percent corrections.
                Measurements = measurements.Select(m => Baselined(m.MeasRegBaselineType, m.MeasRegionXStart, m.MeasRegionXEnd, m.MeasRegBase1Start, m.MeasRegBase1End, m.MeasRegBase2Start, m.MeasRegBase2End)).ToArray();
                double[] uncorrected = regions.Select(r => string.IsNullOrEmpty(r.RegionCompositeEquation)
                    ? Baselined(r.RegBaselineType, r.RegionXStart, r.RegionXEnd, r.RegBase1Start, r.RegBase1End, r.RegBase2Start, r.RegBase2End)
                    : new Expression(r.RegionCompositeEquation, this).Value()).ToArray();
                Measurements = measurements.Select((m, i) => m.MeasUsePctMeasCorrect ? Corrected(Measurements[i], m.MeasPctMeasCorrect, uncorrected) : Measurements[i]).ToArray();
                _regions = regions.Select((r, i) => r.RegUsePctMeasCorrect ? Corrected(uncorrected[i], r.RegionPctMeasCorrect, uncorrected) : uncorrected[i]).ToArray();
            }

            public UVQuantParamObject Parameters { get; }

            /// <summary>The pathlength in mm.</summary>
            public double Path { get; }

            /// <summary>The values of the method's measurements, in their order.</summary>
            public double[] Measurements { get; private set; }

            public double ComponentValue(int component)
            {
                return _regions[FeedingRegion(component)];
            }

            /// <summary>The absorbance at the wavelength, normalised to 10 mm.</summary>
            public double A(double wavelength)
            {
                return LinearInterpolations.Interpolate(_x, _y, wavelength) * 10 / Path;
            }

            private int FeedingRegion(int component)
            {
                int r = Parameters.QuantRegions.RegionList.FindIndex(x => x.RegionUsed.Count > component && x.RegionUsed[component] != 0);
                return r >= 0 ? r : component;
            }

            /// <summary>value − Σ corrections[i] × the uncorrected value feeding component i, the list paired with the components from its end.</summary>
            private double Corrected(double value, List<double> corrections, double[] uncorrected)
            {
                int components = Parameters.QuantComponents.ComponentList.Count;
                for (int j = 0; j < components; j++)
                {
                    int k = corrections.Count - components + j;
                    if (k >= 0 && corrections[k] != 0)
                    {
                        value -= corrections[k] * uncorrected[FeedingRegion(j)];
                    }
                }
                return value;
            }

            private double Mean(double start, double end)
            {
                double[] inside = _x.Select((x, i) => (x, i)).Where(p => p.x >= Math.Min(start, end) && p.x <= Math.Max(start, end)).Select(p => _y[p.i]).ToArray();
                return start == end || inside.Length == 0 ? A(start) : inside.Average() * 10 / Path;
            }

            private double Baselined(BaselineTypes type, double xStart, double xEnd, double base1Start, double base1End, double base2Start, double base2End)
            {
                double baseline = 0;
                if (type == BaselineTypes.TwoWavelengths)
                {
                    double x1 = (base1Start + base1End) / 2, x2 = (base2Start + base2End) / 2, y1 = Mean(base1Start, base1End);
                    baseline = x1 == x2 ? y1 : y1 + (Mean(base2Start, base2End) - y1) * ((xStart + xEnd) / 2 - x1) / (x2 - x1);
                }
                else if (type == BaselineTypes.TwoPointWithBase || type == BaselineTypes.TwoPointNoBase)
                {
                    // The flat level of its two points, Base1Start and Base1End.
                    baseline = (A(base1Start) + A(base1End)) / 2;
                }
                else if (type != BaselineTypes.None)
                {
                    baseline = Mean(base1Start, base1End);
                }
                return Mean(xStart, xEnd) - baseline;
            }
        }

        /// <summary>
        /// An equation: numbers, + − × ÷ (or * /), parentheses, unary minus, M(name) (the
        /// measurement of that MeasName; a number: A at that wavelength), Y(a) = A(a),
        /// Y(a,b) = A(a) − A(b), Path(). Unknown names throw InvalidOperationException.
        /// </summary>
        private class Expression
        {
            private readonly string _text;
            private readonly Sample _sample;
            private int _pos;

            public Expression(string text, Sample sample)
            {
                _text = text ?? string.Empty;
                _sample = sample;
            }

            public double Value()
            {
                double value = Sum();
                if (Peek() != '\0')
                {
                    throw Error();
                }
                return value;
            }

            private char Peek()
            {
                while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
                {
                    _pos++;
                }
                return _pos < _text.Length ? _text[_pos] : '\0';
            }

            private bool Take(string chars)
            {
                if (chars.IndexOf(Peek()) < 0)
                {
                    return false;
                }
                _pos++;
                return true;
            }

            private double Sum()
            {
                double value = Product();
                while (true)
                {
                    if (Take("+"))
                    {
                        value += Product();
                    }
                    else if (Take("-\u2212"))
                    {
                        value -= Product();
                    }
                    else
                    {
                        return value;
                    }
                }
            }

            private double Product()
            {
                double value = Unary();
                while (true)
                {
                    if (Take("*\u00d7"))
                    {
                        value *= Unary();
                    }
                    else if (Take("/\u00f7"))
                    {
                        value /= Unary();
                    }
                    else
                    {
                        return value;
                    }
                }
            }

            private double Unary()
            {
                if (Take("-\u2212"))
                {
                    return -Unary();
                }
                if (Take("("))
                {
                    double value = Sum();
                    if (!Take(")"))
                    {
                        throw Error();
                    }
                    return value;
                }
                int start = _pos;
                while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '.'))
                {
                    _pos++;
                }
                string token = _text.Substring(start, _pos - start);
                if (token.Length > 0 && (char.IsDigit(token[0]) || token[0] == '.'))
                {
                    return Number(token);
                }
                if (!Take("("))
                {
                    throw token.Length == 0 ? Error() : Unknown(token);
                }
                int close = _text.IndexOf(')', _pos);
                if (close < 0)
                {
                    throw Error();
                }
                string argument = _text.Substring(_pos, close - _pos).Trim();
                _pos = close + 1;
                switch (token.ToUpperInvariant())
                {
                    case "M":
                        int index = _sample.Parameters.QuantMeasurements.MeasurementList.FindIndex(m => m.MeasName == argument);
                        return index >= 0 ? _sample.Measurements[index] : _sample.A(Number(argument));
                    case "Y":
                        string[] wavelengths = argument.Split(',');
                        return _sample.A(Number(wavelengths[0])) - (wavelengths.Length > 1 ? _sample.A(Number(wavelengths[1])) : 0);
                    case "PATH":
                        return _sample.Path;
                }
                throw Unknown(token);
            }

            private double Number(string text)
            {
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                {
                    throw Unknown(text);
                }
                return value;
            }

            private Exception Unknown(string name)
            {
                return new InvalidOperationException($"Unknown name '{name}' in equation '{_text}'");
            }

            private Exception Error()
            {
                return new InvalidOperationException($"Cannot read equation '{_text}'");
            }
        }
    }
}
