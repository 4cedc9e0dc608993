/*
 * Tests nucleic-acid and Protein A280 identification in two ways: through EngineHarness requests,
 * and by calling the purity analyzers, the quant-answer transfer and the contaminant-sum check
 * directly. The harness tests edit a stored request (na-check.json or a280-ident.json), send it,
 * and read the published MeasurementDeconUpdateCommand or AnalysisAlertEvent. Helpers read result
 * values and spectrum heights back. Each contaminant is checked both as the reported number and as
 * its height in the returned spectrum, so the two must agree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DataVectorOperations;
using Pegasus.Backend.Engines.AnalysisEngine;
using Pegasus.Backend.Engines.AnalysisEngine.Analyzers;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Utilities;
using QuantFileFormat;
using Xunit;

namespace AnalysisEngine.Tests
{
    /// <summary>Nucleic-acid and Protein A280 identification: contaminants, purity, the contaminant sum.</summary>
    public class ContaminantTests
    {
        /// <summary>
        /// Prefix of the blob entry for the measured sample; its Spectrum names a CSV file from the
        /// requests folder.
        /// </summary>
        private const string Sample = "PcModeMeasureSample.MeasureSample.Sample";
        private readonly EngineHarness _engine = new EngineHarness();

        /// <summary>
        /// Result values may be strings or numbers, so both are read through their text with the
        /// invariant culture.
        /// </summary>
        private static double D(object v) => double.Parse(v.ToString(), CultureInfo.InvariantCulture);

        private static double At(string spectrum, double wavelength)
        {
            // The spectrum arrives as a serialized data vector string, and ExtractElement gives
            // its y value at the wavelength through the out argument.
            VectorTools.ExtractElement(spectrum.DeserializeDVFromString(), wavelength, out var y);
            return y;
        }

        // The contaminant identifier's Wib alert and result.
        private static DeconvolutionResult Contaminants(MeasurementDeconUpdateCommand m)
        {
            // The test fails unless there is exactly one Wib alert holding exactly one
            // deconvolution result. Same then checks that the alert and AnalysisResults share that
            // one object, not equal copies.
            var alert = Assert.Single(m.AlertMetaDataList, a => a.MetaDataType == AnalysisMetaDataType.Wib);
            var result = Assert.Single(alert.DeconvolutionResults);
            Assert.Same(m.AnalysisResults["WibAnalysisResults_Deconvolution"], result);
            Assert.Equal("WarningAboveLimit", result.HelpStatus);
            return result;
        }

        // dsDNA 90 % + RNA 10 % (A260 1.0) with phenol of A260 0.1; a bad blank files an Alert first.
        [Fact]
        public void NucleicAcidJobFlagsPhenolAfterTheBadBlank()
        {
            var m = _engine.SendOne<MeasurementDeconUpdateCommand>("na-check.json", json =>
                json["Measurement"]["Blob"]["PcModeMeasureSample.MeasureSample.WIBPotentialBadBlank"] = true);

            Assert.Equal(Guid.Parse("1c7e3a9f-5d2b-4f8a-9e6c-0b4d2f8a6c17"), m.MeasurementId);
            // The bad blank's Alert must come first in the list, ahead of the Wib contaminant
            // alert.
            Assert.Equal(AnalysisMetaDataType.Alert, m.AlertMetaDataList[0].MetaDataType);
            Assert.Equal("BadBlankHelpAboveLimit", m.AnalysisResults["WibAnalysisResults_BadBlank"].HelpLevels.Single().HelpTitle);
            var c = Contaminants(m);
            Assert.Equal(0.1, D(c.Results["PhenolConcentration"]), 0.01);
            Assert.True(c.Results.ContainsKey("PhenolConfidenceLevel"));
            // The reported phenol concentration must equal the phenol spectrum's height at 260 nm
            // to three places, so it is an A260 value.
            Assert.Equal(D(c.Results["PhenolConcentration"]), At(c.Spectra["PhenolSpectrum"], 260), 3);
        }

        // Protein of A280 1.0 with phenol of A280 0.1; the protein height x the sample type's factor.
        [Theory]
        [InlineData("Bsa", "", "", 1.493)]
        [InlineData("OtherProteinEmw", "43.824", "66.4", 1.515)]
        [InlineData("OtherProteinE1", "", "", 1.493, "6.7")]
        public void ProteinA280JobFlagsPhenolAndScalesTheProteinByTheSampleType(string type, string e1000, string mw, double protein, string extcoef = "")
        {
            // The sample type and its coefficients go in as workflow input arguments; a type
            // leaves the arguments it does not use as empty strings.
            var m = _engine.SendOne<MeasurementDeconUpdateCommand>("a280-ident.json", json =>
            {
                var args = json["WorkflowProgress"]["InputArgs"];
                args["sampletype"] = type;
                args["e1000"] = e1000;
                args["mw"] = mw;
                args["extcoef"] = extcoef;
            });

            var c = Contaminants(m);
            Assert.Equal(0.1, D(c.Results["PhenolConcentration"]), 3);
            Assert.True(c.Results.ContainsKey("PhenolConfidenceLevel"));
            Assert.Equal(0.1, At(c.Spectra["PhenolSpectrum"], 280), 3);
            // With a protein height of 1.0, the expected values match 10 / 6.7 ≈ 1.493 for Bsa and
            // for an E1 of 6.7. For the case with mw and e1000 they match 66.4 / 43.824 ≈ 1.515.
            Assert.Equal(protein, D(c.Results["ProteinConcentration"]), 3);
        }

        [Theory]
        [InlineData("dsDNA", "dsdna.csv", null, null, null, 0)]
        [InlineData("Protein A280", "a280-ident.csv", null, null, null, 0)]
        [InlineData("RNA", "na-check-rna-protein.csv", "ProteinConcentration", "ProteinConfidenceLevel", "ProteinSpectrum", 260)]
        [InlineData("dsDNA", "na-check-guhcl.csv", "GuanadineHClConcentration", "GuanadineConfidenceLevel", "GuanadineHCl_Spectrum", 230)]
        public void OnlyAnAddedContaminantIsFlaggedWithItsHeight(string app, string csv, string height, string confidence, string spectrum, double wavelength)
        {
            // Protein A280 runs use their own request. Every other app reuses the nucleic-acid
            // request, with its app name and sample spectrum replaced.
            var published = _engine.Send(app == "Protein A280" ? "a280-ident.json" : "na-check.json", json =>
            {
                json["WorkflowProgress"]["InputArgs"]["searchableappname"] = app;
                json["Measurement"]["Blob"][Sample]["Spectrum"] = csv;
            });

            // No AnalysisAlertEvent means no analyzer failed, whether or not anything was found.
            Assert.Empty(published.OfType<AnalysisAlertEvent>());
            var updates = published.OfType<MeasurementDeconUpdateCommand>().ToList();
            if (height == null)
            {
                // For clean spectra any number of updates may be published, but none may carry a
                // Wib alert.
                Assert.DoesNotContain(updates.SelectMany(u => u.AlertMetaDataList), a => a.MetaDataType == AnalysisMetaDataType.Wib);
                return;
            }
            // Each was added with a height of 0.1 at the wavelength.
            var c = Contaminants(Assert.Single(updates));
            Assert.Equal(0.1, D(c.Results[height]), 3);
            Assert.True(c.Results.ContainsKey(confidence));
            Assert.Equal(0.1, At(c.Spectra[spectrum], wavelength), 3);
        }

        [Fact]
        public void AnUpdateThatCannotBePublishedGivesAFailedAlertEvent()
        {
            // The harness publisher fails on this message type. The published list still records
            // the attempted update first, then the failed alert with the failure's message.
            _engine.Publisher.FailOn = typeof(MeasurementDeconUpdateCommand);

            var published = _engine.Send("na-check.json");

            Assert.IsType<MeasurementDeconUpdateCommand>(published[0]);
            var e = Assert.IsType<AnalysisAlertEvent>(published[1]);
            Assert.False(e.IsSucceeded);
            Assert.Equal("The broker is down", e.ErrorMessage);
        }

        [Theory]
        [InlineData("na-check.json", "1c7e3a9f-5d2b-4f8a-9e6c-0b4d2f8a6c17")]
        [InlineData("a280-ident.json", "9b3d7f1a-5c2e-4a8b-8f6d-2e0c4a6b8d31")]
        public void AnAnalyzerThatThrowsGivesAFailedAlertEvent(string file, string measurementId)
        {
            // Replacing the sample object with a plain string makes the analyzers throw while
            // reading it, and the alert still carries the request's measurement id.
            var e = _engine.SendOne<AnalysisAlertEvent>(file, json => json["Measurement"]["Blob"][Sample] = "not a spectrum");

            Assert.False(e.IsSucceeded);
            Assert.Equal(Guid.Parse(measurementId), e.MeasurementId);
            Assert.False(string.IsNullOrEmpty(e.ErrorMessage));
        }

        /// <summary>
        /// The rows pin each limit. For nucleic acids, 19.99 gives CantCalculate for both ratios
        /// while 20.0 judges them; 260/280 passes from 1.65 to 2.5 and 260/230 from 1.8 to 3.0,
        /// ends included. For Protein A280 only 260/280 is judged: 0.049 is too low, and 0.7 passes
        /// while 0.71 is above the limit.
        /// </summary>
        [Theory]
        [InlineData("dsDNA", 19.99, 1.8, 2.0, "CantCalculate", "CantCalculate")]
        [InlineData("RNA", 20.0, 1.65, 1.8, null, null)]
        [InlineData("dsDNA", 20.0, 2.5, 3.0, null, null)]
        [InlineData("dsDNA", 20.0, 1.64, 3.01, "WarningBelowLimit", "WarningAboveLimit")]
        [InlineData("RNA", 20.0, 2.51, 1.79, "WarningAboveLimit", "WarningBelowLimit")]
        [InlineData("Protein A280", 0.049, 0.5, 0.0, "CantCalculate", null)]
        [InlineData("Protein A280", 0.05, 0.7, 0.0, null, null)]
        [InlineData("Protein A280", 0.05, 0.71, 0.0, "WarningAboveLimit", null)]
        public void PurityRatiosAreJudgedAtTheirLimits(string app, double conc, double r280, double r230, string status280, string status230)
        {
            var id = Guid.NewGuid();
            var args = new Dictionary<string, string> { ["searchableappname"] = app };
            // The concentration is stored under the app's result name, "Protein A280" or "Nucleic
            // Acid", next to both ratios.
            var results = new Dictionary<string, object> { ["quant"] = "", ["260/280"] = r280, ["260/230"] = r230 };
            results[app == "Protein A280" ? "Protein A280" : "Nucleic Acid"] = conc;
            IAnalyzer a = app == "Protein A280"
                ? new ProteinA280PurityAnalyzer(id, args, results)
                : new NucleicAcidPurityAnalyzer(id, args, results);

            a.Analyze();

            foreach (var (component, key, status) in new[] { ("A260A280", "WibAnalysisResults_Purity_260_280", status280), ("A260A230", "WibAnalysisResults_Purity_260_230", status230) })
            {
                // A null status means neither a stored result nor an alert exists for that ratio;
                // otherwise both must carry the same status.
                Assert.Equal(status, a.DeconvolutionAnalysisResults.GetValueOrDefault(key)?.HelpStatus);
                Assert.Equal(status, a.AlertMetaDataList.SingleOrDefault(x => x.WibMetaData.ComponentName == component)?.WibMetaData.HelpStatus);
            }
        }

        // Answers of both shipped methods; only the named pass/fail passes.
        [Theory]
        [InlineData(false, "", 0, "")]
        [InlineData(false, "NA Pass if Correction", 124, "PureAvrConc PureConfidenceLevel PhenolConcentration PhenolConfidenceLevel PureAvrA260280 PureAvrA260230")]
        [InlineData(false, "GuHCl Pass if found", 113, "PureAvrConc PureConfidenceLevel PureAvrA260280 PureAvrA260230 GuanadineHClConcentration GuanadineConfidenceLevel")]
        [InlineData(false, "GuSCN Pass if found", 114, "PureAvrConc PureConfidenceLevel PureAvrA260280 PureAvrA260230 GuanadineITCConcentration GuanadineITCConfidenceLevel")]
        [InlineData(true, "Prot Pass if Correction", 60, "ProteinConcentration ProteinConfidenceLevel PhenolConcentration PhenolConfidenceLevel PureAvrA260280")]
        [InlineData(true, "GuHCl Pass if found", 37, "ProteinConcentration ProteinConfidenceLevel PureAvrA260280 GuanadineHClConcentration GuanadineConfidenceLevel")]
        [InlineData(true, "GuSCN Pass if found", 38, "ProteinConcentration ProteinConfidenceLevel PureAvrA260280 GuanadineITCConcentration GuanadineITCConfidenceLevel")]
        public void PassesSetTheMaskThatPicksTheNonZeroAnswersToTransfer(bool protein, string pass, int mask, string keys)
        {
            var method = new UVQuantParamObject();
            foreach (var name in new[] { "Hgt 260 Total NA", "Hgt 260 Protein", "Hgt 260 Phenol", "Hgt 280 Protein", "Hgt 280 Total NA", "Hgt 280 Phenol",
                "260 / 280 ratio", "260 / 230 ratio", "Guanidine HCl", "Guanidine SCN", "NA Pass if Correction", "Prot Pass if Correction", "GuHCl Pass if found", "GuSCN Pass if found" })
            {
                // The two heights set to 0.000 show that zero answers are not transferred. Every
                // other answer is 1.000, and only the answer named by pass says Pass.
                var zero = name == "Hgt 260 Protein" || name == "Hgt 280 Total NA";
                method.QuantGeneral.AnswerList.Add(new QuantAnswer { NameStr = name, ResultStr = zero ? "0.000" : "1.000", UntransPassFailStr = name == pass ? "Pass" : "Fail" });
            }
            var results = new Dictionary<string, object>();

            // Each transfer fills results and returns the relevance mask; the protein transfer
            // also takes the protein concentration, stored as "1.500".
            var relevance = protein
                ? method.TransferProteinQuantAnswersToResults(results, 1.5)
                : method.TransferNucleicAcidQuantAnswersToResults(results);

            // With no answer passing, the mask is 0 and nothing is transferred, although most
            // heights are non-zero.
            Assert.Equal(mask, relevance);
            Assert.Equal(keys.Split(' ', StringSplitOptions.RemoveEmptyEntries).OrderBy(k => k), results.Keys.OrderBy(k => k));
            if (protein)
            {
                Assert.Equal("1.500", results["ProteinConcentration"]);
            }
        }

        // A guanidine salt makes the contaminant sum invalid, whatever else was found.
        [Theory]
        [InlineData("PhenolConcentration GuanadineHClConcentration")]
        [InlineData("ProteinConcentration GuanadineITCConfidenceLevel")]
        public void GuanidineMakesTheContaminantSumInvalid(string keys)
        {
            // The contaminant sum is read from the Wib alert's single deconvolution result, which
            // here holds only the named keys at 0.1.
            var contaminants = new DeconvolutionResult();
            foreach (var key in keys.Split(' '))
            {
                contaminants.Results[key] = "0.1";
            }
            var alerts = new List<AnalysisAlertMetaData>
            {
                new AnalysisAlertMetaData { MetaDataType = AnalysisMetaDataType.Wib, DeconvolutionResults = new List<DeconvolutionResult> { contaminants } }
            };

            // A guanidine key makes the check return false with an absorbance of 0, even though
            // phenol or protein of 0.1 is present. A handler built with null is enough for this
            // call.
            Assert.False(new NucleicAcidIdentificationHandler(null).GetContaminantsAbsorbance(alerts, out var abs));
            Assert.Equal(0.0, abs);
        }
    }
}
