/*
 * Declares what an analyzer offers: one parameterless Analyze call, and two read-only collections
 * that callers read afterwards.
 */
using System.Collections.Generic;
using Pegasus.Common.Contracts.AnalysisEngine;

namespace Pegasus.Backend.Engines.AnalysisEngine.Analyzers
{
    public interface IAnalyzer
    {
        /// <summary>
        /// Alerts raised by Analyze; each analyzer shown adds one alert per non-Good finding.
        /// </summary>
        IList<AnalysisAlertMetaData> AlertMetaDataList { get; }

        Dictionary<string, DeconvolutionResult> DeconvolutionAnalysisResults { get;  }

        void Analyze();
    }
}
