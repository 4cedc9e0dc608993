/*
 * Grades a protein A280 measurement's A260/A280 purity ratio and records one alert plus a matching
 * result when the grade is not Good. Analyze needs a "quant" entry and a non-empty measurement id
 * but does not check the app name. A protein concentration below 0.05 gives CantCalculate;
 * otherwise the ratio status, judged against an upper bound of 0.7, maps to WarningBelowLimit,
 * Good or WarningAboveLimit.
 */
using System;
using System.Collections.Generic;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Utilities;

namespace Pegasus.Backend.Engines.AnalysisEngine.Analyzers
{
    public class ProteinA280PurityAnalyzer : IAnalyzer
    {
        private readonly Dictionary<string, object> _measureResults;
        private readonly Guid _measurementId;
        private readonly Dictionary<string, string> _inputArgs;

        public ProteinA280PurityAnalyzer(Guid measurementId, Dictionary<string, string> inputArgs,
            Dictionary<string, object> measureResults)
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

            if (!_measureResults.ContainsKey("quant"))
                return;

            if (_measurementId == Guid.Empty)
                return;

            // A missing Protein A280 value defaults to 0.0, below 0.05, so the grade becomes
            // CantCalculate and an alert is recorded.
            var proteinConc = _measureResults.GetDoubleValueByKeyName("Protein A280", 0.0);
            // double.MinValue is passed as the lower bound and 0.7 as the upper bound.
            var purityRatio260280 = _measureResults.GetA260A280PurityRatioStatus(double.MinValue, 0.7);

            var helpStatus = "Good";

            if (proteinConc < 0.05)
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

            // Only a Good grade returns without recording anything.
            if (helpStatus == "Good")
                return;

            // The nested initializer fills the object WibMetaData already refers to; MetaDataType
            // is left unset.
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

            var deconvolutionResult = new DeconvolutionResult()
            {
                AnalysisType = "PurityRatio",
                MeasurementId = _measurementId,
                ComponentName = "A260A280",
                HelpStatus = alertMetaData.WibMetaData.HelpStatus
            };

            // Add throws on a repeated key, as on a second non-Good Analyze call on the same
            // instance.
            DeconvolutionAnalysisResults.Add("WibAnalysisResults_Purity_260_280", deconvolutionResult);

        }
    }
}
