/*
 * Tests bad-blank and bubble identification for MicroArray, ProteinBCA and Proteins & Labels runs,
 * and tests WibAnalysisResults, which rebuilds stored WIB results from a measurement row. The
 * harness tests edit a stored request, send it, and read the published update or alert. The
 * analyzer tests skip the harness: Analyze feeds BlankAnalyzer and BubbleAnalyzer one shared
 * results dictionary, so each rule can be varied alone. Help pages are looked up in a WIB folder
 * beside the folder of the results' assembly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using DataStorage.Schema;
using Pegasus.Backend.Engines.AnalysisEngine;
using Pegasus.Backend.Engines.AnalysisEngine.Analyzers;
using Pegasus.Common.Contracts.AnalysisEngine;
using Xunit;

namespace AnalysisEngine.Tests
{
    /// <summary>
    /// MicroArray, ProteinBCA and Proteins &amp; Labels identification (blank and bubble checks) and the
    /// stored WIB results. ProteinBCA and Proteins &amp; Labels handlers are registered nowhere: the
    /// module's base class finds them.
    /// </summary>
    public class IdentificationTests
    {
        private const string BadBlank = "WibAnalysisResults_BadBlank";
        private const string Bubbles = "WibAnalysisResults_Bubbles";

        private readonly EngineHarness _engine = new EngineHarness();

        [Fact]
        public void MicroArrayReportsBothBadBlankAndBubblesOfOneMeasurement()
        {
            var m = _engine.SendOne<MeasurementDeconUpdateCommand>("microarray-ident.json");

            Assert.Equal(Guid.Parse("c4d2e6f8-1a3b-4c5d-9e7f-2a4b6c8d0e13"), m.MeasurementId);
            Assert.Equal(Guid.Parse("5a8e2c14-7b3d-4f96-a0e1-3c9d7b2f6e58"), m.CorrelationId);
            // Alerts and results come in a fixed order, bad blank before bubbles, and the bubble
            // alert carries the request's replicate group id.
            Assert.Equal(new[] { "WIBBlank", "Bubbles" }, m.AlertMetaDataList.Select(a => a.WibMetaData.AnalysisType));
            Assert.Equal(Guid.Parse("1e3c5a7f-9d2b-4f6e-8a0c-4b6d8f1a3c59"), m.AlertMetaDataList[1].ReplicateGroupId);
            Assert.Equal(new[] { BadBlank, Bubbles }, m.AnalysisResults.Keys);
            Assert.Equal("BadBlankHelpAboveLimit", Assert.Single(m.AnalysisResults[BadBlank].HelpLevels).HelpTitle);
            var bubbles = m.AnalysisResults[Bubbles];
            Assert.Equal(("Bubbles", "WarningAboveLimit", "BubbleHelpAboveLimit"),
                (bubbles.ComponentName, bubbles.HelpStatus, Assert.Single(bubbles.HelpLevels).HelpTitle));
            // The bubble result carries the image's bubbleness factor as a double.
            Assert.Equal(2.6, (double)bubbles.Results["PcModeMeasureSample.ImageAnalysis.BubblenessFactor"]);
        }

        [Fact]
        public void ProteinBCAReportsBubbles()
        {
            // BCA's request gives exactly one bubble alert and one result, and no bad blank.
            var m = _engine.SendOne<MeasurementDeconUpdateCommand>("bca-ident.json");

            Assert.Equal(Guid.Parse("2f4a6c8e-0b1d-4e3f-8a5c-9d7b5f3e1a26"), m.MeasurementId);
            Assert.Equal("Bubbles", Assert.Single(m.AlertMetaDataList).WibMetaData.AnalysisType);
            Assert.Equal(Bubbles, Assert.Single(m.AnalysisResults.Keys));
            Assert.Equal(0.28, (double)m.AnalysisResults[Bubbles].Results["PcModeMeasureSample.ImageAnalysis.LightScatterFactor"]);
        }

        [Fact]
        public void ProteinsAndLabelsReportsABadBlankOnTheBlankRun()
        {
            var m = _engine.SendOne<MeasurementDeconUpdateCommand>("proteins-labels-ident.json");

            Assert.Equal(Guid.Parse("7a9c1e3d-5b2f-4d6a-8c0e-1f3b5d7a9c35"), m.MeasurementId);
            Assert.Equal("WIBBlank", Assert.Single(m.AlertMetaDataList).WibMetaData.AnalysisType);
            Assert.Equal(("Blank", "WarningAboveLimit"), (m.AnalysisResults[BadBlank].ComponentName, m.AnalysisResults[BadBlank].HelpStatus));
            Assert.Single(m.AnalysisResults);
        }

        /// <summary>
        /// Feeds each of the three requests to the shared tests below.
        /// </summary>
        public static readonly TheoryData<string> Files = new TheoryData<string> { "microarray-ident.json", "bca-ident.json", "proteins-labels-ident.json" };

        /// <summary>
        /// AsObject lets keys be listed and removed; it throws if the Blob is not an object.
        /// </summary>
        private static JsonObject Blob(JsonNode json) => json["Measurement"]["Blob"].AsObject();

        [Theory]
        [MemberData(nameof(Files))]
        public void NothingFoundOrNoMeasurementIdPublishesNothing(string file)
        {
            Assert.Empty(_engine.Send(file, json =>
            {
                // ToList copies the matching keys first, because the Blob cannot change while it
                // is being enumerated.
                foreach (var key in Blob(json).Select(kv => kv.Key).Where(k => k.Contains("WIBPotentialBadBlank")).ToList())
                    Blob(json)[key] = false;
                // With every bad-blank flag cleared and the beampath moved to the cuvette, neither
                // check has anything to find, so nothing is published. An empty measurement id
                // also stops publishing.
                json["WorkflowProgress"]["InputArgs"]["beampath"] = "Cuvette";
            }));
            Assert.Empty(_engine.Send(file, json => json["Measurement"]["Id"] = Guid.Empty.ToString()));
        }

        [Theory]
        [MemberData(nameof(Files))]
        public void AnAnalyzerThatThrowsGivesOnlyAFailedAlert(string file)
        {
            var alert = _engine.SendOne<AnalysisAlertEvent>(file, json =>
                json["WorkflowProgress"]["InputArgs"]["ReplicateGroupID"] = "not-a-guid");

            Assert.False(alert.IsSucceeded);
            // The failed alert's measurement id is compared with the Id in the unedited request
            // file.
            Assert.Equal(Guid.Parse((string)JsonNode.Parse(File.ReadAllText(Path.Combine(EngineHarness.Requests, file)))["Measurement"]["Id"]), alert.MeasurementId);
            Assert.False(string.IsNullOrEmpty(alert.ErrorMessage));
        }

        [Theory]
        [MemberData(nameof(Files))]
        public void WithoutAMeasurementTypeTheRequestThrowsBeforeAnyAlert(string file)
        {
            Exception e = Assert.ThrowsAny<Exception>(() => _engine.Send(file, json =>
            {
                foreach (var key in Blob(json).Select(kv => kv.Key).Where(k => k.Contains("MeasurementType")).ToList())
                    Blob(json).Remove(key);
            }));
            while (e.InnerException != null) e = e.InnerException;
            // The exception may arrive wrapped, so the innermost one is checked.
            Assert.IsType<InvalidOperationException>(e);
        }

        [Theory]
        [InlineData("PcModeMeasureSample", "MeasureSample", "Sample", 1)]
        [InlineData("PcModeBlank", "PcModeBlank", "Blank", 0)]
        public void QuantResultsOverrideTheBlobExceptOnABlankRun(string mode, string step, string type, int alerts)
        {
            // The flag key takes the run's mode and step: PcModeMeasureSample.MeasureSample or
            // PcModeBlank.PcModeBlank.
            var flag = $"{mode}.{step}.WIBPotentialBadBlank";
            var published = _engine.Send("microarray-ident.json", json =>
            {
                // The Blob says there is no bad blank and the QuantResults say there is one. A
                // sample run takes the QuantResults and publishes one update; a blank run keeps
                // the Blob and publishes nothing.
                json["Measurement"]["Blob"] = new JsonObject { [$"{mode}.start.MeasurementType"] = type, [flag] = false };
                json["WorkflowProgress"]["Results"] = new JsonObject();
                json["QuantResults"] = new JsonObject { [flag] = true };
            });

            Assert.Equal(alerts, published.OfType<MeasurementDeconUpdateCommand>().Count(m => m.AnalysisResults.ContainsKey(BadBlank)));
            Assert.Equal(alerts, published.Count);
        }

        /// <summary>Runs both analyzers on a run of that type whose flag and image values carry those prefixes.</summary>
        private static (bool BadBlank, bool Bubbles) Analyze(Dictionary<string, string> args, string type = "Sample",
            string flag = "PcModeMeasureSample.MeasureSample", string image = "PcModeMeasureSample",
            string code = "Defective", double scatter = 0.3, double bubbleness = 2.5)
        {
            // The measurement type's key follows the run type, but the flag and image prefixes are
            // given separately so that a run can be fed another run's keys.
            var results = new Dictionary<string, object>
            {
                [(type == "Blank" ? "PcModeBlank" : "PcModeMeasureSample") + ".start.MeasurementType"] = type,
                [flag + ".WIBPotentialBadBlank"] = true,
                [image + ".ImageAnalysis.CompletionCode"] = code,
                [image + ".ImageAnalysis.LightScatterFactor"] = scatter,
                [image + ".ImageAnalysis.BubblenessFactor"] = bubbleness
            };
            var id = Guid.NewGuid();
            var blank = new BlankAnalyzer(id, args, results);
            var bubble = new BubbleAnalyzer(id, args, results);
            blank.Analyze();
            bubble.Analyze();
            // Each check counts as found when its result key is present.
            return (blank.DeconvolutionAnalysisResults.ContainsKey(BadBlank), bubble.DeconvolutionAnalysisResults.ContainsKey(Bubbles));
        }

        private static Dictionary<string, string> Args(string app = "dsDNA", string appType = null, string beampath = "Pedestal")
        {
            var args = new Dictionary<string, string>();
            // A null argument leaves its key out, so a missing app name, application type or
            // beampath can be tested.
            if (app != null) args["searchableappname"] = app;
            if (appType != null) args["applicationtype"] = appType;
            if (beampath != null) args["beampath"] = beampath;
            return args;
        }

        [Theory]
        [InlineData("dsDNA", null, "Pedestal", "Sample", true)]
        [InlineData("RNA", null, "pedestal 1", "Sample", true)]
        [InlineData("Protein", "ProteinA280", "Pedestal", "Sample", true)]
        [InlineData("MicroArray", null, "Pedestal", "Sample", true)]
        [InlineData("ProteinsAndLabels", null, "Pedestal", "Sample", true)]
        [InlineData("ProteinBCA", null, "Pedestal", "Sample", true)]
        [InlineData("dsDNA", null, null, "Sample", true)]
        [InlineData("ssDNA", null, "Pedestal", "Sample", false)]
        [InlineData("ssDNA", null, "Pedestal", "Blank", true)]
        [InlineData("dsDNA", null, "Cuvette", "Blank", false)]
        [InlineData("dsDNA Kinetics", null, "Pedestal", "Blank", false)]
        [InlineData(null, "ProteinA280", "Pedestal", "Sample", false)]
        public void BubblesAreCheckedOnThePedestalForTheseAppsOrABlankRunButNeverKinetics(string app, string appType, string beampath, string type, bool checkedForBubbles)
        {
            // The flag is always set, so every row finds the bad blank. Bubbles are checked on the
            // pedestal (also "pedestal 1" or no beampath) for dsDNA, RNA, Protein, MicroArray,
            // Proteins & Labels and BCA, and on any pedestal blank run, even ssDNA. They are not
            // checked on a cuvette blank, for a Kinetics app, or for an application type without
            // an app name.
            var blankRun = type == "Blank";
            var found = Analyze(Args(app, appType, beampath), type, blankRun ? "PcModeBlank.PcModeBlank" : "PcModeMeasureSample.MeasureSample",
                blankRun ? "PcModeBlank" : "PcModeMeasureSample");

            Assert.Equal((true, checkedForBubbles), found);
        }

        [Theory]
        [InlineData("Sample", "PcModeMeasureSample.MeasureSample", "PcModeMeasureSample", true)]
        [InlineData("Sample", "PcModeBlank.PcModeBlank", "PcModeBlank", false)]
        [InlineData("Blank", "PcModeBlank.PcModeBlank", "PcModeBlank", true)]
        [InlineData("Blank", "PcModeMeasureSample.MeasureSample", "PcModeMeasureSample", false)]
        public void EachRunReadsItsOwnKeys(string type, string flag, string image, bool found)
        {
            // A run given the other run's flag and image keys finds neither a bad blank nor
            // bubbles.
            Assert.Equal((found, found), Analyze(Args(), type, flag, image));
        }

        [Theory]
        [InlineData("image defective", 0.3, 2.5, true)]
        [InlineData("OK", 0.3, 2.5, false)]
        [InlineData("Defective", 0.2, 2.5, false)]
        [InlineData("Defective", 0.3, 2.0, false)]
        public void BubblesNeedADefectiveImageScatterAbove02AndBubblenessAbove2(string code, double scatter, double bubbleness, bool found)
        {
            // The defaults pass every bubble rule, so each row breaks one. "image defective"
            // counts as defective and "OK" does not; scatter 0.2 and bubbleness 2.0 are not above
            // their limits.
            Assert.Equal(found, Analyze(Args(), code: code, scatter: scatter, bubbleness: bubbleness).Bubbles);
        }

        /// <summary>
        /// The help pages sit in WIB/&lt;language&gt;/index.html under the parent of the folder
        /// that holds the assembly of WibAnalysisResults.
        /// </summary>
        private static string IndexHtml(string language) => Path.Combine(
            Directory.GetParent(Path.GetDirectoryName(typeof(WibAnalysisResults).Assembly.Location)).FullName, "WIB", language, "index.html");

        private static WibAnalysisResults Create(string appType, Dictionary<string, object> blob, Guid id = default)
        {
            var results = new WibAnalysisResults();
            // CreateFrom reads the stored results from the row's Blob, and the row's AppType
            // decides which help is given.
            results.CreateFrom(new MeasurementTableRow { Id = id, AppType = appType, Blob = blob });
            return results;
        }

        /// <summary>Each entry's help levels as "title alias", the alias being what follows WIB/en/index.html#.</summary>
        private static string Help(WibAnalysisResult r) =>
            r.HelpLevels == null ? null : string.Join(";", r.HelpLevels.Select(h => h.HelpTitle + " " + h.Help.Replace(IndexHtml("en") + "#", "")));

        [Theory]
        [InlineData("NucleicAcid^dsDNA", "A260A280HelpAcceptable 260_280_OK", "A260A230HelpBelowLimit 260_230_Low")]
        [InlineData("ProteinA280", "ProteinA260A280HelpAcceptable 260_280_Protein_A280_OK", null)]
        public void CreateFromListsTheStoredResultsWithTheirHelp(string appType, string help280, string help230)
        {
            var results = Create(appType, new Dictionary<string, object>
            {
                ["WibAnalysisResults_BadBlank"] = new WibBlankResult { HelpStatus = "WarningAboveLimit" },
                ["WibAnalysisResults_Bubbles"] = new WibBubblesResult { HelpStatus = "WarningAboveLimit" },
                ["WibAnalysisResults_Purity_260_230"] = new WibPurityRatioResult { HelpStatus = "WarningBelowLimit" },
                ["WibAnalysisResults_Purity_260_280"] = new WibPurityRatioResult { HelpStatus = "Good" },
                ["Other"] = 1.0
            });

            // Entries come in a fixed order (260/280, 260/230, bubbles, blank) whatever the Blob's
            // order, and the unrelated Other key is skipped.
            Assert.Equal(new[] { "A260A280", "A260A230", "Bubbles", "Blank" }, results.Select(r => r.ComponentName));
            // The help follows the status and the app: Good gives the Acceptable help. A Protein
            // A280 row gets its protein 260/280 help, and its 260/230 entry has no help levels,
            // which Help turns into null.
            Assert.Equal(new[] { help280, help230, "BubbleHelpAboveLimit Bubble_Error", "BadBlankHelpAboveLimit Blanking_Error" }, results.Select(Help));
        }

        [Theory]
        [InlineData(false, "en")]
        [InlineData(true, "de")]
        public void ARowWithoutStoredResultsGetsTheDefaultA260A230EntryWithHelpInItsLanguage(bool germanHelp, string language)
        {
            var culture = CultureInfo.CurrentCulture;
            var wib = Path.GetDirectoryName(Path.GetDirectoryName(IndexHtml("de")));
            try
            {
                // With the culture set to German, the help links to the de page only when that
                // page's index.html exists, and otherwise falls back to en.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                if (germanHelp)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(IndexHtml("de")));
                    File.WriteAllText(IndexHtml("de"), "");
                }
                var id = Guid.NewGuid();
                // An empty Blob still yields one A260A230 entry, warning above the limit, with the
                // row's id as its measurement id.
                var r = Assert.IsType<WibPurityRatioResult>(Assert.Single(Create("NucleicAcid", new Dictionary<string, object>(), id)));

                Assert.Equal(("PurityRatio", "A260A230", "WarningAboveLimit", id), (r.AnalysisType, r.ComponentName, r.HelpStatus, r.MeasurementId));
                var help = Assert.Single(r.HelpLevels);
                Assert.Equal(("A260A230HelpAboveLimit", IndexHtml(language) + "#260_230_High"), (help.HelpTitle, help.Help));
            }
            finally
            {
                // Restoring the culture keeps the German setting from reaching later tests.
                CultureInfo.CurrentCulture = culture;
                if (germanHelp) Directory.Delete(wib, true);
            }
        }

        [Theory]
        [InlineData("WibAnalysisResults_Purity_260_280", "WIB_ANALYSIS_RESULTS_PURITY_260_280 is not a WibPurityRatioResult")]
        [InlineData("WibAnalysisResults_Purity_260_230", "WIB_ANALYSIS_RESULTS_PURITY_260_230 is not a WibPurityRatioResult")]
        [InlineData("WibAnalysisResults_Bubbles", "WIB_ANALYSIS_RESULTS_WIB_ANALYSIS_RESULTS_BUBBLES is not a WibBubblesResult")]
        [InlineData("WibAnalysisResults_BadBlank", "WIB_ANALYSIS_RESULTS_WIB_ANALYSIS_RESULTS_BADBLANK is not a WibBlankResult")]
        public void AStoredEntryOfTheWrongTypeThrows(string key, string message)
        {
            // A stored value that is a string instead of the expected result type makes CreateFrom
            // throw with the message given in each row.
            var e = Assert.Throws<InvalidOperationException>(() => Create("NucleicAcid", new Dictionary<string, object> { [key] = "{}" }));
            Assert.Equal(message, e.Message);
        }
    }
}
