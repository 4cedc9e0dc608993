/*
 * Handles a microarray identification request by merging three key-value sources into one argument
 * dictionary, running a blank analyzer and a bubble analyzer over it, and publishing their
 * combined alerts and results as one update command. The merge order decides which source wins on
 * a duplicate key: blob values first, workflow results next, quant results last. Publishing
 * blocks, so Handle finishes its work before returning a completed task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataStorage.SharedObjects;
using Pegasus.Backend.Engines.AnalysisEngine.Analyzers;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;
using PegasusDataStorage.Schema.Enums;
using Quant.EngineInterfaces;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    public class MicroArrayIdentificationHandler : IHandle<IMicroArrayIdentificationRequestCommand>
    {
        private readonly Microsoft.Extensions.Logging.ILogger _logger;
        /// <summary>
        /// Null is tolerated: every publish goes through a null-conditional call, so with no
        /// endpoint the analyzers still run but nothing is sent.
        /// </summary>
        private readonly IPublishEndpoint _publisher;

        public MicroArrayIdentificationHandler(IPublishEndpoint publishEndpoint)
        {
            _publisher = publishEndpoint;
            _logger = CommonLogger.GetCurrent(typeof(MicroArrayIdentificationHandler));
        }

        public Task Handle(IMicroArrayIdentificationRequestCommand message)
        {
            _logger.LogInformation($"Receive Acclaro Contaminants Identification request for MicroArray. Message Id: {message.CorrelationId}");

            // Get results and args
            var inputArgs = message.WorkflowProgress.InputArgs;
            var results = message.WorkflowProgress.Results;

            // The measurement blob is the base dictionary; each later source writes into it by
            // key, overwriting matches.
            var extraArgs = message.Measurement.Blob.DeserializeDictionaryFromBytes();

            foreach (var kvp in results)
            {
                extraArgs[kvp.Key] = kvp.Value;
            }
            
            // Find results from Quant Measure Service
            if (extraArgs.First(kv => kv.Key.Contains(nameof(KeyWord.MeasurementType))).Value.ToString() != MeasurementType.Blank.ToString())
            {
                // Runs only when the first key containing the MeasurementType name has a value
                // other than Blank; First throws when no key matches, and because that is outside
                // the try block the exception leaves Handle instead of becoming an alert.
                foreach (var kvp in message.QuantResults)
                {
                    extraArgs[kvp.Key] = kvp.Value;
                }
            }           
            
            var measurementGuid = message.Measurement.Id;
            // An empty measurement id stops here with nothing published, after the merging above
            // has already run.
            if (measurementGuid == Guid.Empty)
            {
                return Task.CompletedTask;
            }

            try
            {
                var analyzers = new List<IAnalyzer>
                {
                    new BlankAnalyzer(measurementGuid, inputArgs, extraArgs),
                    new BubbleAnalyzer(measurementGuid, inputArgs, extraArgs)
                };

                var analysisUpdateCommand = new MeasurementDeconUpdateCommand
                {
                    MeasurementId = measurementGuid,
                    CorrelationId = message.CorrelationId,
                };

                _logger.LogDebug("Start analyzer...");
                // Analyzers run in list order; alerts are appended, while results with the same
                // key keep the later analyzer's value.
                foreach (var analyzer in analyzers)
                {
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

                // Nothing is published when no analyzer produced an alert or a result.
                if (analysisUpdateCommand.AlertMetaDataList.Count > 0 ||
                    analysisUpdateCommand.AnalysisResults.Count > 0)
                {
                    // GetResult blocks until the publish completes, and a publish failure lands in
                    // the catch below.
                    _publisher?.Publish(analysisUpdateCommand).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                // Any analyzer failure is turned into a failed AnalysisAlertEvent, so the handler
                // itself throws only when that alert cannot be published.
                _logger.LogError(
                    "Failed to Identify Contaminants for MicroArray. Message Id: {CorrelationId}, Error Message: {ErrorMessage}",
                    message.CorrelationId,
                    ex.Message
                );

                var analysisAlert = new AnalysisAlertEvent
                {
                    MeasurementId = measurementGuid,
                    IsSucceeded = false,
                    ErrorMessage = ex.Message
                };
                _publisher?.Publish(analysisAlert).GetAwaiter().GetResult();
            }

            return Task.CompletedTask;
        }
    }
}
