/*
 * Grades a nucleic acid measurement's A260/A280 and A260/A230 purity ratios and records an alert
 * plus a matching result for each ratio that is not Good. Analyze first needs the app name to call
 * for a purity check, a non-empty measurement id and a "quant" entry in the measure results. The
 * two ratios are graded independently by the same rule: a nucleic acid concentration below 20.0
 * gives CantCalculate, otherwise the ratio status maps to WarningBelowLimit, Good or
 * WarningAboveLimit. A single call can therefore record zero, one or two alerts.
 */
using System;
using System.Collections.Generic;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Utilities;
using QuantInterfaces;

namespace Pegasus.Backend.Engines.AnalysisEngine.Analyzers
{
    public class NucleicAcidPurityAnalyzer : IAnalyzer
    {
        private readonly Dictionary<string, object> _measureResults;
        private readonly Guid _measurementId;
        private readonly Dictionary<string, string> _inputArgs;

        public NucleicAcidPurityAnalyzer(Guid measurementId, Dictionary<string, string> inputArgs, Dictionary<string, object> measureResults)
        {
            _measurementId = measurementId;
            AlertMetaDataList = new List<AnalysisAlertMetaData>();
            DeconvolutionAnalysisResults = new Dictionary<string, DeconvolutionResult>();
            _inputArgs = inputArgs;
            _measureResults = measureResults;
        }

        public IList<AnalysisAlertMetaData> AlertMetaDataList { get; }

        public Dictionary<string, DeconvolutionResult> DeconvolutionAnalysisResults { get; }


        public void Analyze()
        {
            var searchableAppName = _inputArgs.GetStringValueByKeyName("searchableappname");

            if (!searchableAppName.IsNucleicAcidPurityRequired())
                return;

            if (_measurementId == Guid.Empty)
                return;

            if (!_measureResults.ContainsKey("quant"))
                return;

            // A missing Nucleic Acid value defaults to 0.0, which is below 20.0 and so yields
            // CantCalculate for both ratios.
            var naConc = _measureResults.GetDoubleValueByKeyName("Nucleic Acid", 0.0);

            // Bounds of 1.65 and 2.5 are passed for A260/A280; no bounds are passed for A260/A230.
            var purityRatio260280 = _measureResults.GetA260A280PurityRatioStatus(1.65, 2.5);
            var purityRatio260230 = _measureResults.GetA260A230PurityRatioStatus();

            var helpStatus = "Good";

            // Example: a concentration of 15.0 gives CantCalculate, which is not Good, so an alert
            // is still recorded for this ratio.
            if (naConc < 20.0)
                helpStatus = "CantCalculate";
            else
            {
                switch (purityRatio260280)
                {

                    case PurityRatioStatus.BelowLimit:
                        helpStatus = "WarningBelowLimit";
                        break;
                    case PurityRatioStatus.InRange:
                        helpStatus = "Good";
                        break;
                    case PurityRatioStatus.AboveLimit:
                        helpStatus = "WarningAboveLimit";
                        break;

                }
            }

            if (helpStatus != "Good")
            {
                // The nested initializer sets properties on the object WibMetaData already refers
                // to instead of assigning a new one; MetaDataType is not set here, unlike in the
                // deconvolution analyzers.
                var alertMetaData = new AnalysisAlertMetaData
                {
                    MeasurementId = _measurementId,
                    WibMetaData =
                    {
                        MeasurementId = _measurementId,
                        AnalysisType = "PurityRatio",
                        ComponentName = "A260A280",
                        HelpStatus = helpStatus
                    }
                };

                AlertMetaDataList.Add(alertMetaData);

                // The result repeats the alert's status under a key specific to this ratio, so
                // both ratios can be stored side by side.
                var deconvolutionResult = new DeconvolutionResult()
                {
                    AnalysisType = "PurityRatio",
                    MeasurementId = _measurementId,
                    ComponentName = "A260A280",
                    HelpStatus = alertMetaData.WibMetaData.HelpStatus
                };

                DeconvolutionAnalysisResults.Add("WibAnalysisResults_Purity_260_280", deconvolutionResult);
            }

            // Reset so the A260/A230 grading does not inherit the first ratio's status.
            helpStatus = "Good";

            if (naConc < 20.0)
                helpStatus = "CantCalculate";
            else
            {
                switch (purityRatio260230)
                {
                    case PurityRatioStatus.BelowLimit:
                        helpStatus = "WarningBelowLimit";
                        break;
                    case PurityRatioStatus.InRange:
                        helpStatus = "Good";
                        break;
                    case PurityRatioStatus.AboveLimit:
                        helpStatus = "WarningAboveLimit";
                        break;
                }
            }

            // Returning here skips only the A260/A230 alert; any A260/A280 alert has already been
            // recorded.
            if (helpStatus == "Good")
                return;

            {
                var alertMetaData = new AnalysisAlertMetaData
                {
                    MeasurementId = _measurementId,
                    WibMetaData =
                    {
                        MeasurementId = _measurementId,
                        AnalysisType = "PurityRatio",
                        ComponentName = "A260A230",
                        HelpStatus = helpStatus
                    }
                };

                AlertMetaDataList.Add(alertMetaData);

                var deconvolutionResult = new DeconvolutionResult()
                {
                    AnalysisType = "PurityRatio",
                    MeasurementId = _measurementId,
                    ComponentName = "A260A230",
                    HelpStatus = alertMetaData.WibMetaData.HelpStatus
                };

                // Uses its own key, so it never collides with the A260/A280 entry added earlier in
                // the same call.
                DeconvolutionAnalysisResults.Add("WibAnalysisResults_Purity_260_230", deconvolutionResult);
            }

        }
    }
}
