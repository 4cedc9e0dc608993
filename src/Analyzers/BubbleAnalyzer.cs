/*
 * Decides from the input arguments whether a bubble check applies to a measurement and, if so,
 * reads the image-analysis bubbleness, light-scatter and completion-code values from the
 * measurement results. Analyze first calls IsBubbleAnalysisRequired, then picks a key prefix for
 * blank or sample runs and collects whichever factors are present. It raises a Bubbles warning
 * only when all three values cross their limits. A warning adds one AnalysisAlertMetaData to
 * AlertMetaDataList and one DeconvolutionResult under WibAnalysisResults_Bubbles; otherwise both
 * collections stay empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Utilities;

namespace Pegasus.Backend.Engines.AnalysisEngine.Analyzers
{
    /// <summary>
    ///     BubbleAnalyzer
    /// </summary>
    /// <seealso cref="Pegasus.Backend.Engines.AnalysisEngine.Analyzers.IAnalyzer" />
    public class BubbleAnalyzer : IAnalyzer
    {
        /// <summary>
        ///     Max Bubbleness factor.
        /// </summary>
        private const float MaxBubbleness = 2.0F;

        /// <summary>
        ///     Max Light Scatter Factor.
        /// </summary>
        private const float MaxLightScatterFactor = 0.2F;

        /// <summary>
        ///     The application arguments.
        /// </summary>
        private readonly Dictionary<string, string> _inputArgs;

        private readonly Dictionary<string, object> _measureResults;

        /// <summary>
        ///     The measurement identifier.
        /// </summary>
        private readonly Guid _measurementId;

        /// <summary>
        ///     Initializes a new <see cref="BubbleAnalyzer" /> instance.
        /// </summary>
        /// <param name="measurementId">measurement id.</param>
        /// <param name="inputArgs">input args.</param>
        /// <param name="measureResults">measure results,key is the input name and key is the value.</param>
        public BubbleAnalyzer(Guid measurementId, Dictionary<string, string> inputArgs,
            Dictionary<string, object> measureResults)
        {
            _measurementId = measurementId;
            AlertMetaDataList = new List<AnalysisAlertMetaData>();
            DeconvolutionAnalysisResults = new Dictionary<string, DeconvolutionResult>();

            _inputArgs = inputArgs;
            _measureResults = measureResults;
        }

        /// <summary>
        ///     Determines if is necessary to do the bubble analysis,do analysis only when:
        ///     1. the beampath key is same as pedestal.
        ///     2. the applicationtype equals proteinA280 or searchableappname equals proteinA280,dsdna, rna.
        /// </summary>
        /// <returns>A system.boolean value,true if the key and the values greater than the threshold; otherwise false.</returns>
        private bool IsBubbleAnalysisRequired()
        {
            // Starts false, so a null argument dictionary or a missing searchableappname key leads
            // to no analysis.
            var isBubbleAnalysisRequired = false;
            if (_inputArgs != null)
            {
                if (_inputArgs.ContainsKey("searchableappname"))
                {
                    // A missing beampath key does not block the check; only a beampath that is
                    // present but lacks "pedestal", compared case-insensitively, returns false at
                    // once.
                    if (_inputArgs.ContainsKey("beampath"))
                    {
                        if (!_inputArgs["beampath"].ToUpperInvariant().Contains("pedestal".ToUpperInvariant()))
                            return false;
                    }

                    var appname = _inputArgs["searchableappname"];
                    // applicationtype is optional; the empty default never matches the ProteinA280
                    // or ProteinsAndLabels names, so then only the app name decides.
                    var appType = string.Empty;
                    if (_inputArgs.ContainsKey("applicationtype"))
                        appType = _inputArgs["applicationtype"];
                    // Any app name containing kinetics ends the check before the app list and
                    // before the blank-run test below, so such runs are never analysed.
                    if (appname.ToUpperInvariant().Contains("kinetics".ToUpperInvariant())) return false;

                    // Names are compared in upper case, so dsdna and DSDNA both match; a longer
                    // name such as dsDNA2 does not, since Equals is used here rather than
                    // Contains.
                    if (appname.ToUpperInvariant().Equals("dsDNA".ToUpperInvariant()))
                        isBubbleAnalysisRequired = true;
                    else if (appname.ToUpperInvariant().Equals("RNA".ToUpperInvariant()))
                        isBubbleAnalysisRequired = true;
                    else if (appType.ToUpperInvariant().Equals("ProteinA280".ToUpperInvariant()) ||
                             appname.ToUpperInvariant().Equals("ProteinA280".ToUpperInvariant()))
                        isBubbleAnalysisRequired = true;
                    else if (appname.ToUpperInvariant().Equals("MicroArray".ToUpperInvariant()))
                        isBubbleAnalysisRequired = true;
                    else if (appType.ToUpperInvariant().Equals("ProteinsAndLabels".ToUpperInvariant()) ||
                             appname.ToUpperInvariant().Equals("ProteinsAndLabels".ToUpperInvariant()))
                        isBubbleAnalysisRequired = true;
                    else if (appname.ToUpperInvariant().Equals("ProteinBCA".ToUpperInvariant()))
                        isBubbleAnalysisRequired = true;

                    // The presence of this key turns the check on whatever the app name was, as
                    // long as the pedestal and kinetics tests above did not already return false.
                    if (_measureResults.ContainsKey("PcModeBlank.start.MeasurementType"))
                        isBubbleAnalysisRequired = true;
                }
            }

            return isBubbleAnalysisRequired;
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
        ///     perform the bubble analyze.
        /// </summary>
        public void Analyze()
        {
            var logger = CommonLogger.GetCurrent(typeof(BubbleAnalyzer));
            if (!IsBubbleAnalysisRequired())
            {
                logger.LogDebug("IsBubbleAnalysisRequired =false");
                return;
            }

            logger.LogDebug("IsBubbleAnalysisRequired =true");
            // Checked after the requirement test, so an empty id still logs that result but
            // produces no alert.
            if (_measurementId == Guid.Empty)
                return;

            //Get replicateKey.
            var replicateKey = _inputArgs.GetGuidByKeywordInKeyName("ReplicateGroupID");
            //check bubble
            var alertMetaData = new AnalysisAlertMetaData
            {
                MeasurementId = _measurementId,
                ReplicateGroupId = replicateKey,
                WibMetaData = {AnalysisType = "Bubbles", ComponentName = "Bubbles", HelpStatus = "Good"}
            };

            //measurement results.
            var bubblenessfactor = -1.0;
            // The -1.0 defaults sit below both limits and "OK" lacks Defective, so a factor whose
            // key is absent can never trigger the warning.
            var lightscatterfactor = -1.0;
            var completioncode = "OK";

            var measurementFactors = new Dictionary<string, object>();
            // First throws InvalidOperationException when no key in the results contains
            // MeasurementType. If that entry's value is "Blank", the PcModeBlank prefix is used,
            // otherwise PcModeMeasureSample; the same test is repeated for each of the four keys.
            var keyNameForBubblenessFactor =
                _measureResults.First(kv => kv.Key.Contains("MeasurementType")).Value.ToString() == "Blank"
                    ? "PcModeBlank.ImageAnalysis.BubblenessFactor"
                    : "PcModeMeasureSample.ImageAnalysis.BubblenessFactor";
            // Each factor is copied into both the alert's AdditionalResults and measurementFactors
            // only when its key exists; measurementFactors later becomes the Results of the
            // DeconvolutionResult.
            if (_measureResults.ContainsKeyWithUpperInvariant(keyNameForBubblenessFactor))
            {
                bubblenessfactor = _measureResults.GetDoubleValueByKeyName(keyNameForBubblenessFactor, -1.0);
                alertMetaData.AdditionalResults.Add(keyNameForBubblenessFactor, bubblenessfactor);
                measurementFactors.Add(keyNameForBubblenessFactor, bubblenessfactor);
            }

            var keyNameForLightScatterFactor =
                _measureResults.First(kv => kv.Key.Contains("MeasurementType")).Value.ToString() == "Blank"
                    ? "PcModeBlank.ImageAnalysis.LightScatterFactor"
                    : "PcModeMeasureSample.ImageAnalysis.LightScatterFactor";
            if (_measureResults.ContainsKeyWithUpperInvariant(keyNameForLightScatterFactor))
            {
                lightscatterfactor =
                    _measureResults.GetDoubleValueByKeyName(keyNameForLightScatterFactor, -1.0);
                alertMetaData.AdditionalResults.Add(keyNameForLightScatterFactor, lightscatterfactor);
                measurementFactors.Add(keyNameForLightScatterFactor, lightscatterfactor);
            }

            var keyNameForImageCompletionCode =
                _measureResults.First(kv => kv.Key.Contains("MeasurementType")).Value.ToString() == "Blank"
                    ? "PcModeBlank.ImageAnalysis.CompletionCode"
                    : "PcModeMeasureSample.ImageAnalysis.CompletionCode";
            if (_measureResults.ContainsKeyWithUpperInvariant(keyNameForImageCompletionCode))
            {
                completioncode = _measureResults.GetStringValueByKeyName(keyNameForImageCompletionCode);
                alertMetaData.AdditionalResults.Add(keyNameForImageCompletionCode, completioncode);
                measurementFactors.Add(keyNameForImageCompletionCode, completioncode);
            }

            var keyNameForMeasurementType =
                _measureResults.First(kv => kv.Key.Contains("MeasurementType")).Value.ToString() == "Blank"
                    ? "PcModeBlank.start.MeasurementType"
                    : "PcModeMeasureSample.start.MeasurementType";

            if (_measureResults.ContainsKeyWithUpperInvariant(keyNameForMeasurementType))
            {
                // Recorded as given, for example "Sample"; it is never checked.
                var measurementtype = _measureResults.GetValueByKeyName(keyNameForMeasurementType);
                alertMetaData.AdditionalResults.Add(keyNameForMeasurementType, measurementtype);
                measurementFactors.Add(keyNameForMeasurementType, measurementtype);
            }

            logger.LogDebug($"lightScatter={lightscatterfactor},MaxLightScatterFactor={MaxLightScatterFactor}" +
                            $"MaxBubbleness={MaxBubbleness},bubbleness ={bubblenessfactor}");
            // All three conditions must hold. Example: completion code "Defective", light scatter
            // 0.3 and bubbleness 2.5 exceed 0.2 and 2.0 and raise a warning; bubbleness of exactly
            // 2.0 does not, as the comparisons are strict.
            if (completioncode.ToUpperInvariant().Contains("Defective".ToUpperInvariant()) &&
                lightscatterfactor > MaxLightScatterFactor && bubblenessfactor > MaxBubbleness)
            {
                //detected some bubble.
                logger.LogDebug("Bubbles are detected!");

                // The status is changed on the alert before the result is built, so the result
                // copies WarningAboveLimit too.
                alertMetaData.WibMetaData.HelpStatus = "WarningAboveLimit";
                var deconvolutionResult = new DeconvolutionResult
                {
                    AnalysisType = "Bubbles",
                    MeasurementId = _measurementId,
                    ComponentName = "Bubbles",
                    HelpStatus = alertMetaData.WibMetaData.HelpStatus
                };
                // Creates the Results dictionary when the new result has none, so the factor copy
                // below has a target.
                if (deconvolutionResult.Results == null)
                    deconvolutionResult.Results = new Dictionary<string, object>();
                foreach (var item in measurementFactors)
                    deconvolutionResult.Results.Add(item.Key, item.Value);
                // The help levels come from HelpLevelForBubbles, and the whole result is also
                // attached to the alert under wibmetadto.
                deconvolutionResult.HelpLevels = WibAnalysisResults.HelpLevelForBubbles();
                alertMetaData.AdditionalResults.Add("wibmetadto", deconvolutionResult);
                // Only a non-Good status publishes the alert and result; the status was set to
                // WarningAboveLimit above, so a detected bubble reaches both collections.
                if (!deconvolutionResult.HelpStatus.Equals("Good"))
                {
                    AlertMetaDataList.Add(alertMetaData);
                    DeconvolutionAnalysisResults.Add("WibAnalysisResults_Bubbles", deconvolutionResult);
                }
            }
            else
            {
                logger.LogDebug(" Bubbles are not detected!");
            }
        }

        #endregion
    }
}
