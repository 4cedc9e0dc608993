/*
 * Handles a ProteinBCA contaminant-identification request. It builds one parameter dictionary from
 * the measurement blob, the workflow results and, for non-Blank measurements, the quantification
 * results. It then runs a blank analyzer and a bubble analyzer over that dictionary and publishes
 * their alerts and results together as one decon-update command. An exception from either analyzer
 * replaces the update with a failed analysis alert. Each publish is waited on synchronously before
 * the completed task is returned.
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
using IProteinBCAIdentificationRequestCommand = Pegasus.Common.Contracts.AnalysisEngine.IProteinBCAIdentificationRequestCommand;
using IMeasurementDeconUpdateCommand = Pegasus.Common.Contracts.AnalysisEngine.IMeasurementDeconUpdateCommand;
using IAnalysisAlertEvent = Pegasus.Common.Contracts.AnalysisEngine.IAnalysisAlertEvent;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    /// <summary>
    /// The handler keeps no per-request state in fields. Everything Handle builds is local to one
    /// call.
    /// </summary>
    public class ProteinBCAIdentificationHandler : IHandle<IProteinBCAIdentificationRequestCommand>
    {


        #region Var

        private readonly ILogger _logger;
        /// <summary>
        /// This can be null. The ?. on each publish then skips sending without raising an error.
        /// </summary>
        private readonly IPublishEndpoint _publisher;

        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="ProteinBCAIdentificationHandler"/> class.
        /// </summary>
        public ProteinBCAIdentificationHandler(IPublishEndpoint publisher)
        {
            _publisher = publisher;
            _logger = CommonLogger.GetCurrent(typeof(ProteinBCAIdentificationHandler));
        }

        /// <summary>
        /// Handle contaminants identification request.
        /// </summary>
        public Task Handle(IProteinBCAIdentificationRequestCommand message)
        {
            _logger.LogInformation($"Receive Acclaro Contaminants Identification request for ProteinBCA. Message Id: {message.CorrelationId}");

            var setupParams = message.WorkflowProgress.InputArgs;
            var workflowResults = message.WorkflowProgress.Results;
            // Later sources win on key clashes. Workflow results overwrite blob values, and quant
            // results then overwrite both.
            var parms = message.Measurement.Blob.DeserializeDictionaryFromBytes();
            foreach (var kv in workflowResults)
            {
                parms[kv.Key] = kv.Value;
            }
            // If no key contains "MeasurementType", First throws InvalidOperationException. That
            // happens outside the try, so no failure alert goes out. A measurement of type "Blank"
            // skips the quant results entirely.
            if (parms.First(kv => kv.Key.Contains("MeasurementType")).Value.ToString() != "Blank")
            {
                foreach (var kv in message.QuantResults)
                {
                    parms[kv.Key] = kv.Value;
                }
            }
            var measurementId = message.Measurement.Id;
            // With an empty Id the method returns before analysis, and neither an update nor an
            // alert is sent.
            if (measurementId == Guid.Empty)
            {
                return Task.CompletedTask;
            }

            try
            {
                var analyzers = new List<IAnalyzer>();
                // Both analyzers share the same merged dictionary and the same setup arguments.
                analyzers.Add(new BlankAnalyzer(measurementId, setupParams, parms));
                analyzers.Add(new BubbleAnalyzer(measurementId, setupParams, parms));

                var update = new MeasurementDeconUpdateCommand
                {
                    MeasurementId = measurementId,
                    CorrelationId = message.CorrelationId
                };

                // BlankAnalyzer runs before BubbleAnalyzer. If both emit the same result key, the
                // bubble value is published, while all alerts from both are kept.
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

                // The command is published only if it holds at least one alert or one result.
                if (update.AlertMetaDataList.Count > 0 || update.AnalysisResults.Count > 0)
                {
                    // GetAwaiter().GetResult() blocks the handler until the publish finishes. A
                    // publish exception is handled by the catch below.
                    _publisher?.Publish<IMeasurementDeconUpdateCommand>(update).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to Identify Contaminants for ProteinBCA." +
                    $" Message Id: {message.CorrelationId}, Error Message: {ex.Message}");
                // Partial results collected before the exception are dropped. The alert holds only
                // the measurement Id and the error text.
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
