/*
 * Handles a Protein A280 contaminant-identification request. It merges the measurement's stored
 * parameters, the workflow results and the quantification results into one dictionary, runs four
 * analyzers over that dictionary and publishes their combined alerts and results as one
 * decon-update command. Data moves one way: message, then merged dictionary, then each analyzer,
 * then update command, then publisher. If any analyzer throws, the remaining analyzers are skipped
 * and a failed analysis alert is published instead. Publishing is waited on synchronously, so
 * Handle returns a task that is already complete.
 */
using Pegasus.Backend.Engines.AnalysisEngine.Analyzers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pegasus.Common.MessagingInterfaces;
using IMessage = Pegasus.Common.Contracts.BaseDefinitions.IMessage;
using IPublishEndpoint = Pegasus.Common.MessagingInterfaces.IPublishEndpoint;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using CommonLogger = Pegasus.Common.Utilities.CommonLogger;
using Pegasus.Common.Utilities;
using MeasurementDeconUpdateCommand = Pegasus.Common.Contracts.AnalysisEngine.MeasurementDeconUpdateCommand;
using AnalysisAlertEvent = Pegasus.Common.Contracts.AnalysisEngine.AnalysisAlertEvent;
using IProteinA280IdentificationRequestCommand = Pegasus.Common.Contracts.AnalysisEngine.IProteinA280IdentificationRequestCommand;
using IMeasurementDeconUpdateCommand = Pegasus.Common.Contracts.AnalysisEngine.IMeasurementDeconUpdateCommand;
using IAnalysisAlertEvent = Pegasus.Common.Contracts.AnalysisEngine.IAnalysisAlertEvent;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    /// <summary>
    /// Handle keeps all per-request data in locals and touches only the two readonly fields, so one
    /// instance can serve successive messages.
    /// </summary>
    public class ProteinA280IdentificationHandler : IHandle<IProteinA280IdentificationRequestCommand>
    {
        #region Var

        private readonly ILogger _logger;
        /// <summary>
        /// This may be null. Every publish below goes through ?., so a null publisher drops both
        /// the update and the failure alert without error.
        /// </summary>
        private readonly IPublishEndpoint _publisher;

        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="ProteinA280IdentificationHandler"/> class.
        /// </summary>
        public ProteinA280IdentificationHandler(IPublishEndpoint publisher)
        {
            _publisher = publisher;
            _logger = CommonLogger.GetCurrent("ProteinA280IdentificationHandler");
        }

        /// <summary>
        /// Handle contaminants identification request.
        /// </summary>
        public Task Handle(IProteinA280IdentificationRequestCommand message)
        {
            _logger.LogInformation($"Receive Acclaro Contaminants Identification request for Protein A280. Message Id: {message.CorrelationId}");

            var setupParams = message.WorkflowProgress.InputArgs;
            var workflowResults = message.WorkflowProgress.Results;
            // The dictionary returned here is filled in place. Workflow results overwrite blob
            // entries with the same key: a blob X=1 and a workflow X=2 leave X=2.
            var parms = message.Measurement.Blob.DeserializeDictionaryFromBytes();
            foreach (var kv in workflowResults)
            {
                parms[kv.Key] = kv.Value;
            }
            // First throws InvalidOperationException if no key contains "MeasurementType". This
            // runs before the try, so that exception leaves Handle with no alert published. Only a
            // non-Blank measurement takes the quant results, and they replace any earlier value
            // under the same key.
            if (parms.First(kv => kv.Key.Contains("MeasurementType")).Value.ToString() != "Blank")
            {
                foreach (var kv in message.QuantResults)
                {
                    parms[kv.Key] = kv.Value;
                }
            }            
            var measurementId = message.Measurement.Id;
            // An empty Id ends the request after the merge and before any analyzer runs, and
            // nothing is published.
            if (measurementId == Guid.Empty)
            {
                return Task.CompletedTask;
            }

            try
            {
                var analyzers = new List<IAnalyzer>();
                // All four analyzers get the same merged dictionary instance and the same setup
                // arguments.
                analyzers.Add(new BlankAnalyzer(measurementId, setupParams, parms));
                analyzers.Add(new BubbleAnalyzer(measurementId, setupParams, parms));

                analyzers.Add(new ProteinA280PurityAnalyzer(measurementId, setupParams, parms));
                analyzers.Add(new ProteinA280ContaminantsIdentifier(measurementId, setupParams, parms));

                var update = new MeasurementDeconUpdateCommand
                {
                    MeasurementId = measurementId,
                    CorrelationId = message.CorrelationId
                };

                // Analyzers run in list order. Alerts accumulate, but a result key emitted by a
                // later analyzer replaces an earlier one. If BubbleAnalyzer and
                // ProteinA280PurityAnalyzer both emit key K, the purity value is sent.
                foreach (var analyzer in analyzers)
                {
                    analyzer.Analyze();
                    foreach (var item in analyzer.AlertMetaDataList)
                    {
                        update.AlertMetaDataList.Add(item);
                    }

                    foreach (var item in analyzer.DeconvolutionAnalysisResults)
                    {
                        update.AnalysisResults[item.Key] = item.Value;
                    }
                }

                // No command is sent when no analyzer produced an alert or a result.
                if (update.AlertMetaDataList.Count > 0 || update.AnalysisResults.Count > 0)
                {
                    // Blocks until the publish task finishes. An exception from it lands in the
                    // catch below and is reported as a failure alert.
                    _publisher?.Publish<IMeasurementDeconUpdateCommand>(update).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to Identify Contaminants for Protein A280. Message Id: {CorrelationId}, Error Message: {ErrorMessage}", 
                    message.CorrelationId, ex.Message);
                // The alert carries only the measurement Id and the exception message. Alerts and
                // results gathered before the failure are not sent.
                var alert = new AnalysisAlertEvent
                {
                    MeasurementId = measurementId,
                    IsSucceeded = false,
                    ErrorMessage = ex.Message
                };
                _publisher?.Publish<IAnalysisAlertEvent>(alert).GetAwaiter().GetResult();
            }

            return Task.CompletedTask;
        }
    }
}
