using System;
using System.Collections.Generic;
using System.Linq;
using DataStorage.Schema;
using Microsoft.Extensions.Logging;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Utilities;

namespace Pegasus.Backend.Engines.AnalysisEngine.Analyzers
{
    /// <summary>
    ///     BlankAnalyzer
    /// </summary>
    /// <seealso cref="Pegasus.Backend.Engines.AnalysisEngine.Analyzers.IAnalyzer" />
    public class BlankAnalyzer : IAnalyzer
    {
        /// <summary>
        ///     The application arguments.
        /// </summary>
        private readonly Dictionary<string, string> _inputArgs;

        /// <summary>
        /// Measurement outputs keyed by dotted names. This analyzer reads the bad-blank flag from
        /// them.
        /// </summary>
        private readonly Dictionary<string, object> _measureResults;

        /// <summary>
        ///     The measurement identifier.
        /// </summary>
        private readonly Guid _measurementId;

        /// <summary>
        ///     Initializes a new <see cref="BlankAnalyzer" /> instance.
        /// </summary>
        /// <param name="measurementId"></param>
        /// <param name="inputArgs"></param>
        /// <param name="measureResults"></param>
        public BlankAnalyzer(Guid measurementId, Dictionary<string, string> inputArgs,
            Dictionary<string, object> measureResults)
        {
            _measurementId = measurementId;
            AlertMetaDataList = new List<AnalysisAlertMetaData>();
            DeconvolutionAnalysisResults = new Dictionary<string, DeconvolutionResult>();

            _inputArgs = inputArgs;
            _measureResults = measureResults;
        }

        #region IAnalyzer Members

        /// <summary>
        ///     Gets the analysis alert meta data list.
        /// </summary>
        /// <value>
        ///     The analysis alert meta data list.
        /// </value>
        public IList<AnalysisAlertMetaData> AlertMetaDataList { get; }

        /// <summary>
        ///     Gets the deconvolution analysis results.
        /// </summary>
        /// <value>
        ///     The deconvolution analysis results.
        /// </value>
        public Dictionary<string, DeconvolutionResult> DeconvolutionAnalysisResults { get; }

        /// <summary>
        ///     perform the blank analyze.
        /// </summary>
        public void Analyze()
        {
            // An empty id produces no alert.
            if (_measurementId == Guid.Empty)
                return;
            // First check for applicable measurements
            var keyname = _measureResults.First(kv => kv.Key.Contains("MeasurementType")).Value.ToString() ==
                          "Blank"
                ? "PcModeBlank.PcModeBlank.WIBPotentialBadBlank"
                : "PcModeMeasureSample.MeasureSample.WIBPotentialBadBlank";
            // A missing flag counts as false, meaning no bad blank.
            var badblank = _measureResults.GetBooleanValueByKeyName(keyname, false);
            var logger = CommonLogger.GetCurrent(typeof(BlankAnalyzer));
            if (!badblank) // Blank used is as expected
            {
                logger.LogDebug("No found badBlank");
                return;
            }

            // A null help level list leaves the dto's default HelpLevels in place.
            var helpLevels = WibAnalysisResults.HelpLevelForBadBlank();
            var dto = new DeconvolutionResult
            {
                AnalysisType = "WIBBlank",
                MeasurementId = _measurementId,
                ComponentName = "Blank",
                HelpStatus = "WarningAboveLimit"
            };
            if (helpLevels != null)
                dto.HelpLevels = helpLevels;
            var alertMetaData = new AnalysisAlertMetaData
            {
                MeasurementId = _measurementId,
                WibMetaData = new WibResultMetaData
                {
                    MeasurementId = _measurementId,
                    AnalysisType = "WIBBlank",
                    ComponentName = "Blank",
                    HelpStatus = "WarningAboveLimit"
                }
            };
            alertMetaData.AdditionalResults.Add("WibBlankResult", dto);
            // Reads the sample-mode key, else the blank-mode key of a blank run. If both are missing,
            // the entry is simply left out.
            var measureType = _measureResults.GetValueByKeyName("PcModeMeasureSample.start.MeasurementType")
                              ?? _measureResults.GetValueByKeyName("PcModeBlank.start.MeasurementType");
            if (measureType != null)
                alertMetaData.AdditionalResults.Add("MeasurementType", measureType);
            AlertMetaDataList.Add(alertMetaData);
            DeconvolutionAnalysisResults.Add("WibAnalysisResults_BadBlank", dto);
        }

        #endregion
    }
}
