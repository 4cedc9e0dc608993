/*
 * Tests the dsDNA/RNA deconvolution that runs with nucleic-acid identification: requests go
 * through EngineHarness, and the WibAnalysisResults_DnaRnaDeconvolution result of the published
 * update is read. Mix builds sample spectra from the dsDNA and RNA reference shapes in chosen A260
 * amounts, so a test knows which shares to expect back. Each mix file is deleted in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DataVectorOperations;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Utilities;
using Xunit;

namespace AnalysisEngine.Tests
{
    public class DnaRnaTests
    {
        private const string DnaRna = "WibAnalysisResults_DnaRnaDeconvolution";
        private readonly EngineHarness _engine = new EngineHarness();

        private static double At260(object spectrum)
        {
            // ExtractElement returns the y value at 260 nm through its out argument.
            VectorTools.ExtractElement(((string)spectrum).DeserializeDVFromString(), 260, out var y);
            return y;
        }

        /// <summary>Writes the spectrum dsDNA dna + RNA rna (A260) from the reference shapes; returns its file name.</summary>
        private static string Mix(double dna, double rna)
        {
            // Both CSV files must list the same wavelengths row for row. Zip pairs the rows by
            // position and stops at the shorter file, and only the dsDNA file's wavelength column
            // is kept.
            var dsDna = File.ReadAllLines(Path.Combine(EngineHarness.Requests, "dsdna.csv"));
            var rnaShape = File.ReadAllLines(Path.Combine(EngineHarness.Requests, "na-ident-rna.csv"));
            // A fresh name keeps runs from sharing a mix file.
            var mix = "mix-" + Guid.NewGuid() + ".csv";
            File.WriteAllLines(Path.Combine(EngineHarness.Requests, mix), dsDna.Zip(rnaShape, (d, r) =>
            {
                var a = d.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                var b = double.Parse(r.Split(',')[1], CultureInfo.InvariantCulture);
                // Each row is the wavelength, then dna × dsDNA + rna × RNA at four decimals with
                // the invariant culture. For example, Mix(1.0, 0.5) adds half the RNA shape to the
                // whole dsDNA shape.
                return FormattableString.Invariant($"{a[0]},{dna * a[1] + rna * b:F4}");
            }));
            return mix;
        }

        // The mixes: dsDNA 0.9 + RNA 0.3 (A260) for dsDNA, dsDNA 0.3 + RNA 0.9 for RNA.
        [Theory]
        [InlineData("na-ident.json", "Dna", 45.0, "Rna")]
        [InlineData("na-ident-rna.json", "Ran", 36.0, "Dna")]
        public void PublishesTheCorrectedConcentrationAndTheOtherSpeciesAndLogsTheRun(string request, string species, double concentration, string other)
        {
            // A fresh sample name lets the test find exactly one line of its own in the shared
            // DeconLog.csv, whatever other lines it holds.
            var sampleName = Guid.NewGuid().ToString();
            var log = Path.Combine(SystemConstants.CommonAppFolder, "Logs", "AnalysisServer", "DeconLog.csv");

            var m = _engine.SendOne<MeasurementDeconUpdateCommand>(request, json =>
                json["WorkflowProgress"]["InputArgs"]["samplename"] = sampleName);

            var r = m.AnalysisResults[DnaRna];
            // The corrected concentrations match 0.9 × 50 = 45 for dsDNA and 0.9 × 40 = 36 for
            // RNA. "Ran" is the key prefix the RNA result uses.
            Assert.Equal(concentration, (double)r.Results[species + "CorrectedCon"], 0.05);
            Assert.Equal(0.3, (double)r.Results["Contaminant" + other + "Abs"], 0.001);
            // The spectra are 50 × the absorbance (A260 0.9 and 0.3).
            Assert.Equal(45.0, At260(r.Spectra[species + "CorrectedSpectrum"]), 0.05);
            Assert.Equal(15.0, At260(r.Spectra["Contaminant" + other + "Spectrum"]), 0.05);
            // The same result object must also sit in a WibDeconvolution alert as its single
            // deconvolution result.
            Assert.Contains(m.AlertMetaDataList, a => a.MetaDataType == AnalysisMetaDataType.WibDeconvolution && a.DeconvolutionResults.Single() == r);
            Assert.Single(File.ReadAllLines(log), line => line.Contains(sampleName));
        }

        // A clean mix is no contaminant to either app's method, and each model reads its own species.
        [Theory]
        [InlineData("dsDNA", 1.0, 0.5, "DnaCorrectedCon", 50.0, "ContaminantRnaAbs", 0.5)]
        [InlineData("RNA", 2.0, 0.6, "RanCorrectedCon", 24.0, "ContaminantDnaAbs", 2.0)]
        public void CleanMixRaisesNoContaminantAndGivesTheSharesOfTheMix(string app, double dna, double rna, string corrected, double concentration, string other, double otherAbs)
        {
            var mix = Mix(dna, rna);
            try
            {
                // Both apps use the na-ident request with only the spectrum and app name changed.
                // The app decides which species is corrected and which one is reported as the
                // other's absorbance.
                var m = _engine.SendOne<MeasurementDeconUpdateCommand>("na-ident.json", json =>
                {
                    json["Measurement"]["Blob"]["PcModeMeasureSample.MeasureSample.Sample"]["Spectrum"] = mix;
                    json["WorkflowProgress"]["InputArgs"]["searchableappname"] = app;
                });

                Assert.DoesNotContain(m.AlertMetaDataList, a => a.MetaDataType == AnalysisMetaDataType.Wib);
                var r = m.AnalysisResults[DnaRna].Results;
                // For dsDNA, 1.0 × 50 = 50 with RNA at 0.5; for RNA, 0.6 × 40 = 24 with dsDNA at
                // 2.0.
                Assert.Equal(concentration, (double)r[corrected], 0.05);
                Assert.Equal(otherAbs, (double)r[other], 0.002);
            }
            finally
            {
                File.Delete(Path.Combine(EngineHarness.Requests, mix));
            }
        }

        [Fact]
        public void ContaminantsFoundLowerTheCorrectedConcentrationByTheirAbsorbance()
        {
            // The dsDNA mix with phenol of 0.1 A260 added: A260 1.3, of which dsDNA 0.9.
            var m = _engine.SendOne<MeasurementDeconUpdateCommand>("na-ident.json", json =>
                json["Measurement"]["Blob"]["PcModeMeasureSample.MeasureSample.Sample"]["Spectrum"] = "na-ident-phenol.csv");

            var found = m.AnalysisResults["WibAnalysisResults_Deconvolution"].Results;
            Assert.Equal(0.1, double.Parse((string)found["PhenolConcentration"], CultureInfo.InvariantCulture), 0.01);
            var r = m.AnalysisResults[DnaRna].Results;
            Assert.Equal(0.3, (double)r["ContaminantRnaAbs"], 0.002);
            // Phenol's 0.1 is left out of the correction: 45 = 0.9 × 50, and RNA keeps its 0.3.
            Assert.Equal(45.0, (double)r["DnaCorrectedCon"], 0.1);
        }

        /// <summary>
        /// The sample is A260 × (f dsDNA + (1 − f) RNA); expected: null = no DNA/RNA result, "" = a result
        /// without error text, else the error text. Shown for A260 in [1, 20] when both shares are at
        /// least 20%, or (error text) when the app's own species is under 10% of A260.
        /// </summary>
        [Theory]
        [InlineData("dsDNA", 1.5, 0.79, "")]
        [InlineData("dsDNA", 1.5, 0.81, null)]
        [InlineData("dsDNA", 1.5, 0.91, null)]
        [InlineData("dsDNA", 1.5, 0.11, null)]
        [InlineData("dsDNA", 1.5, 0.09, "LessThan20PercentDNA")]
        [InlineData("RNA", 1.5, 0.21, "")]
        [InlineData("RNA", 1.5, 0.19, null)]
        [InlineData("RNA", 1.5, 0.89, null)]
        [InlineData("RNA", 1.5, 0.91, "LessThan20PercentRNA")]
        [InlineData("RNA", 1.5, 0.09, null)]
        [InlineData("dsDNA", 1.0, 0.5, "")]
        [InlineData("dsDNA", 0.99, 0.5, null)]
        [InlineData("dsDNA", 20.0, 0.5, "")]
        [InlineData("dsDNA", 20.01, 0.5, null)]
        public void ShowsTheShareOrThe100PercentTextByThePurityAndA260Rules(string app, double a260, double dnaShare, string expected)
        {
            // For example, a260 1.5 and share 0.79 give dsDNA 1.185 and RNA 0.315 (21 % RNA), so a
            // result without error text is shown. At 0.81, RNA is 19 % and no result appears.
            var mix = Mix(a260 * dnaShare, a260 * (1 - dnaShare));
            try
            {
                var published = _engine.Send("na-ident.json", json =>
                {
                    json["Measurement"]["Blob"]["PcModeMeasureSample.MeasureSample.Sample"]["Spectrum"] = mix;
                    json["WorkflowProgress"]["InputArgs"]["searchableappname"] = app;
                });

                Assert.DoesNotContain(published, p => p is AnalysisAlertEvent);
                // r is null when no update was published or the update lacks the DNA/RNA result;
                // that must happen exactly when expected is null.
                var r = published.OfType<MeasurementDeconUpdateCommand>().SingleOrDefault()?.AnalysisResults
                    .GetValueOrDefault(DnaRna);
                Assert.Equal(expected == null, r == null);
                if (r != null)
                {
                    // A missing error text counts as empty, so "" rows pass only without
                    // CorrectedConErrorText.
                    Assert.Equal(expected, r.Results.GetValueOrDefault("CorrectedConErrorText") ?? "");
                    // Whenever the result is shown, the other species' absorbance is reported too.
                    Assert.True(r.Results.ContainsKey(app == "RNA" ? "ContaminantDnaAbs" : "ContaminantRnaAbs"));
                }
            }
            finally
            {
                File.Delete(Path.Combine(EngineHarness.Requests, mix));
            }
        }
    }
}
