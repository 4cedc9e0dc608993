/*
 * Runs a deconvolution model on a sample spectrum for dsDNA or RNA measurements and gathers the
 * outcome as alert metadata and as a keyed result. The constructor keeps the measurement id and
 * the two argument dictionaries, and starts both output collections empty. Analyze returns early
 * unless IsDnaRnaIdentityRequired holds for the searchable app name, the id is non-empty and a
 * non-empty sample string is present. It then calls DeconModel.Instance.LoadModelAndPredict. Only
 * when the prediction sets ShowFlag does it fill a DeconvolutionResult and add one entry to each
 * output collection.
 */
using System;
using System.Collections.Generic;
using DataStorage.Schema;
using Microsoft.Extensions.Logging;
using Pegasus.Backend.Engines.AnalysisEngine.Analyzers;
using Pegasus.Backend.Engines.AnalysisEngine.EigenvectorModel;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Utilities;
using static System.String;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    public class NucleicAcidDnaRnaIdentifier : IAnalyzer
    {
        private readonly Dictionary<string, string> _inputArgs;
        private readonly Dictionary<string, object> _measureResults;
        private readonly Guid _measurementId;

        /// <summary>
        /// Filled only by Analyze, and stays empty whenever Analyze returns early or the prediction
        /// has ShowFlag false.
        /// </summary>
        public IList<AnalysisAlertMetaData> AlertMetaDataList { get; }

        public Dictionary<string, DeconvolutionResult> DeconvolutionAnalysisResults { get; }

        public NucleicAcidDnaRnaIdentifier(Guid measurementId, Dictionary<string, string> inputArgs, Dictionary<string, object> measureResults)
        {
            _measurementId = measurementId;
            AlertMetaDataList = new List<AnalysisAlertMetaData>();
            DeconvolutionAnalysisResults = new Dictionary<string, DeconvolutionResult>();

            _inputArgs = inputArgs;
            _measureResults = measureResults;
        }

        public void Analyze()
        {
            var searchableAppName = _inputArgs.GetStringValueByKeyName("searchableappname");

            if (!searchableAppName.IsDnaRnaIdentityRequired())
                return;

            if (_measurementId == Guid.Empty)
                return;

            // The key check comes before indexing so a missing sample returns quietly instead of
            // throwing KeyNotFoundException.
            if (!_measureResults.ContainsKey("PcModeMeasureSample.MeasureSample.Sample"))
                return;
            // The type pattern also rejects a null or non-string value, so only a real, non-empty
            // string reaches the model.
            if (!(_measureResults["PcModeMeasureSample.MeasureSample.Sample"] is string sample) || string.IsNullOrEmpty(sample))
                return;

            var deconvolutionResult = new DeconvolutionResult
            {
                AnalysisType = "WibDeconvolutionResult"
            };

            var measurementId = _measurementId.ToString();

            var sampleName = string.Empty;

            // The sample name is optional and stays empty when the key is absent.
            if (_inputArgs.ContainsKey("samplename"))
            {
                sampleName = _inputArgs["samplename"].ToString();
            }

            var contaminantsAbsorbance = Convert.ToDouble(_inputArgs["contaminantsAbsorbance"]);
            var contaminantsAbsorbanceIsValid = Convert.ToBoolean(_inputArgs["contaminantsAbsorbanceIsValid"]);
            var deconModelFinalResult = DeconModel.Instance.LoadModelAndPredict(sampleName, measurementId, searchableAppName, sample, contaminantsAbsorbanceIsValid, contaminantsAbsorbance);

            if (deconModelFinalResult.ShowFlag)
            {
                // The measurement id is set on the result only on this path; the metadata below
                // carries it separately.
                deconvolutionResult.MeasurementId = _measurementId;

                // In this branch the corrected values get Dna names and the contaminant values get
                // Rna names. The RNA branch mirrors this with the names swapped.
                if (searchableAppName.EqualsWithUpperInvariant("dsDNA"))
                {
                    // Error text takes precedence over the corrected concentration. If there is
                    // neither error text nor a vector, no corrected entry is added at all.
                    if (!IsNullOrEmpty(deconModelFinalResult.CorrectedErrorText))
                    {
                        deconvolutionResult.Results.Add("CorrectedConErrorText", deconModelFinalResult.CorrectedErrorText);
                    }
                    else if (deconModelFinalResult.Vector != null)
                    {
                        deconvolutionResult.Results.Add("DnaCorrectedCon", deconModelFinalResult.CorrectedCon);
                        deconvolutionResult.Spectra.Add(
                            "DnaCorrectedSpectrum",
                            deconModelFinalResult.Vector.SerializeDVToString());
                    }

                    // The contaminant absorbance and spectrum are added whether or not the
                    // correction succeeded.
                    deconvolutionResult.Results.Add("ContaminantRnaAbs", deconModelFinalResult.ContaminantAbsorbance);
                    deconvolutionResult.Spectra.Add(
                        "ContaminantRnaSpectrum",
                        deconModelFinalResult.ContaminantVector.SerializeDVToString());
                }
                else if (searchableAppName.EqualsWithUpperInvariant("RNA"))
                {
                    if (!IsNullOrEmpty(deconModelFinalResult.CorrectedErrorText))
                    {
                        deconvolutionResult.Results.Add("CorrectedConErrorText", deconModelFinalResult.CorrectedErrorText);
                    }
                    else if (deconModelFinalResult.Vector != null)
                    {
                        deconvolutionResult.Results.Add("RanCorrectedCon", deconModelFinalResult.CorrectedCon);
                        deconvolutionResult.Spectra.Add(
                            "RanCorrectedSpectrum",
                            deconModelFinalResult.Vector.SerializeDVToString());
                    }

                    deconvolutionResult.Results.Add("ContaminantDnaAbs", deconModelFinalResult.ContaminantAbsorbance);
                    deconvolutionResult.Spectra.Add(
                        "ContaminantDnaSpectrum",
                        deconModelFinalResult.ContaminantVector.SerializeDVToString());
                }

                // This is also reached when the app name matches neither branch; in that case this
                // method adds no Results or Spectra entries. HelpStatus is copied from the result,
                // which this method never sets.
                var analysisAlertMetaData = new AnalysisAlertMetaData
                {
                    MeasurementId = _measurementId,
                    MetaDataType = AnalysisMetaDataType.WibDeconvolution,
                    WibMetaData = new WibResultMetaData
                    {
                        AnalysisType = deconvolutionResult.AnalysisType,
                        ComponentName = "WibDeconvolutionResult",
                        HelpStatus = deconvolutionResult.HelpStatus,
                        MeasurementId = _measurementId
                    },
                    DeconvolutionResults = new List<DeconvolutionResult>() { deconvolutionResult }
                };

                AlertMetaDataList.Add(analysisAlertMetaData);
                // Dictionary.Add with a fixed key throws ArgumentException if Analyze reaches this
                // point twice on the same instance.
                DeconvolutionAnalysisResults.Add("WibAnalysisResults_DnaRnaDeconvolution", deconvolutionResult);
            }
        }
    }
}
