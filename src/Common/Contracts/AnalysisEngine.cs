/*
 * Declares the analysis alert and deconvolution contracts. A MeasurementDeconUpdateCommand carries
 * a list of alert metadata and deconvolution results keyed by string, and an AnalysisAlertEvent
 * reports success or an error message for one measurement. The two I-prefixed interfaces have no
 * members and only mark the classes that implement them.
 */
using System;
using System.Collections.Generic;
using DataStorage.Schema;

namespace Pegasus.Common.Contracts.AnalysisEngine
{
    public enum AnalysisMetaDataType
    {
        Alert,
        Wib,
        WibDeconvolution
    }

    public class AnalysisAlertMetaData
    {
        public Guid MeasurementId { get; set; }

        public Guid ReplicateGroupId { get; set; }

        public AnalysisMetaDataType MetaDataType { get; set; }

        /// <summary>
        /// Starts as an empty instance, so it is never null unless a caller assigns null.
        /// </summary>
        public WibResultMetaData WibMetaData { get; set; } = new WibResultMetaData();

        /// <summary>
        /// Get-only, so callers fill this dictionary in place instead of replacing it.
        /// </summary>
        public Dictionary<string, object> AdditionalResults { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Has no initializer, so it stays null until assigned, unlike the collections above.
        /// </summary>
        public List<DeconvolutionResult> DeconvolutionResults { get; set; }
    }

    public class DeconvolutionResult
    {
        public string AnalysisType { get; set; }

        public Guid MeasurementId { get; set; }

        public string ComponentName { get; set; }

        public string HelpStatus { get; set; }

        public List<WibHelpLevel> HelpLevels { get; set; }

        public Dictionary<string, object> Results { get; set; } = new Dictionary<string, object>();

        public Dictionary<string, string> Spectra { get; } = new Dictionary<string, string>();
    }

    public interface IMeasurementDeconUpdateCommand
    {
    }

    public interface IAnalysisAlertEvent
    {
    }

    public class MeasurementDeconUpdateCommand : IMeasurementDeconUpdateCommand
    {
        public Guid MeasurementId { get; set; }

        public Guid CorrelationId { get; set; }

        /// <summary>
        /// Both collections are get-only and start empty, so they are filled in place.
        /// </summary>
        public List<AnalysisAlertMetaData> AlertMetaDataList { get; } = new List<AnalysisAlertMetaData>();

        public Dictionary<string, DeconvolutionResult> AnalysisResults { get; } = new Dictionary<string, DeconvolutionResult>();
    }

    public class AnalysisAlertEvent : IAnalysisAlertEvent
    {
        public Guid MeasurementId { get; set; }

        public bool IsSucceeded { get; set; }

        public string ErrorMessage { get; set; }
    }
}
