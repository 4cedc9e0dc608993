/*
 * Runs a quantitation-based deconvolution on a protein A280 sample spectrum and, when the model
 * flags any component, records one warning alert and one deconvolution result. Unlike the nucleic
 * acid identifier, Analyze does not check the app name and always uses the single A280 quant
 * method. It still needs a non-empty measurement id and a non-empty serialized sample vector.
 * DeconvolveProteinA280Sample predicts with the shared model, passes the protein factor from the
 * input arguments into the answer transfer, and attaches the serialized support spectra for the
 * components named in the returned flag mask.
 */
using System;
using System.Collections.Generic;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Utilities;
using QuantInterfaces;

namespace Pegasus.Backend.Engines.AnalysisEngine.Analyzers
{
    public class ProteinA280ContaminantsIdentifier : IAnalyzer
    {
        /// <summary>
        /// Measurement output keyed by name; the serialized sample vector is read from the
        /// PcModeMeasureSample.MeasureSample.Sample entry.
        /// </summary>
        private readonly Dictionary<string, object> _measureResults;
        private const string QuantMethodFilenameA280 = "MasterProteinProblemsA280.qnt";
        /// <summary>
        /// Keys into the sample vector's SupportDataVectors, one per component spectrum that may be
        /// attached to the result.
        /// </summary>
        private const int KeyGuHClDatavector = 601;
        private const int KeyGuScnDatavector = 602;
        private const int KeyGuNucleicAcidDatavector = 603;
        private const int KeyGuProteinDatavector = 604;
        private const int KeyGuPhenolDatavector = 605;
        /// <summary>
        /// Bits tested against the mask from TransferProteinQuantAnswersToResults; for example
        /// 0x0005 has UseGuHCl and UseProtein set, so the guanidine HCl and pure spectra are
        /// attached when present.
        /// </summary>
        private const int UseGuHCl = 0x0001;
        private const int UseGuScn = 0x0002;
        private const int UseProtein = 0x0004;
        private const int UsePhenol = 0x0008;
        private const int UseNucleicAcid = 0x0010;
        private const int Use260280 = 0x0020;
        private const int Use260230 = 0x0040;
        private const int UseNa = 0x0080;
        private readonly Guid _measurementId;
        private readonly Dictionary<string, string> _inputArgs;

        public ProteinA280ContaminantsIdentifier(Guid measurementId, Dictionary<string, string> inputArgs, Dictionary<string, object> measureResults)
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
            // Any failed guard returns with both collections left empty.
            if (_measurementId == Guid.Empty)
                return;

            if (!_measureResults.ContainsKey("PcModeMeasureSample.MeasureSample.Sample"))
                return;

            // The as cast yields null for a non-string value, which the next check treats like an
            // empty string.
            var dvString = _measureResults["PcModeMeasureSample.MeasureSample.Sample"] as string;

            if (string.IsNullOrEmpty(dvString))
                return;

            // The full input arguments are passed so the protein factor can be read from them
            // inside the deconvolution.
            var deconvolutionResults = DeconvolveProteinA280Sample(dvString.DeserializeDVFromString(), _inputArgs);

            // Null means no flags were raised, so no alert or result is recorded.
            if (deconvolutionResults == null)
                return;
    
            // Stamped here because DeconvolveProteinA280Sample builds the result without a
            // measurement id.
            deconvolutionResults.MeasurementId = _measurementId;

            // The alert wraps the same result object that is added to
            // DeconvolutionAnalysisResults, so both collections share one instance.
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
            // Add throws if the key is already present, as on a repeated successful Analyze call
            // on one instance.
            DeconvolutionAnalysisResults.Add("WibAnalysisResults_Deconvolution", deconvolutionResults);
        }

        /// <summary>
        /// Predicts component answers for the sample, copies them into a new result, and returns it
        /// with spectra attached, or null when the flag mask is zero.
        /// </summary>
        private static DeconvolutionResult DeconvolveProteinA280Sample(DataVectorInterfaces.IDataVector dataVector,
                Dictionary<string, string> args)
        {
            var results =
                DeconvolutionModel.Instance.LoadQuantMethodAndPredict(QuantMethodFilenameA280, dataVector);

            var deconvolutionResults = new DeconvolutionResult
            {
                AnalysisType = "WibDeconvolutionResult"
            };

            // The protein factor from the arguments goes into the answer transfer, which fills
            // Results and returns the flag mask.
            var resultFlags = results.TransferProteinQuantAnswersToResults(deconvolutionResults.Results, args.GetProteinFactor());
            if (resultFlags != 0)
            {
                // Every nonzero mask gives this same status, whichever bits are set.
                deconvolutionResults.HelpStatus = "WarningAboveLimit";

                DataVectorInterfaces.IDataVector dvNucleicAcid = null;
                DataVectorInterfaces.IDataVector dvHCl = null;
                DataVectorInterfaces.IDataVector dvScn = null;
                DataVectorInterfaces.IDataVector dvPhenol = null;
                DataVectorInterfaces.IDataVector dvProtein = null;

                // A missing support vector leaves its variable null, and that spectrum is skipped
                // even when its flag is set.
                if (dataVector.SupportDataVectors.ContainsKey(KeyGuNucleicAcidDatavector))
                    dvNucleicAcid = dataVector.SupportDataVectors[KeyGuNucleicAcidDatavector];

                if (dataVector.SupportDataVectors.ContainsKey(KeyGuHClDatavector))
                    dvHCl = dataVector.SupportDataVectors[KeyGuHClDatavector];

                if (dataVector.SupportDataVectors.ContainsKey(KeyGuScnDatavector))
                    dvScn = dataVector.SupportDataVectors[KeyGuScnDatavector];

                if (dataVector.SupportDataVectors.ContainsKey(KeyGuPhenolDatavector))
                    dvPhenol = dataVector.SupportDataVectors[KeyGuPhenolDatavector];

                if (dataVector.SupportDataVectors.ContainsKey(KeyGuProteinDatavector))
                    dvProtein = dataVector.SupportDataVectors[KeyGuProteinDatavector];

                // Here the protein spectrum is stored as PureSpectrum and the nucleic acid one as
                // NucleicAcidSpectrum, the reverse naming of the nucleic acid identifier.
                if ((resultFlags & UseNucleicAcid) != 0 && dvNucleicAcid != null)
                    deconvolutionResults.Spectra.Add("NucleicAcidSpectrum", dvNucleicAcid.SerializeDVToString());

                if ((resultFlags & UsePhenol) != 0 && dvPhenol != null)
                    deconvolutionResults.Spectra.Add("PhenolSpectrum", dvPhenol.SerializeDVToString());

                if ((resultFlags & UseProtein) != 0 && dvProtein != null)
                    deconvolutionResults.Spectra.Add("PureSpectrum", dvProtein.SerializeDVToString());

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
