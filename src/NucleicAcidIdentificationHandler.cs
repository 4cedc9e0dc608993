/*
 * Handles a nucleic-acid identification request: it builds one argument dictionary from the
 * measurement blob, the workflow results and, for non-blank measurements, the quant results, then
 * runs five analyzers over it and publishes their merged alerts and results as a single update
 * command. Before the DNA/RNA identifier runs, GetContaminantsAbsorbance reads the alerts gathered
 * from the earlier analyzers and passes a validity flag and a summed impurity value to it through
 * inputArgs. Failures inside the analysis are reported as a failed alert event; publishing blocks,
 * so Handle finishes its work before returning a completed task.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DataStorage.SharedObjects;
using NDO.Resources;
using Pegasus.Backend.Engines.AnalysisEngine.Analyzers;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;
using PegasusDataStorage.Schema.Enums;
using Quant.EngineInterfaces;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    public class NucleicAcidIdentificationHandler : IHandle<INucleicAcidIdentificationRequestCommand>
    {
        private readonly Microsoft.Extensions.Logging.ILogger _logger;
        private readonly IPublishEndpoint _publisher;
        public NucleicAcidIdentificationHandler(IPublishEndpoint publisher)
        {
            _publisher = publisher;
            _logger = CommonLogger.GetCurrent("NucleicAcidIdentificationHandler");
        }

        public Task Handle(INucleicAcidIdentificationRequestCommand message)
        {
            _logger.LogInformation($"Receive Acclaro Contaminants Identification request for Nucleic Acid. Message Id: {message.CorrelationId}");

            // Get results and args
            var inputArgs = message.WorkflowProgress.InputArgs;
            var results = message.WorkflowProgress.Results;

            // Base dictionary; workflow results then overwrite matching keys, and quant results
            // overwrite both, so the last source wins on a duplicate key.
            var extraArgs = message.Measurement.Blob.DeserializeDictionaryFromBytes();

            foreach (var kvp in results)
            {
                extraArgs[kvp.Key] = kvp.Value;
            }

            // Find results from Quant Measure Service
            if (extraArgs.First(kv => kv.Key.Contains(nameof(KeyWord.MeasurementType))).Value.ToString() != MeasurementType.Blank.ToString())
            {
                // Skipped for a blank measurement. First throws if no key contains the
                // MeasurementType name, and since that is outside the try block the exception
                // leaves Handle without an alert being published.
                foreach (var kvp in message.QuantResults)
                {
                    extraArgs[kvp.Key] = kvp.Value;
                }
            }

            var measurementGuid = message.Measurement.Id;
            // An empty id ends the request with nothing published, even though the arguments were
            // already merged.
            if (measurementGuid == Guid.Empty)
            {
                return Task.CompletedTask;
            }

            try
            {
                // List order matters: the DNA/RNA identifier is last, so the alerts of the four
                // analyzers before it are already in the command when its contaminant input is
                // computed.
                var analyzers = new List<IAnalyzer>
                {
                    new BlankAnalyzer(measurementGuid, inputArgs, extraArgs),
                    new BubbleAnalyzer(measurementGuid, inputArgs, extraArgs),
                    new NucleicAcidPurityAnalyzer(measurementGuid, inputArgs, extraArgs),
                    new NucleicAcidContaminantsIdentifier(measurementGuid, inputArgs, extraArgs),
                    new NucleicAcidDnaRnaIdentifier(measurementGuid, inputArgs, extraArgs),
                };

                var analysisUpdateCommand = new MeasurementDeconUpdateCommand
                {
                    MeasurementId = measurementGuid,
                    CorrelationId = message.CorrelationId,
                };

                foreach (var analyzer in analyzers)
                {
                    if (analyzer is NucleicAcidDnaRnaIdentifier)
                    {
                        // Reads the accumulated AlertMetaDataList rather than this analyzer's own
                        // output, so moving the identifier earlier in the list would change the
                        // value it receives.
                        var isValid = GetContaminantsAbsorbance(analysisUpdateCommand.AlertMetaDataList, out var contaminantsAbsorbance);
                        // Both values are passed as strings: the flag as "True" or "False", the
                        // sum as double.ToString text in the current culture.
                        inputArgs.Add("contaminantsAbsorbanceIsValid", isValid.ToString());
                        inputArgs.Add("contaminantsAbsorbance", contaminantsAbsorbance.ToString());
                    }

                    // Each analyzer's alerts are appended in turn; for result keys shared by
                    // several analyzers, the later analyzer's value is kept.
                    analyzer.Analyze();
                    foreach (var metaData in analyzer.AlertMetaDataList)
                    {
                        analysisUpdateCommand.AlertMetaDataList.Add(metaData);
                    }
                    foreach (var kvp in analyzer.DeconvolutionAnalysisResults)
                    {
                        analysisUpdateCommand.AnalysisResults[kvp.Key] = kvp.Value;
                    }
                }

                // An empty outcome, with no alert and no result, publishes nothing.
                if (analysisUpdateCommand.AlertMetaDataList.Count > 0 ||
                    analysisUpdateCommand.AnalysisResults.Count > 0)
                {
                    // Null-conditional, so with no endpoint nothing is sent. GetResult blocks
                    // until the publish completes, and a throw here is handled by the catch below
                    // like an analyzer failure.
                    _publisher?.Publish(analysisUpdateCommand).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    "Failed to Identify Contaminants for Nucleic Acid. Message Id: {CorrelationId}, Error Message: {ErrorMessage}",
                    message.CorrelationId,
                    ex.Message
                );
                var analysisAlert = new AnalysisAlertEvent
                {
                    MeasurementId = measurementGuid,
                    IsSucceeded = false,
                    ErrorMessage = ex.Message
                };
                // Not guarded by a try, so a failure to publish this alert propagates out of
                // Handle.
                _publisher?.Publish(analysisAlert).GetAwaiter().GetResult();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sums impurity concentrations from the first Wib entry's (the contaminant identifier's)
        /// first deconvolution result. Returns true with abs 0 when the list is null or there is no
        /// Wib entry. Returns false with abs 0 on any exception or when a guanidine impurity is
        /// present. For example, protein 0.2 and phenol 0.05 give abs 0.25 and true.
        /// </summary>
        public bool GetContaminantsAbsorbance(List<AnalysisAlertMetaData> alertMetaDataList, out double abs)
        {
            // Assigned first so every return path, including the catch, leaves abs at 0 unless the
            // sum is completed.
            abs = 0.0;
            try
            {
                // Each impurity starts null and is created by whichever of its keys is found
                // first, so a confidence level or spectrum alone still yields an impurity with
                // concentration 0.
                DeconImpurity protein = null;
                DeconImpurity phenol = null;
                DeconImpurity gUHCL = null;
                DeconImpurity gUITC = null;
                DeconDataInfo contaminantsInfo = new DeconDataInfo();
                if (alertMetaDataList is null)
                {
                    return true;
                }

                // First throws when a Wib entry has an empty DeconvolutionResults; the catch
                // turns that into false.
                var results = alertMetaDataList.FirstOrDefault(r => r.MetaDataType == AnalysisMetaDataType.Wib)?.DeconvolutionResults.First();

                if (results == null) return true;

                if (results.Results.ContainsKey("ProteinConcentration"))
                {
                    protein = new DeconImpurity();
                    protein.ImpurityComponentName = "Protein";

                    // TryParse uses the invariant culture with NumberStyles.Any and its return
                    // value is ignored, so text that does not parse, such as "n/a", leaves the
                    // concentration at 0 rather than failing the call.
                    double.TryParse(results.Results["ProteinConcentration"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var proteinConcentration);
                    protein.ImpurityConcentration = proteinConcentration;
                }

                if (results.Results.ContainsKey("ProteinConfidenceLevel"))
                {
                    if (protein == null)
                    {
                        protein = new DeconImpurity
                        {
                            ImpurityComponentName = NDOStrings.deconImpurityProtein
                        };
                    }
                    protein.ImpurityConfidenceLevel = results.Results["ProteinConfidenceLevel"].ToString();
                }

                if (results.Spectra.ContainsKey("ProteinSpectrum"))
                {
                    if (protein == null)
                    {
                        protein = new DeconImpurity
                        {
                            ImpurityComponentName = NDOStrings.deconImpurityProtein
                        };
                    }
                    // If deserializing the spectrum throws, the catch returns false and abs stays
                    // 0.
                    protein.ImpuritySpectrum = results.Spectra["ProteinSpectrum"].ToString().DeserializeDVFromString();
                }

                // Impurities are added in a fixed order: protein, phenol, guanidine HCl, guanidine
                // ITC.
                if (protein != null)
                {
                    contaminantsInfo.Impurities.Add(protein);
                }

                // Phenol follows the same three-key pattern as protein.
                if (results.Results.ContainsKey("PhenolConcentration"))
                {
                    phenol = new DeconImpurity();
                    phenol.ImpurityComponentName = NDOStrings.deconImpurityPhenol;

                    double.TryParse(results.Results["PhenolConcentration"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var phenolConcentration);
                    phenol.ImpurityConcentration = phenolConcentration;
                }

                if (results.Results.ContainsKey("PhenolConfidenceLevel"))
                {
                    if (phenol == null)
                    {
                        phenol = new DeconImpurity
                        {
                            ImpurityComponentName = NDOStrings.deconImpurityPhenol
                        };
                    }
                    phenol.ImpurityConfidenceLevel = results.Results["PhenolConfidenceLevel"].ToString();
                }

                if (results.Spectra.ContainsKey("PhenolSpectrum"))
                {
                    if (phenol == null)
                    {
                        phenol = new DeconImpurity
                        {
                            ImpurityComponentName = NDOStrings.deconImpurityPhenol
                        };
                    }
                    phenol.ImpuritySpectrum = results.Spectra["PhenolSpectrum"].ToString().DeserializeDVFromString();
                }

                if (phenol != null)
                {
                    contaminantsInfo.Impurities.Add(phenol);
                }

                // Guanidine entries read only concentration and confidence, no spectrum; any of
                // them being present later makes the method return false.
                if (results.Results.ContainsKey("GuanadineHClConcentration"))
                {
                    gUHCL = new DeconImpurity();
                    gUHCL.ImpurityComponentName = NDOStrings.deconImpurityGUHCL;

                    double.TryParse(results.Results["GuanadineHClConcentration"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var guanadineHClConcentration);
                    gUHCL.ImpurityConcentration = guanadineHClConcentration;
                }

                if (results.Results.ContainsKey("GuanadineConfidenceLevel"))
                {
                    if (gUHCL == null)
                    {
                        gUHCL = new DeconImpurity
                        {
                            ImpurityComponentName = NDOStrings.deconImpurityGUHCL
                        };
                    }
                    gUHCL.ImpurityConfidenceLevel = results.Results["GuanadineConfidenceLevel"].ToString();
                }

                if (gUHCL != null)
                {
                    contaminantsInfo.Impurities.Add(gUHCL);
                }

                if (results.Results.ContainsKey("GuanadineITCConcentration"))
                {
                    gUITC = new DeconImpurity();
                    gUITC.ImpurityComponentName = NDOStrings.deconImpurityGUITC;

                    double.TryParse(results.Results["GuanadineITCConcentration"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var guanadineITCConcentration);
                    gUITC.ImpurityConcentration = guanadineITCConcentration;
                }

                if (results.Results.ContainsKey("GuanadineITCConfidenceLevel"))
                {
                    if (gUITC == null)
                    {
                        gUITC = new DeconImpurity
                        {
                            ImpurityComponentName = NDOStrings.deconImpurityGUITC
                        };
                    }
                    gUITC.ImpurityConfidenceLevel = results.Results["GuanadineITCConfidenceLevel"].ToString();
                }

                if (gUITC != null)
                {
                    contaminantsInfo.Impurities.Add(gUITC);
                }

                // When no impurity key was found the list is empty and control falls through to
                // the final return true with abs 0.
                if (contaminantsInfo.Impurities != null && contaminantsInfo.Impurities.Count > 0)
                {
                    double sum = 0;
                    foreach (var impurity in contaminantsInfo.Impurities)
                    {
                        // The check runs inside the loop, so the first guanidine entry returns
                        // false before abs is assigned; a partial sum is discarded, e.g. protein
                        // 0.2 plus a GuanadineHClConcentration key gives false and abs 0.
                        if (impurity.ImpurityComponentName.Contains(NDOStrings.deconImpurityGUHCL) || impurity.ImpurityComponentName.Contains(NDOStrings.deconImpurityGUITC))
                        {
                            return false;
                        }
                        sum += impurity.ImpurityConcentration;
                    }
                    // abs is written only here, after every impurity has passed the guanidine
                    // check.
                    abs = sum;
                    return true;
                }
            }
            catch (Exception)
            {
                // Covers an empty DeconvolutionResults, a null entry value reaching ToString, or a
                // throwing spectrum deserializer; abs is still 0 from the start.
                return false;
            }
            return true;
        }
    }
}
