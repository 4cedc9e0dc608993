/*
 * Runs the protein A280, protein A205, microarray, proteins-and-labels and custom-method
 * quantifications through the engine harness. Each starts from its own JSON request file, and the
 * tests edit fields of the parsed request to pick sample types, coefficients and corrections.
 * Every expected value is worked out by hand from the stored spectrum, so changing a request file
 * means working these numbers out again. Errors come back on the event and are not thrown: most
 * events leave Errors null on success, while the custom-method event returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Pegasus.Common.Contracts.AnalysisEngine;
using Xunit;

namespace AnalysisEngine.Tests
{
    /// <summary>
    /// Quantification jobs without standards. Expected values are hand-computed from the request's
    /// CSV spectrum: absorbances × 10 / pathlength, less baselines and percent corrections.
    /// </summary>
    public class QuantificationTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test starts with its own
        /// harness.
        /// </summary>
        private readonly EngineHarness _engine = new EngineHarness();

        /// <summary>
        /// The key is checked before the cast, so a missing result fails with the key's name as the
        /// message instead of a KeyNotFoundException; precision is the number of decimal places
        /// compared.
        /// </summary>
        private static void Has(IDictionary<string, object> results, string key, double expected, int precision)
        {
            Assert.True(results.ContainsKey(key), key);
            Assert.Equal(expected, (double)results[key], precision);
        }

        // Protein A280: 1 mm spectrum, A280 0.067 (0.67 at 10 mm), A260 0.0364.
        [Fact]
        public void ProteinA280PublishesBsaConcentration()
        {
            var m = _engine.SendOne<ProteinA280QuantificationResultsEvent>("protein-a280.json");

            Assert.Null(m.Errors);
            Assert.Equal(Guid.Parse("2b7c4e91-6d3a-4f58-9e1b-0a5c8d2f7e43"), m.CorrelationId);
            Has(m.QuantResults, "Protein A280", 1.0, 3);
            Has(m.QuantResults, "A260", 0.364, 3);
            Has(m.QuantResults, "A280", 0.67, 3);
            // 0.364 / 0.67 = 0.543, compared to two places.
            Has(m.QuantResults, "260/280", 0.54, 2);
        }

        [Theory]
        [InlineData("Abs", null, null, null, 0.67)]
        [InlineData("LgG", null, null, null, 0.489)]
        [InlineData("Lysozyme", null, null, null, 0.254)]
        [InlineData("OtherProteinE1", "5.8", null, null, 1.155)]
        [InlineData("OtherProteinEmw", null, "43.8", "66.5", 1.017)] // E1% = 43.8e3 / 66.5e3 × 10
        public void ProteinA280DividesByTheSampleTypesE1Percent(string sampleType, string extCoef, string e1000, string mw, double expected)
        {
            // Assigning null writes a JSON null, so fields that the sample type does not read are
            // sent empty rather than keeping the file's values.
            var m = _engine.SendOne<ProteinA280QuantificationResultsEvent>("protein-a280.json", json =>
            {
                json["SampleType"] = sampleType;
                json["ExtCoef"] = extCoef;
                json["E1000"] = e1000;
                json["MW"] = mw;
            });

            // Concentration is A280 × 10 / E1%. For OtherProteinE1 that is 0.67 × 10 / 5.8 =
            // 1.155. For OtherProteinEmw the E1% is 6.586, which gives 1.017.
            Has(m.QuantResults, "Protein A280", expected, 3);
        }

        // A coefficient or weight that is not a number is reported, not turned into an infinite concentration.
        [Theory]
        [InlineData("protein-a280.json", "OtherProteinE1", "", "43.8", "66.5")]
        [InlineData("protein-a280.json", "OtherProteinEmw", "5.8", "", "66.5")]
        [InlineData("protein-a280.json", "OtherProteinEmw", "5.8", "43.8", "")]
        [InlineData("proteins-labels-quant.json", "OtherProteinEmw", "5.8", "", "66.5")]
        public void AnExtinctionOrWeightThatIsNoNumberIsAnError(string file, string sampleType, string extCoef, string e1000, string mw)
        {
            // IsAssignableFrom accepts any event derived from QuantificationResultsEvent, so one
            // check covers both the A280 and the proteins-and-labels events; Single also requires
            // that exactly one event is published.
            var m = Assert.IsAssignableFrom<QuantificationResultsEvent>(Assert.Single(_engine.Send(file, json =>
            {
                // Proteins-and-labels requests keep these fields inside their settings object,
                // while A280 requests keep them at the top level; the fallback writes to whichever
                // the file uses.
                var settings = json["ProteinsAndLabelsSettings"] ?? json;
                // Each row leaves empty the field its sample type reads: ExtCoef for
                // OtherProteinE1, and E1000 or MW for OtherProteinEmw.
                settings["SampleType"] = sampleType;
                settings["ExtCoef"] = extCoef;
                settings["E1000"] = e1000;
                settings["MW"] = mw;
            })));

            Assert.Empty(m.QuantResults);
            Assert.Contains("FormatException", Assert.Single(m.Errors));
        }

        // Protein A205: 2 mm spectrum; at 10 mm A205 7.77, A280 0.2525, A340 0.02.
        [Fact]
        public void ProteinA205PublishesMethod31Concentration()
        {
            var m = _engine.SendOne<ProteinA205QuantificationResultsEvent>("protein-a205.json");

            Assert.Null(m.Errors);
            Has(m.QuantResults, "Protein A205", 0.25, 3); // (7.77 − 0.02) / 31
            Has(m.QuantResults, "A205", 7.77, 6);
            Has(m.QuantResults, "A280", 0.2525, 6);
            Assert.False(m.QuantResults.ContainsKey("Axxx"));
        }

        /// <summary>
        /// Scopes takes A340 from both readings, so A205 is 7.77 − 0.02 = 7.75 and A280 is 0.2325.
        /// Then 120 × 0.2325 / 7.75 = 3.6, and 7.75 / 30.6 = 0.253. Other divides by 25, giving
        /// 0.31. A non-numeric "n/a" falls back to the 0.25 of the default 31; unlike the A280
        /// case, it is not an error.
        /// </summary>
        [Theory]
        [InlineData("ProteinA205MethodScopes", null, 0.253)] // 7.75 / (27 + 120 × 0.2325 / 7.75)
        [InlineData("ProteinA205MethodOther", "25", 0.31)]
        [InlineData("ProteinA205MethodOther", "n/a", 0.25)]
        public void ProteinA205DividesByTheMethodsCoefficient(string sampleType, string extCoef, double expected)
        {
            var m = _engine.SendOne<ProteinA205QuantificationResultsEvent>("protein-a205.json", json =>
            {
                json["SampleType"] = sampleType;
                json["ExtCoef"] = extCoef;
            });

            Has(m.QuantResults, "Protein A205", expected, 3);
        }

        // MicroArray: 10 mm; A260 1.0512, A280 0.5964; Cy3 at 550 0.166 and Cy5 at 650 0.133 over a
        // 400/750 baseline of 0.016 and 0.008.
        [Fact]
        public void MicroArrayPublishesNucleicAcidAndDyes()
        {
            var m = _engine.SendOne<MicroArrayQuantificationResultsEvent>("microarray-quant.json");

            Assert.Null(m.Errors);
            Assert.Equal("Cy3", m.Dye1.Name);
            Assert.Equal("Cy5", m.Dye2.Name);
            // 0.166 − 0.016 = 0.15 and 0.133 − 0.008 = 0.125, each dye over its own baseline.
            Has(m.QuantResults, "Dye 1 Abs", 0.15, 3);
            Has(m.QuantResults, "Dye 2 Abs", 0.125, 3);
            Has(m.QuantResults, "Dye 1", 1.0, 3); // 0.15 / 150000 M
            Has(m.QuantResults, "Dye 2", 0.5, 3);
            Has(m.QuantResults, "A260", 1.039, 3); // 1.0512 − 0.08 × 0.15 − 0 × 0.125
            Has(m.QuantResults, "A280", 0.578, 3); // 0.5964 − 0.08 × 0.15 − 0.05 × 0.125
            // 1.0392 / 0.57815 = 1.797, compared to two places.
            Has(m.QuantResults, "260/280", 1.8, 2);
            // 1.0392 × 50 = 51.96.
            Has(m.QuantResults, "Nucleic Acid", 52.0, 1);
        }

        [Fact]
        public void MicroArrayBackgroundCorrectionSubtractsTheAnalysisWavelength()
        {
            // Only the analysis correction is switched on, so the dye results stay as they are
            // without it.
            var m = _engine.SendOne<MicroArrayQuantificationResultsEvent>("microarray-quant.json", json =>
                json["MicroArraySettings"]["IsAnalysisCorrectionChecked"] = true);

            Has(m.QuantResults, "Nucleic Acid", 49.4, 1); // (1.0512 − 0.0511 − 0.012) × 50
            Has(m.QuantResults, "Dye 1", 1.0, 3);
        }

        [Fact]
        public void MicroArrayReportsInTheChosenUnits()
        {
            var m = _engine.SendOne<MicroArrayQuantificationResultsEvent>("microarray-quant.json", json =>
            {
                json["MicroArraySettings"]["NucleicAcidUnit"] = "\u00b5g/\u00b5L";
                json["MicroArraySettings"]["Dye1"]["Unit"] = "mM";
            });

            // Both are a thousandth of the result in the default unit: 52 becomes 0.052, and 1.0
            // becomes 0.001.
            Has(m.QuantResults, "Nucleic Acid", 0.052, 4);
            Has(m.QuantResults, "Dye 1", 0.001, 6);
        }

        [Fact]
        public void MicroArrayWithOneDyeCorrectsByThatDyeOnly()
        {
            var m = _engine.SendOne<MicroArrayQuantificationResultsEvent>("microarray-quant.json", json =>
                json["MicroArraySettings"]["Dye2"] = null);

            // With Dye2 null, A280 keeps only Dye 1's term, 0.5964 − 0.012 = 0.5844. A260 is
            // unchanged because Dye 2's term there was zero.
            Has(m.QuantResults, "A280", 0.584, 3);
            Has(m.QuantResults, "A260", 1.039, 3);
            Assert.False(m.QuantResults.ContainsKey("Dye 2"));
        }

        // Proteins & Labels: 2 mm; Alexa Fluor 488 (495 nm) and Cy5 (650 nm) on BSA. Unsloped, each
        // dye's baseline is the flat level of its two points, A450 0.0043 and A850 0.
        [Fact]
        public void ProteinsAndLabelsPublishesProteinDyesAndRatios()
        {
            var m = _engine.SendOne<ProteinsAndLabelsQuantificationResultsEvent>("proteins-labels-quant.json");

            Assert.Null(m.Errors);
            Has(m.QuantResults, "Proteins and Labels", 1.041, 3);
            Has(m.QuantResults, "A260", 0.391, 3);
            Has(m.QuantResults, "A280", 0.698, 3);
            Has(m.QuantResults, "260/280", 0.56, 2);
            // (0.0320 − 0.00215) × 10 / 2 mm = 0.149, and (0.0220 − 0.00215) × 5 = 0.099.
            Has(m.QuantResults, "Dye 1 Abs", 0.149, 3);
            Has(m.QuantResults, "Dye 2 Abs", 0.099, 3);
            // A495 0.0320 and A650 0.0220 less the flat level, at 10 mm, ÷ ε, in pmol/µL.
            Has(m.QuantResults, "Dye 1", (0.0320 - (0.0043 + 0) / 2) * 5 / 71000 * 1e6, 3);
            Has(m.QuantResults, "Dye 2", (0.0220 - (0.0043 + 0) / 2) * 5 / 250000 * 1e6, 3);
            // 0.149 / 0.698 = 0.21 and 0.099 / 0.698 = 0.14.
            Has(m.QuantResults, "Dye1/280", 0.21, 2);
            Has(m.QuantResults, "Dye2/280", 0.14, 2);
        }

        [Theory]
        [InlineData(true, false, 1.042, 2.004, 0.2)]  // dyes over the 400/750 line
        [InlineData(false, true, 0.973, 2.102, 0.21)] // A280 less A340
        public void ProteinsAndLabelsCorrections(bool sloping, bool analysis, double protein, double dye1, double dye1Ratio)
        {
            // The first row takes each dye's baseline from the 400/750 line instead of the flat
            // two-point level, which lowers Dye 1 to 2.004. The second row subtracts A340 from
            // A280 before the protein and the ratios are worked out, and leaves Dye 1 at its
            // default of 2.102.
            var m = _engine.SendOne<ProteinsAndLabelsQuantificationResultsEvent>("proteins-labels-quant.json", json =>
            {
                json["ProteinsAndLabelsSettings"]["IsSlopingDyeCorrectionChecked"] = sloping;
                json["ProteinsAndLabelsSettings"]["IsAnalysisCorrectionChecked"] = analysis;
            });

            Has(m.QuantResults, "Proteins and Labels", protein, 3);
            Has(m.QuantResults, "Dye 1", dye1, 3);
            Has(m.QuantResults, "Dye1/280", dye1Ratio, 2);
        }

        [Theory]
        [InlineData("Abs", null, null, null, 0.698)]
        [InlineData("LgG", null, null, null, 0.509)]
        [InlineData("OtherProteinE1", "5.8", null, null, 1.203)]
        [InlineData("OtherProteinEmw", null, "43.8", "66.5", 1.059)]
        public void ProteinsAndLabelsProteinBySampleType(string sampleType, string extCoef, string e1000, string mw, double expected)
        {
            var m = _engine.SendOne<ProteinsAndLabelsQuantificationResultsEvent>("proteins-labels-quant.json", json =>
            {
                var s = json["ProteinsAndLabelsSettings"];
                s["SampleType"] = sampleType;
                s["ExtCoef"] = extCoef;
                s["E1000"] = e1000;
                s["MW"] = mw;
            });

            // These are the same E1% choices as in the A280 tests, applied to the dye-corrected
            // A280 of 0.698; Abs returns that value unchanged.
            Has(m.QuantResults, "Proteins and Labels", expected, 3);
        }

        [Fact]
        public void ProteinsAndLabelsLeavesOutADyeNamedNone()
        {
            var m = _engine.SendOne<ProteinsAndLabelsQuantificationResultsEvent>("proteins-labels-quant.json", json =>
                json["ProteinsAndLabelsSettings"]["Dye2"]["Name"] = "None");

            // Naming a dye None drops its correction. A280 rises from 0.698 to 0.703, protein
            // rises from 1.041 to 1.049 in the same proportion, and neither Dye 2 key is
            // published.
            Has(m.QuantResults, "A280", 0.703, 3);
            Has(m.QuantResults, "Proteins and Labels", 1.049, 3);
            Assert.False(m.QuantResults.ContainsKey("Dye 2"));
            Assert.False(m.QuantResults.ContainsKey("Dye2/280"));
        }

        // Custom method: 5 mm; at 10 mm A260 0.858, A230 0.4276, A280 0.4864, A320 0.049, A340 0.042.
        [Fact]
        public void CustomMethodPublishesResultAndFormulas()
        {
            var m = _engine.SendOne<CustomMethodQuantificationResultsEvent>("custom-quant.json");

            // The custom-method event carries an empty Errors list on success, not null.
            Assert.Empty(m.Errors);
            Assert.Equal("Oligo", m.MethodParamInfo.ResultName);
            Has(m.QuantResults, "AnalysisWL", 0.809, 3);
            Has(m.QuantResults, "Oligo", 26.7, 1); // (0.858 − 0.049) × 33 ng/µL = µg/mL
            // Both ratios use readings less A320: 0.809 / (0.4864 − 0.049) = 1.850, and 0.809 /
            // (0.4276 − 0.049) = 2.137.
            Has(m.QuantResults, "260/280", 1.85, 3);
            Has(m.QuantResults, "260/230", 2.137, 3);
        }

        [Theory]
        [InlineData(false, "None", 0.858, 28.3)]
        [InlineData(true, "WithinARange", 0.788, 31.5)] // 320/340 line at 260: 0.07; ÷ 25 per mg/mL, in µg/mL
        public void CustomMethodByFactorOrCoefficient(bool useExtCoeff, string correction, double a, double expected)
        {
            // With None, A260 stays 0.858, and 0.858 × 33 = 28.3. With the coefficient, 0.858 −
            // 0.07 = 0.788, and 0.788 / 25 × 1000 = 31.5.
            var m = _engine.SendOne<CustomMethodQuantificationResultsEvent>("custom-quant.json", json =>
            {
                var info = json["CustomMethod"]["MethodParamInfo"];
                info["UseExtCoeff"] = useExtCoeff;
                // ExtCoeff is set to 25 in both rows; only UseExtCoeff decides whether it takes
                // the place of the 33 factor.
                info["ExtCoeff"] = 25;
                info["AnalysisCorrection"] = correction;
            });

            Has(m.QuantResults, "AnalysisWL", a, 3);
            Has(m.QuantResults, "Oligo", expected, 1);
        }

        [Fact]
        public void CustomMethodEquationWithUnknownMeasurementReturnsAnError()
        {
            var m = _engine.SendOne<CustomMethodQuantificationResultsEvent>("custom-quant.json", json =>
                json["CustomMethod"]["MethodParamInfo"]["FormulaList"][0]["Equation"] = "M(Blank)/M(AnalysisWL)");

            // An equation that names a measurement the method does not define gives one error
            // naming it and no results at all, rather than a partial set.
            Assert.Contains("Blank", Assert.Single(m.Errors));
            Assert.Empty(m.QuantResults);
        }
    }
}
