/*
 * Runs a quantitation-based deconvolution on a nucleic acid sample spectrum and, when the model
 * flags any component, records one warning alert and one deconvolution result. Analyze passes a
 * chain of guards: the app name must call for deconvolution, the measurement id must be non-empty,
 * and the measure results must hold a non-empty serialized sample vector. It then picks the dsDNA
 * or RNA quant method from the app name and hands the deserialized vector to
 * DeconvolveNucleicAcidSample. That method runs the shared model prediction, turns its answers
 * into a bit mask, and attaches the serialized support spectra for the flagged components. The
 * static LastVector keeps the most recently processed sample string across all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataVectorInterfaces;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Utilities;
using QuantInterfaces;

namespace Pegasus.Backend.Engines.AnalysisEngine.Analyzers
{
    public class NucleicAcidContaminantsIdentifier : IAnalyzer
    {
        /// <summary>
        /// Measurement output keyed by name; the serialized sample vector is read from the
        /// PcModeMeasureSample.MeasureSample.Sample entry.
        /// </summary>
        private readonly Dictionary<string, object> _measureResults;
        private const string QuantMethodFilenameDna = "MasterNucleicAcidProblemsdsDNA.qnt";
        private const string QuantMethodFilenameRna = "MasterNucleicAcidProblemsRNA.qnt";
        /// <summary>
        /// Keys into the sample vector's SupportDataVectors, one per component spectrum that may be
        /// attached to the result.
        /// </summary>
        private const int KeyGuHClDataVector = 601;
        private const int KeyGuScnDataVector = 602;
        private const int KeyGuNucleicAcidDataVector = 603;
        private const int KeyGuProteinDataVector = 604;
        private const int KeyGuPhenolDataVector = 605;
        /// <summary>
        /// Bits tested against the mask returned by TransferNucleicAcidQuantAnswersToResults; for
        /// example a mask of 0x0018 has UsePhenol and UseNucleicAcid set, so the phenol and pure
        /// spectra are attached when those support vectors exist.
        /// </summary>
        private const int UseGuHCl = 0x0001;
        private const int UseGuScn = 0x0002;
        private const int UseProtein = 0x0004;
        private const int UsePhenol = 0x0008;
        private const int UseNucleicAcid = 0x0010;
        private const int Use260280 = 0x0020;
        private const int Use260230 = 0x0040;
        private const int UseNa = 0x0080;

        /// <summary>
        /// Shared by every instance and overwritten on each Analyze call that reaches
        /// deconvolution, even when that call then records no result.
        /// </summary>
        public static string LastVector = string.Empty;
        private readonly Guid _measurementId;
        private readonly Dictionary<string, string> _inputArgs;

        public NucleicAcidContaminantsIdentifier(Guid measurementId, Dictionary<string, string> inputArgs, Dictionary<string, object> measureResults)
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
            var appName = _inputArgs.GetStringValueByKeyName("searchableappname");
            // Any failed guard returns with both collections left empty.
            if (!appName.IsDeconvolutionRequired())
                return;

            if (_measurementId == Guid.Empty)
                return;

            if (!_measureResults.ContainsKey("PcModeMeasureSample.MeasureSample.Sample"))
                return;

            // The as cast yields null for a non-string value, which the next check treats the same
            // as an empty string.
            var dvString = _measureResults["PcModeMeasureSample.MeasureSample.Sample"] as string;

            if (string.IsNullOrEmpty(dvString))
                return;

            // Defaults to the dsDNA method; Contains is case-sensitive, so only an upper-case
            // "RNA" in the app name selects the RNA method.
            var quantMethodName = QuantMethodFilenameDna;

            if (appName.Contains("RNA"))
                quantMethodName = QuantMethodFilenameRna;

            var deconvolutionResults = DeconvolveNucleicAcidSample(dvString.DeserializeDVFromString(), quantMethodName);
            // Set only after deconvolution returns, so if prediction throws, LastVector still
            // holds the previous sample.
            LastVector = dvString;

            // Null means the model raised no flags, so nothing is recorded.
            if (deconvolutionResults == null)
                return;

            // Stamped here because DeconvolveNucleicAcidSample builds the result without a
            // measurement id.
            deconvolutionResults.MeasurementId = _measurementId;

            // The alert wraps the same result object that goes into DeconvolutionAnalysisResults,
            // so both collections share one instance.
            var alertMetaData = new AnalysisAlertMetaData
            {
                MeasurementId = _measurementId,
                MetaDataType = AnalysisMetaDataType.Wib,
                WibMetaData = new DataStorage.Schema.WibResultMetaData
                {
                    AnalysisType = deconvolutionResults.AnalysisType,
                    ComponentName = "WibDeconvolutionResult",
                    HelpStatus = deconvolutionResults.HelpStatus,
                    MeasurementId = _measurementId
                },
                DeconvolutionResults = new List<DeconvolutionResult>
                {
                    deconvolutionResults
                }
            };

            AlertMetaDataList.Add(alertMetaData);

            // Dictionary.Add throws if the key is already present, as it would on a second Analyze
            // call on the same instance that reaches this line.
            DeconvolutionAnalysisResults.Add("WibAnalysisResults_Deconvolution", deconvolutionResults);
        }

        /// <summary>
        /// Predicts component answers for the sample, copies them into a new result, and returns it
        /// with spectra attached, or null when the returned flag mask is zero.
        /// </summary>
        private DeconvolutionResult DeconvolveNucleicAcidSample(IDataVector dataVector, string quantMethodName)
        {
            // Prediction goes through the shared singleton model, which loads the quant method by
            // file name.
            var results =
                DeconvolutionModel.Instance.LoadQuantMethodAndPredict(quantMethodName, dataVector);

            var deconvolutionResults = new DeconvolutionResult
            {
                AnalysisType = "WibDeconvolutionResult"
            };

            // Writes the quant answers into Results and returns the flag mask that decides both
            // the status and which spectra to attach.
            var resultFlags = results.TransferNucleicAcidQuantAnswersToResults(deconvolutionResults.Results);
            if (resultFlags != 0)
            {
                // Every nonzero mask gives this same status, whichever bits are set.
                deconvolutionResults.HelpStatus = "WarningAboveLimit";

                IDataVector dvNucleicAcid = null;
                IDataVector dvHCl = null;
                IDataVector dvScn = null;
                IDataVector dvPhenol = null;
                IDataVector dvProtein = null;

                // Each support spectrum is optional; a missing key leaves its variable null, and
                // that spectrum is then skipped even if its flag is set.
                if (dataVector.SupportDataVectors.ContainsKey(KeyGuNucleicAcidDataVector))
                    dvNucleicAcid = dataVector.SupportDataVectors[KeyGuNucleicAcidDataVector];

                if (dataVector.SupportDataVectors.ContainsKey(KeyGuHClDataVector))
                    dvHCl = dataVector.SupportDataVectors[KeyGuHClDataVector];

                if (dataVector.SupportDataVectors.ContainsKey(KeyGuScnDataVector))
                    dvScn = dataVector.SupportDataVectors[KeyGuScnDataVector];

                if (dataVector.SupportDataVectors.ContainsKey(KeyGuPhenolDataVector))
                    dvPhenol = dataVector.SupportDataVectors[KeyGuPhenolDataVector];

                if (dataVector.SupportDataVectors.ContainsKey(KeyGuProteinDataVector))
                    dvProtein = dataVector.SupportDataVectors[KeyGuProteinDataVector];

                // A spectrum is added only when its flag bit is set and its support vector exists;
                // the nucleic acid component is stored under the key PureSpectrum.
                if ((resultFlags & UseNucleicAcid) != 0 && dvNucleicAcid != null)
                    deconvolutionResults.Spectra.Add("PureSpectrum", dvNucleicAcid.SerializeDVToString());

                if ((resultFlags & UsePhenol) != 0 && dvPhenol != null)
                    deconvolutionResults.Spectra.Add("PhenolSpectrum", dvPhenol.SerializeDVToString());

                if ((resultFlags & UseProtein) != 0 && dvProtein != null)
                    deconvolutionResults.Spectra.Add("ProteinSpectrum", dvProtein.SerializeDVToString());

                if ((resultFlags & UseGuHCl) != 0 && dvHCl != null)
                    deconvolutionResults.Spectra.Add("GuanadineHCl_Spectrum", dvHCl.SerializeDVToString());

                if ((resultFlags & UseGuScn) != 0 && dvScn != null)
                    deconvolutionResults.Spectra.Add("GuanadineITC_Spectrum", dvScn.SerializeDVToString());
            }
            else
            {
                deconvolutionResults = null;
            }

            return deconvolutionResults;
        }
    }
}
