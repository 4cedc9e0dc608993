/*
 * Handles a contaminant-identification request for proteins and labels. It merges blob parameters,
 * workflow results and, unless the measurement is a Blank, quantification results into one
 * dictionary. A blank analyzer and a bubble analyzer then run on that dictionary, and their output
 * is published as a single decon-update command. Any exception raised during analysis or
 * publishing inside the try produces a failed analysis alert instead. Publishes are waited on
 * synchronously, and Handle always returns a completed task.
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
using IProteinsAndLabelsIdentificationRequestCommand = Pegasus.Common.Contracts.AnalysisEngine.IProteinsAndLabelsIdentificationRequestCommand;
using IMeasurementDeconUpdateCommand = Pegasus.Common.Contracts.AnalysisEngine.IMeasurementDeconUpdateCommand;
using IAnalysisAlertEvent = Pegasus.Common.Contracts.AnalysisEngine.IAnalysisAlertEvent;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    /// <summary>
    /// Only the constructor-set logger and publisher live in fields. Each call to Handle works on
    /// its own locals.
    /// </summary>
    public class ProteinsAndLabelsIdentificationHandler : IHandle<IProteinsAndLabelsIdentificationRequestCommand>
    {


        #region Var

        private readonly ILogger _logger;
        /// <summary>
        /// When null, the ?. on each publish skips sending, so neither updates nor alerts leave the
        /// handler.
        /// </summary>
        private readonly IPublishEndpoint _publisher;

        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="ProteinsAndLabelsIdentificationHandler"/> class.
        /// </summary>
        public ProteinsAndLabelsIdentificationHandler(IPublishEndpoint publisher)
        {
            _publisher = publisher;
            _logger = CommonLogger.GetCurrent(typeof(ProteinsAndLabelsIdentificationHandler));
        }

        /// <summary>
        /// Handle contaminants identification request.
        /// </summary>
        public Task Handle(IProteinsAndLabelsIdentificationRequestCommand message)
        {
            _logger.LogInformation($"Receive Acclaro Contaminants Identification request for Proteins and Labels. Message Id: {message.CorrelationId}");

            var setupParams = message.WorkflowProgress.InputArgs;
            var workflowResults = message.WorkflowProgress.Results;
            // The dictionary from the blob is the base. Each workflow result with the same key
            // replaces the blob value: blob X=1 with workflow X=2 gives X=2.
            var parms = message.Measurement.Blob.DeserializeDictionaryFromBytes();
            foreach (var kv in workflowResults)
            {
                parms[kv.Key] = kv.Value;
            }
            // First needs a key containing "MeasurementType" and otherwise throws
            // InvalidOperationException, outside the try, so no alert is sent. Non-Blank
            // measurements then take the quant results, which override earlier values.
            if (parms.First(kv => kv.Key.Contains("MeasurementType")).Value.ToString() != "Blank")
            {
                foreach (var kv in message.QuantResults)
                {
                    parms[kv.Key] = kv.Value;
                }
            }
            var measurementId = message.Measurement.Id;
            // An empty measurement Id stops processing before the analyzers, and nothing is
            // published.
            if (measurementId == Guid.Empty)
            {
                return Task.CompletedTask;
            }

            try
            {
                var analyzers = new List<IAnalyzer>();
                // The same merged dictionary and setup arguments go to both analyzers.
                analyzers.Add(new BlankAnalyzer(measurementId, setupParams, parms));
                analyzers.Add(new BubbleAnalyzer(measurementId, setupParams, parms));

                var update = new MeasurementDeconUpdateCommand
                {
                    MeasurementId = measurementId,
                    CorrelationId = message.CorrelationId
                };

                // Each analyzer's alerts are appended in turn. For result keys the later analyzer
                // wins, so a key emitted by both ends up with the BubbleAnalyzer value.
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

                // An update with no alerts and no results is not sent.
                if (update.AlertMetaDataList.Count > 0 || update.AnalysisResults.Count > 0)
                {
                    // The handler blocks on this publish. If it throws, the catch publishes a
                    // failure alert instead.
                    _publisher?.Publish<IMeasurementDeconUpdateCommand>(update).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to Identify Contaminants for Proteins and Labels." +
                    $" Message Id: {message.CorrelationId}, Error Message: {ex.Message}");
                // Results gathered before the failure are discarded. Only the measurement Id and
                // the exception message go out.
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
