/*
 * Sends standards and samples for colorimetric assays and custom methods through one engine
 * harness. It checks that each standard updates the stored calibration and that later samples are
 * read off the fitted curve. Requests within a test run in order and build on each other. The
 * calibration is kept per assay and per experiment, a re-collect request replaces an earlier
 * standard, and a sample sent before enough standards gets the not-calibrated error. Calibration
 * details come back as strings in QuantResults, either a bracketed polynomial list or data-vector
 * JSON, and the helpers here parse both.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using DataVectorInterfaces;
using Pegasus.Backend.Engines.AnalysisEngine;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Utilities;
using Xunit;

namespace AnalysisEngine.Tests
{
    /// <summary>
    /// Standard curves. The example's standards (mg/mL, A at the assay wavelength) are (0.25, 0.21),
    /// (0.5, 0.40), (1, 0.90 read high, re-collected as 0.74), (1.5, 1.03), (2, 1.28); the sample reads
    /// 0.600 at 562 nm, 0.534 at 595, 0.424 at 650 and 0.404 at 660. Expected numbers are least-squares
    /// fits worked out by hand (normal equations) from these points.
    /// </summary>
    public class StandardCurveTests
    {
        /// <summary>
        /// Errors is a collection of strings, so Assert.Contains with this constant needs one error
        /// equal to it exactly, not one that merely contains it.
        /// </summary>
        private const string NotCalibrated = "The method is not calibrated";

        /// <summary>
        /// xUnit creates a new class instance, and so a new harness, for each test.
        /// </summary>
        private readonly EngineHarness _engine = new EngineHarness();

        /// <summary>
        /// Every request made through this helper overwrites the sample type and curve type, so a
        /// test's standards and its sample must be given the same values. spectrum replaces the
        /// data vector's spectrum file, and experiment replaces the measurement's experiment id.
        /// </summary>
        private ColorimetricsQuantificationResultsEvent Colorimetric(string file, string sampleType = "ProteinBCA", string curveType = "Linear", string spectrum = null, string experiment = null)
        {
            return _engine.SendOne<ColorimetricsQuantificationResultsEvent>(file, json =>
            {
                json["ColorimetricsSettings"]["SampleType"] = sampleType;
                json["ColorimetricsSettings"]["CurveType"] = curveType;
                if (spectrum != null) json["MeasurementTO"]["Blob"]["IDataVector"]["Spectrum"] = spectrum;
                if (experiment != null) json["MeasurementTO"]["ExperimentId"] = experiment;
            });
        }

        /// <summary>Adds the five good standards one by one; returns each request's calibration info.</summary>
        private List<Dictionary<string, object>> AddStandards(string sampleType = "ProteinBCA", string curveType = "Linear")
        {
            // Standard 3 is sent with the re-collected spectrum, so the five standards never
            // include the high 0.90 reading. The list is in sending order, so index i holds the
            // calibration state after i + 1 standards.
            return Enumerable.Range(1, 5).Select(n => Colorimetric($"colorimetric-std{n}.json", sampleType, curveType,
                n == 3 ? "colorimetric-std3-recollect.csv" : null).QuantResults).ToList();
        }

        private static double[] Numbers(object list)
        {
            // RemoveEmptyEntries turns "[]" into an empty array, and the invariant culture keeps
            // the dot as the decimal separator.
            return ((string)list).Trim('[', ']').Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        }

        private static double[] Axis(object dataVector, string axis)
        {
            // The value is a serialised data vector, and its named axis is a JSON array of
            // numbers.
            return JsonNode.Parse((string)dataVector)[axis].AsArray().Select(v => (double)v).ToArray();
        }

        private static void AssertNumbers(double[] expected, double[] actual, int precision)
        {
            // Comparing lengths first makes a missing or extra coefficient fail plainly instead of
            // raising an index error.
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++) Assert.Equal(expected[i], actual[i], precision);
        }

        [Fact]
        public void StandardsCalibrateTheAssayAReCollectReplacesOneAndTheSampleIsReadOffTheCurve()
        {
            var first = Colorimetric("colorimetric-std1.json").QuantResults;
            // One standard cannot fit a line, so the status and method state are "False", the
            // polynomial is empty and no curve is sampled; the pair list already holds the single
            // point.
            Assert.Equal("False", first["StandardsCurveStatus"]);
            Assert.Equal("False", first["QuantMethodState"]);
            Assert.Equal("[]", first["CorrectionPolynomial"]);
            Assert.False(first.ContainsKey("standardcurve"));
            AssertNumbers(new[] { 0.21 }, Axis(first["absconcpairs"], "Y"), 6);

            foreach (var n in new[] { 2, 3, 4, 5 }) Colorimetric($"colorimetric-std{n}.json");
            // This replaces standard 3's 0.90 with 0.74, so the fit below uses the five good
            // points.
            var info = _engine.SendOne<ColorimetricsQuantificationResultsEvent>("colorimetric-recollect.json").QuantResults;

            Assert.Equal("True", info["StandardsCurveStatus"]);
            Assert.Equal("True", info["QuantMethodState"]);
            Assert.Equal("0.995", info["r2value"]);
            double[] poly = Numbers(info["CorrectionPolynomial"]);
            // The intercept comes first, then the slope.
            AssertNumbers(new[] { 0.089451, 0.611951 }, poly, 6);
            AssertNumbers(new[] { 0.25, 0.5, 1, 1.5, 2 }, Axis(info["absconcpairs"], "X"), 6);
            AssertNumbers(new[] { 0.21, 0.40, 0.74, 1.03, 1.28 }, Axis(info["absconcpairs"], "Y"), 6);
            double[] x = Axis(info["standardcurve"], "X"), y = Axis(info["standardcurve"], "Y");
            // The 101 points run from the lowest to the highest standard, 0.25 to 2 in steps of
            // 0.0175, and each one lies on the polynomial.
            Assert.Equal(101, x.Length);
            Assert.Equal(0.25, x[0], 6);
            Assert.Equal(2.0, x[100], 6);
            AssertNumbers(x.Select(v => poly[0] + poly[1] * v).ToArray(), y, 6);

            var sample = _engine.SendOne<ColorimetricsQuantificationResultsEvent>("colorimetric-sample.json");
            Assert.Equal(Guid.Parse("c0a80600-0000-4000-8000-000000000006"), sample.CorrelationId);
            Assert.Empty(sample.Errors);
            // Inverting the line gives (0.600 − 0.089451) / 0.611951 = 0.834.
            Assert.Equal(0.834, (double)sample.QuantResults["ProteinBCA"], 3);
            Assert.Equal(0.6, (double)sample.QuantResults["A562"], 3);
        }

        [Theory]
        [InlineData("Linear", 2, "0.995", new[] { 0.089451, 0.611951 }, 0.834)]
        [InlineData("Linear Thru Zero", 1, "0.981", new[] { 0, 0.674050 }, 0.890)]
        [InlineData("2nd Order Polynomial", 3, "1.000", new[] { 0.011998, 0.820008, -0.093228 }, 0.788)]
        [InlineData("Second Order Poly Thru Zero", 2, "1.000", new[] { 0, 0.844127, -0.102769 }, 0.786)]
        [InlineData("Third Order Poly", 4, "1.000", new[] { 0.004152, 0.854554, -0.129748, 0.010710 }, 0.785)]
        [InlineData("3rd Order Poly Through Zero", 3, "1.000", new[] { 0, 0.870215, -0.144846, 0.014883 }, 0.783)]
        [InlineData("Interpolation", 2, "1.000", new double[0], 0.794)]
        public void EachCurveTypeIsFittedOnceItHasEnoughStandardsAndInvertedForTheSample(string curveType, int needed, string r2, double[] poly, double concentration)
        {
            var infos = AddStandards(curveType: curveType);

            // The first "True" shows how many standards each curve type needs: one for Linear Thru
            // Zero, three for 2nd Order Polynomial, four for Third Order Poly. Once a curve is
            // fitted it stays fitted as more standards arrive.
            Assert.Equal(needed, infos.FindIndex(i => (string)i["StandardsCurveStatus"] == "True") + 1);
            Assert.All(infos.Skip(needed), i => Assert.Equal("True", i["StandardsCurveStatus"]));
            Assert.Equal(r2, infos[4]["r2value"]);
            AssertNumbers(poly, Numbers(infos[4]["CorrectionPolynomial"]), 6);
            var sample = Colorimetric("colorimetric-sample.json", curveType: curveType);
            // For example, Linear Thru Zero gives 0.6 / 0.674050 = 0.890. Interpolation publishes
            // an empty polynomial but still yields a concentration.
            Assert.Equal(concentration, (double)sample.QuantResults["ProteinBCA"], 3);
        }

        [Fact]
        public void ASampleAboveTheTopOfASecondOrderCurveHasNoConcentration()
        {
            // The curve peaks at 1.815 (x = 4.40); the sample at a 3 mm path reads 2.0 at 10 mm.
            AddStandards(curveType: "2nd Order Polynomial");
            var sample = _engine.SendOne<ColorimetricsQuantificationResultsEvent>("colorimetric-sample.json", json =>
            {
                json["ColorimetricsSettings"]["CurveType"] = "2nd Order Polynomial";
                json["MeasurementTO"]["Blob"]["IDataVector"]["Pathlength"] = 3;
            });

            // The sample reads 0.6 × 10 / 3 mm = 2.0, which is above the curve's peak, so no
            // concentration maps to it. The results are null, and the error reports a range
            // problem rather than a missing calibration.
            Assert.Null(sample.QuantResults);
            Assert.Contains(sample.Errors, e => e.Contains("outside the calibration curve"));
            Assert.DoesNotContain(NotCalibrated, sample.Errors);
        }

        [Theory]
        [InlineData("ProteinBCA", "A562", 0.600, 0.834)]
        [InlineData("ProteinBradford", "A595", 0.534, 0.726)]
        [InlineData("ProteinLowry", "A650", 0.424, 0.547)]
        [InlineData("ProteinPierce", "A660", 0.404, 0.514)]
        public void EachAssayReadsItsOwnWavelength(string sampleType, string measurement, double absorbance, double concentration)
        {
            AddStandards(sampleType);
            var sample = Colorimetric("colorimetric-sample.json", sampleType);

            Assert.Equal(absorbance, (double)sample.QuantResults[measurement], 3);
            // All four match the same linear curve; for example, (0.534 − 0.089451) / 0.611951 =
            // 0.726.
            Assert.Equal(concentration, (double)sample.QuantResults[sampleType], 3);
        }

        [Fact]
        public void EachAssayAndExperimentHasItsOwnCurve()
        {
            var before = Colorimetric("colorimetric-sample.json");
            Assert.Null(before.QuantResults);
            Assert.Contains(NotCalibrated, before.Errors);

            AddStandards();
            var otherAssay = Colorimetric("colorimetric-sample.json", "ProteinBradford");
            var sameAssay = Colorimetric("colorimetric-sample.json");
            var otherExperiment = Colorimetric("colorimetric-sample.json", experiment: Guid.NewGuid().ToString());

            // BCA standards calibrate only BCA in this experiment, so Bradford and a new
            // experiment id are still not calibrated.
            Assert.Contains(NotCalibrated, otherAssay.Errors);
            Assert.Equal(0.834, (double)sameAssay.QuantResults["ProteinBCA"], 3);
            Assert.Null(otherExperiment.QuantResults);
            Assert.Contains(NotCalibrated, otherExperiment.Errors);
        }

        // Linear fit of (0, 0), (0.25, 0.21) ... (2, 1.28): 0.051474 + 0.638316 x; without (0, 0) the first
        // standard keeps its own concentration and the fit is the example's 0.089451 + 0.611951 x.
        [Theory]
        [InlineData(0, 0.859)]
        [InlineData(1, 0.834)]
        public void InitialStandardsCalibrateTheAssayForTheirGroup(int skipped, double concentration)
        {
            var m = _engine.SendOne<ColorimetricsInitialStandardsResultEvent>("initial-standards.json", json =>
            {
                // "Absourbances" is the request's own field name. Removing index 0 from both lists
                // drops the first pair from each, so absorbances and concentrations stay aligned.
                foreach (var list in new[] { "Absourbances", "Concentrations" })
                    for (int i = 0; i < skipped; i++) json[list].AsArray().RemoveAt(0);
            });
            // The sample is sent after the initial standards and depends on the calibration they
            // set for its group.
            var sample = _engine.SendOne<ColorimetricsQuantificationResultsEvent>("initial-standards-sample.json");

            Assert.True(m.IsSucceeded);
            Assert.Equal(Guid.Parse("1a500000-0000-4000-8000-000000000001"), m.CorrelationId);
            // With the (0, 0) point kept, (0.6 − 0.051474) / 0.638316 = 0.859.
            Assert.Equal(concentration, (double)sample.QuantResults["ProteinBCA"], 3);
        }

        [Fact]
        public void CalibratingBeforeAnyStandardFailsWithoutThrowing()
        {
            var bca = new QuantifyProteinBCA("b1d3f5a7-2c4e-4a6b-8d0f-1e3a5c7e9b2d");
            bca.CreateQuantMethod();

            // With no standards yet, Calibrate returns false instead of throwing.
            Assert.False(bca.Calibrate("Linear"));
        }

        [Theory]
        [InlineData("ProteinBCA", new double[0], new double[0])]
        [InlineData("ProteinLowry", new[] { 0.1, 0.2 }, new[] { 0.5 })]
        [InlineData("Unknown", new[] { 0.1, 0.2 }, new[] { 0.5, 1.0 })]
        public void InitialStandardsFailOnBadListsOrAnUnknownAssay(string sampleType, double[] absorbances, double[] concentrations)
        {
            var m = _engine.SendOne<ColorimetricsInitialStandardsResultEvent>("initial-standards.json", json =>
            {
                // The rows send empty lists, lists of unequal length, and an assay name the engine
                // does not know; each must fail.
                json["SampleType"] = sampleType;
                json["Absourbances"] = new JsonArray(absorbances.Select(v => (JsonNode)v).ToArray());
                json["Concentrations"] = new JsonArray(concentrations.Select(v => (JsonNode)v).ToArray());
            });

            Assert.False(m.IsSucceeded);
        }

        [Theory]
        // The equation Y(562,750)/Path() gives half the standard's A562 (Path() read as 1).
        [InlineData(true, new[] { 0.40, 0.74, 1.28 }, new[] { 0.13, 0.58 }, 0.8)]
        [InlineData(false, new[] { 0.20, 0.37, 0.64 }, new[] { 0.065, 0.29 }, 1.1)]
        public void CustomMethodStandardsAreAddedReCollectedAndTheSampleQuantified(bool wavelengthSelected, double[] y, double[] poly, double protein)
        {
            // This edit is applied to every request, so the standards, the re-collect and the
            // sample are all worked out in the same way.
            Action<JsonNode> method = json => json["CustomMethod"]["MethodParamInfo"]["AnalysisWavelengthSelected"] = wavelengthSelected;
            CustomMethodQuantificationResultsEvent Send(string file) => _engine.SendOne<CustomMethodQuantificationResultsEvent>(file, method);

            Assert.Contains(NotCalibrated, Send("custom-standards-sample.json").Errors);
            Assert.Equal("False", Send("custom-standards-std1.json").QuantResults["StandardsCurveStatus"]);
            // Two standards are enough for this method to fit, so the status turns "True" at the
            // second one.
            Assert.Equal("True", Send("custom-standards-std2.json").QuantResults["StandardsCurveStatus"]);
            Send("custom-standards-std3.json");
            var info = Send("custom-standards-recollect.json").QuantResults;
            var sample = Send("custom-standards-sample.json");

            AssertNumbers(new[] { 0.5, 1, 2 }, Axis(info["absconcpairs"], "X"), 6);
            // Without the selected wavelength, the equation's halved values become the Y values
            // and the polynomial halves with them: 0.13 becomes 0.065, and 0.58 becomes 0.29.
            AssertNumbers(y, Axis(info["absconcpairs"], "Y"), 6);
            AssertNumbers(poly, Numbers(info["CorrectionPolynomial"]), 6);
            // The curve keeps its concentration units and the equation's units as its Y title.
            var curve = ((string)info["standardcurve"]).DeserializeDVFromString();
            curve.GetAxisByType(DimensionTypes.X_axis, out var x);
            curve.GetAxisByType(DimensionTypes.Y_axis, out var abs);
            Assert.Equal("mg/mL", x.AxisUnitTextLong);
            Assert.Equal("Absorbance", abs.AxisUnitTextLong);
            Assert.Equal("Abs", abs.AxisLongTitle);
            Assert.Empty(sample.Errors);
            Assert.Equal(protein, (double)sample.QuantResults["Protein"], 3);
        }

        [Fact]
        public void AnAnalysisCorrectionWithNoWavelengthLeavesTheCustomResultEmpty()
        {
            // SetupCustomQuant throws; the handler logs it and publishes the event with its error and no results.
            var m = _engine.SendOne<CustomMethodQuantificationResultsEvent>("custom-standards-std1.json", json =>
            {
                var info = json["CustomMethod"]["MethodParamInfo"];
                info["AnalysisWavelengthSelected"] = false;
                info["AnalysisWavelength"] = 0;
                info["AnalysisCorrection"] = "AtASingleWavelength";
            });

            // The result is null with exactly one error, rather than an exception escaping the
            // harness.
            Assert.Null(m.QuantResults);
            Assert.Single(m.Errors);
        }
    }
}
