/*
 * Receives quantification request commands, runs the matching spectral quantification on the data
 * vector serialized inside each measurement, and publishes one result event that carries the
 * request's correlation id. Each handler except the initial-standards one first unpacks the
 * measurement blob and returns without publishing anything if the blob holds no data vector. The
 * custom-method and colorimetric handlers share calibration objects through a cache keyed by
 * analysis type. Standards added by one request therefore stay available to later requests with
 * the same group id, until a request with a different id replaces them. Every handler does its
 * work and publishes synchronously, then returns an already-completed task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DataStorage.SharedObjects;
using DataVectorInterfaces;
using Microsoft.Extensions.Logging;
using ParamObj;
using ParamProperties;
using Pegasus.Backend.Engines.AnalysisEngine;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;
using QuantInterfaces;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    /// <summary>
    /// Handles nine command types, with one Handle overload for each. The only instance state is
    /// the publisher, the logger and the handler cache, so cached standards and calibrations last
    /// as long as this instance does.
    /// </summary>
    public class DataAnalysisHandler : IHandle<IChemometricQuantificationRequestCommand>, 
                                       IHandle<ICustomMethodQuantificationRequestCommand>,
                                       IHandle<INucleicAcidQuantificationRequestCommand>,
                                       IHandle<IProteinA280QuantificationRequestCommand>,
                                       IHandle<IProteinA205QuantificationRequestCommand>,
                                       IHandle<IMicroArrayQuantificationRequestCommand>,
                                       IHandle<IProteinsAndLabelsQuantificationRequestCommand>,
                                       IHandle<IColorimetricsQuantificationRequestCommand>,
                                       IHandle<IColorimetricsInitialStandardsRequestCommand>
    {
        /// <summary>
        /// May be null. Every publish call uses a null-conditional operator, so without a publisher
        /// the results are computed and then dropped.
        /// </summary>
        private readonly IPublishEndpoint _publisher;

        private readonly ILogger _logger;

        /// <summary>
        /// Name of the parameter read from a cached handler. It is compared with the incoming group
        /// id to decide whether the cached handler can be reused.
        /// </summary>
        private const string StandardGroupId = "standardgroupid";

        /// <summary>
        /// Key in the deserialized blob dictionary whose value, as a string, is the serialized data
        /// vector that every quantification works on.
        /// </summary>
        private const string DataVectorKey = "IDataVector";

        /// <summary>
        /// Holds at most one handler per analysis type, and that handler carries the standards and
        /// calibration for one group id. Entries are added and replaced only by GetQuantHandler.
        /// </summary>
        private readonly Dictionary<AnalysisTypeEnum, ParamObject> _activeQuantHandlers = new Dictionary<AnalysisTypeEnum, ParamObject>();

        public DataAnalysisHandler(IPublishEndpoint publisher)
        {
            _publisher = publisher;
            _logger = CommonLogger.GetCurrent(nameof(DataAnalysisHandler));
        }

        public Task Handle(IChemometricQuantificationRequestCommand message)
        {
            _logger.LogInformation(string.Format("Receive quantification request for chemometric method. Message Id: {0}", message.CorrelationId));
            // This runs outside any try block, so a malformed blob makes the exception escape the
            // handler and no event is published.
            var blob =
                SerializationExtension.DeserializeDictionaryFromBytes(message.MeasurementTO.Blob);

            // Without a data vector there is nothing to quantify, and the requester receives no
            // result event at all, not even an error.
            if (!blob.ContainsKey(DataVectorKey))
            {
                 return Task.CompletedTask; 
            }
            var commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The method file path is built from the machine-wide application data folder plus
            // fixed subfolders. The file name is the method group id with a ".qnt" extension, for
            // example "<MethodGroupDataId>.qnt".
            var qntPath = Path.Combine(commonAppData, "Brimerel Scientific", "Pegasus", "quantmethods");
            string qntFile = message.ChemometricMethod.MethodGroupDataId.ToString() + ".qnt";
            var fullPath = Path.Combine(qntPath, qntFile);

            // A missing method file ends the request silently, the same way a missing data vector
            // does.
            if (!File.Exists(fullPath))
            {
                return Task.CompletedTask;
            }

            var dv = SerializationExtension.DeserializeDVFromString(blob[DataVectorKey].ToString());
            List<string> errors;
            IQuantParameters quantInfo;
            List<string> fileErrors;
            // Nothing in this handler is wrapped in try/catch, so a failure while loading the
            // method file or quantifying propagates to the caller instead of being reported in
            // Errors.
            IQuantMethodInterface quantHandle = DataAnalysisHelper.LoadQuantFile(fullPath, out quantInfo, out fileErrors);
            var chemometricQuantHandler = new QuantifyChemometricQuant();
            // Quantify fills errors through its out parameter, and those errors are passed on
            // unchanged in the event.
            IReportable spectrumResults = chemometricQuantHandler.Quantify(dv, out errors, quantHandle);

            // The results are cast to SpectrumResults and sent in two forms: as a result
            // dictionary and as a serialized string.
            var m = new ChemometricQuantificationResultsEvent
                                    { MethodParametersInfo = message.ChemometricMethod
                                        , QuantResults = DataAnalysisHelper.GetQuantResultDictionary((SpectrumResults)spectrumResults)
                                        , MeasurementTO = message.MeasurementTO
                                        , CorrelationId = message.CorrelationId
                                        , Errors = errors
                                        , SpectrumResultsInString =
                                            DataAnalysisHelper.SerializeToString((SpectrumResults)spectrumResults)};
            _logger.LogInformation(string.Format("Finish quantification for chemometric method and send back quant results. Message Id: {0}", message.CorrelationId));
            // Publish is skipped silently when no publisher was injected. It is waited for, so a
            // publish failure fails the handler.
            _publisher?.Publish(m).GetAwaiter().GetResult();

            return Task.CompletedTask;
        }

        public Task Handle(ICustomMethodQuantificationRequestCommand message)
        {
            _logger.LogInformation(string.Format("Receive quantification request for custom method. Message Id: {0}", message.CorrelationId));

            var customMethodSettings = message.CustomMethod;                       
            
            // Deserialized before the try block below, so a bad blob or data vector escapes this
            // handler rather than becoming an entry in Errors.
            var blob = SerializationExtension.DeserializeDictionaryFromBytes(message.MeasurementTO.Blob);

            if (!blob.ContainsKey(DataVectorKey))
            {
                return Task.CompletedTask;
            }

            var dv = SerializationExtension.DeserializeDVFromString(blob[DataVectorKey].ToString());

            // The event is created up front so each branch below only has to fill QuantResults. If
            // a branch sets nothing, the event is still published with null results.
            var m = new CustomMethodQuantificationResultsEvent
            {
                CorrelationId = message.CorrelationId
            };

            // Starts as an empty list so the catch block can always append to it, even when no
            // branch has assigned errors.
            var errors = new List<string>();
               
            try
            {
                var customMethodInfo = message.CustomMethod.MethodParamInfo;

                // A method counts as multi-standard when it lists at least one standard. This
                // sends it down the cached, calibrated path even when IsStandardCurveMethod is
                // false.
                bool isMultistandards = customMethodInfo.StandardList != null && customMethodInfo.StandardList.Count > 0;

                IReportable spectrumResults = null;

                // Re-collection is checked before every other case, so it wins even when the
                // request is also marked as a standard.
                if (customMethodSettings.IsReCollectStandard) 
                {
                    // The cache key is the experiment id, so standards collected in the same
                    // experiment accumulate in one handler. If the cached handler is not the
                    // custom-with-standards type, the cast yields null and no results are set.
                    var customHandler = GetQuantHandler(AnalysisTypeEnum.CustomQuant, message.MeasurementTO.ExperimentId.ToString(), customMethodInfo) as QuantifyCustomQuantWithStandards;
                    if (customHandler != null && customMethodInfo.StandardList != null)
                    {
                        // re collect standard 
                        double std = customMethodInfo.StandardList[customMethodSettings.CurrentLoadStandardId].StandardConcentration;
                        // CurrentLoadStandardId picks both the list entry whose concentration is
                        // used and the standard slot to replace. An index outside StandardList
                        // throws, and the catch below turns that into an error message.
                        customHandler.UpdateStandard(dv, std, customMethodInfo.MethodGroupDataId.ToString(), customMethodSettings.CurrentLoadStandardId);

                        // The curve is refit after every change to the standards. The fit's
                        // success flag is added to the calibration info under
                        // "StandardsCurveStatus" so the caller can show whether the curve is
                        // usable.
                        bool status = customHandler.Calibrate(customMethodInfo.CurveType.ToString());
                        var results = customHandler.GetCalibrationInfo(status);
                        results.Add("StandardsCurveStatus", status.ToString());
                        m.QuantResults = DataAnalysisHelper.GetQuantResultDictionary(results);
                    }

                } else if (customMethodInfo.IsStandardCurveMethod || isMultistandards)
                {
                    // May return null. The quantify branch then throws on the null handler, and
                    // the catch records that exception's message.
                    var handler = GetQuantHandler(AnalysisTypeEnum.CustomQuant, message.MeasurementTO.ExperimentId.ToString(), customMethodInfo);

                    if (customMethodSettings.IsStandard)
                    {
                        var customHandler = handler as QuantifyCustomQuantWithStandards;
                        if (customHandler != null && customMethodInfo.StandardList != null)
                        {
                            // add standard 
                            double std = customMethodInfo.StandardList[customHandler.StandardsCount].StandardConcentration;
                            // The concentration comes from the list entry at the current standard
                            // count. With two standards already held, StandardList[2], the third
                            // entry, is used. Once the count reaches the list length, the index
                            // throws and is caught.
                            customHandler.AddStandard(dv, std, customMethodInfo.MethodGroupDataId.ToString());

                            bool status = customHandler.Calibrate(customMethodInfo.CurveType.ToString());                     
                            var results = customHandler.GetCalibrationInfo(status);
                            results.Add("StandardsCurveStatus", status.ToString());
                            m.QuantResults = DataAnalysisHelper.GetQuantResultDictionary(results);
                        }
                    }
                    else
                    {
                        // A null result means quantification failed, and the reasons are taken
                        // from the handler itself.
                        spectrumResults = handler.Quantify(dv);

                        if (spectrumResults != null)
                        {
                            m.QuantResults = DataAnalysisHelper.GetQuantResultDictionary((SpectrumResults)spectrumResults);
                        }
                        else
                        {
                            // This replaces the local list with the handler's own error list, so
                            // the messages added afterwards go into that list.
                            errors = handler.Errors;
                            // An uncalibrated handler, for example one with too few standards for
                            // its curve, gets an explicit message on top of whatever the handler
                            // reported.
                            if (!handler.isCalibrated)
                            {
                                errors.Add("The method is not calibrated");
                            }
                        }
                    }
                }
                else
                {
                    // Single-point custom methods get a new handler for each request. Nothing is
                    // cached, and no standards are involved.
                    var handler = new QuantifyCustomQuant();
                    handler.MethodInfo = customMethodInfo;
                    spectrumResults = handler.Quantify(dv, out errors, null);
                    m.QuantResults = DataAnalysisHelper.GetQuantResultDictionary((SpectrumResults)spectrumResults);
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged and returned, not the stack trace. This
                // differs from the fixed-method handlers below.
                _logger.LogError("Failed to quantify measurement data for custom method. Error: " + e.Message);
                errors.Add(e.Message);
            }

            // Assigned after the try block so that Errors is set on every path, whether the
            // branches succeeded or failed.
            m.Errors = errors;

            m.MethodParamInfo = message.CustomMethod.MethodParamInfo;

            _logger.LogInformation(string.Format("Finish quantification for custom method and send back quant results. Message Id: {0}", message.CorrelationId));
            _publisher?.Publish(m).GetAwaiter().GetResult();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the cached handler for quantType only when its stored group id equals
        /// dtoStandardGroupId. Otherwise the old entry is dropped and a new handler is built, set
        /// up and cached. For example, two colorimetric requests in experiment A share one handler,
        /// and a request from experiment B then replaces it, discarding A's standards. Returns null
        /// when no handler can be made for the type.
        /// </summary>
        private QuantifyWithStandards GetQuantHandler(AnalysisTypeEnum quantType, string dtoStandardGroupId, CustomMethodParametersInfo methodInfo = null)
        {
            QuantifyWithStandards handler = null;
            ParamObject expectedHandler;
            _activeQuantHandlers.TryGetValue(quantType, out expectedHandler);

            if (expectedHandler != null)
            {
                // A cached handler whose group-id parameter is missing or not a string yields null
                // here and is never reused.
                string currentStdGroupId = expectedHandler.GetByName(StandardGroupId) as string;

                if (currentStdGroupId != null && currentStdGroupId == dtoStandardGroupId)
                {
                    if (expectedHandler is QuantifyWithStandards)
                    {
                        handler = expectedHandler as QuantifyWithStandards;
                    }
                }

                if (handler == null)
                {
                    // A stale or unusable entry is removed before a new one is built, so the Add
                    // below never meets a duplicate key.
                    _activeQuantHandlers.Remove(quantType);
                }
            }

            if (handler == null)
            {
                // methodInfo is used only when a handler is created. A reused handler keeps the
                // method settings it was built with.
                handler = QuantifyWithStandards.MakeQuantHandler(quantType.ToString(), dtoStandardGroupId, methodInfo);

                if (handler != null)
                {
                    // The quant method is created and the persisted standards are loaded before
                    // the handler is cached, so a handler taken from the cache is always ready to
                    // calibrate or quantify.
                    handler.CreateQuantMethod();
                    handler.LoadStandards();
                    _activeQuantHandlers.Add(quantType, handler);
                }
            }

            return handler;
        }

        public Task Handle(INucleicAcidQuantificationRequestCommand message)
        {
            _logger.LogInformation(string.Format("Receive quantification request for nucleic acid. Message Id: {0}", message.CorrelationId));

            var blob = SerializationExtension.DeserializeDictionaryFromBytes(message.MeasurementTO.Blob);

            if (!blob.ContainsKey(DataVectorKey))
            {
                return Task.CompletedTask;
            }

            var dv = SerializationExtension.DeserializeDVFromString(blob[DataVectorKey].ToString());
              
            // Stays null on success, so the event carries a null Errors value rather than an empty
            // list.
            List<string> errors = null;
            IReportable spectrumResults = null;
            try
            {
                // A new quantifier is made for each request and configured only from the message,
                // so no state carries over between requests.
                spectrumResults =
                    new QuantifyNucleicAcid
                    {
                        Factor = message.Factor
                    }.Quantify(dv);
            }
            catch (Exception e)
            {
                // The full exception text, including the stack trace, is returned to the caller.
                errors = new List<string> { e.ToString() };
            }

            // On failure the results are an empty dictionary, never null, so a consumer can tell
            // failure apart only by Errors being non-null.
            var m = new NucleicAcidQuantificationResultsEvent
            {
                QuantResults = spectrumResults == null ? new Dictionary<string, object>() : DataAnalysisHelper.GetQuantResultDictionary((SpectrumResults)spectrumResults),
                MeasurementTO = message.MeasurementTO,
                CorrelationId = message.CorrelationId,
                Errors = errors,
            };

            _logger.LogInformation(string.Format("Finish quantification for nucleic acid and send back quant results. Message Id: {0}", message.CorrelationId));
            _publisher?.Publish(m).GetAwaiter().GetResult();

            return Task.CompletedTask;
        }

        public Task Handle(IProteinA280QuantificationRequestCommand message)
        {
            _logger.LogInformation(string.Format("Receive quantification request for Protein A280. Message Id: {0}", message.CorrelationId));

            var blob = SerializationExtension.DeserializeDictionaryFromBytes(message.MeasurementTO.Blob);

            if (!blob.ContainsKey(DataVectorKey))
            {
                return Task.CompletedTask;
            }

            var dv = SerializationExtension.DeserializeDVFromString(blob[DataVectorKey].ToString());
            
            List<string> errors = null;
            IReportable spectrumResults = null;
            try
            {
                // Sample type, extinction coefficient, E1000 and molecular weight are copied from
                // the message onto a new quantifier for this request alone.
                spectrumResults =
                    new QuantifyProteinA280
                     {
                             SampleType = message.SampleType,
                             ExtCoef = message.ExtCoef,
                             E1000 = message.E1000,
                             MW = message.MW
                     }.Quantify(dv);
            }
            catch (Exception e)
            {
                // Only exceptions from the quantifier are caught here. Deserialization and result
                // conversion run outside the try block.
                errors = new List<string> { e.ToString() };
            }

            var m = new ProteinA280QuantificationResultsEvent
            {
                QuantResults = spectrumResults == null ? new Dictionary<string, object>() : DataAnalysisHelper.GetQuantResultDictionary((SpectrumResults)spectrumResults),
                MeasurementTO = message.MeasurementTO,
                CorrelationId = message.CorrelationId,
                Errors = errors,
            };

            _logger.LogInformation(string.Format("Finish quantification for Protein A280 and send back quant results. Message Id: {0}", message.CorrelationId));
            _publisher?.Publish(m).GetAwaiter().GetResult();

            return Task.CompletedTask;
        }

        public Task Handle(IProteinA205QuantificationRequestCommand message)
        {
            _logger.LogInformation(string.Format("Receive quantification request for Protein A205. Message Id: {0}", message.CorrelationId));

            var blob = SerializationExtension.DeserializeDictionaryFromBytes(message.MeasurementTO.Blob);

            if (!blob.ContainsKey(DataVectorKey))
            {
                return Task.CompletedTask;
            }

            var dv = SerializationExtension.DeserializeDVFromString(blob[DataVectorKey].ToString());
          
            List<string> errors = null;
            IReportable spectrumResults = null;
            try
            {
                // Same pattern as A280, but only sample type and extinction coefficient are set.
                spectrumResults =
                    new QuantifyProteinA205
                    {
                        SampleType = message.SampleType,
                        ExtCoef = message.ExtCoef
                    }.Quantify(dv);
            }
            catch (Exception e)
            {
                errors = new List<string> { e.ToString() };
            }

            var m = new ProteinA205QuantificationResultsEvent
            {
                QuantResults = spectrumResults == null ? new Dictionary<string, object>() : DataAnalysisHelper.GetQuantResultDictionary((SpectrumResults)spectrumResults),
                MeasurementTO = message.MeasurementTO,
                CorrelationId = message.CorrelationId,
                Errors = errors
            };

            _logger.LogInformation(string.Format("Finish quantification for Protein A205 and send back quant results. Message Id: {0}", message.CorrelationId));
            _publisher?.Publish(m).GetAwaiter().GetResult();

            return Task.CompletedTask;
        }

        public Task Handle(IMicroArrayQuantificationRequestCommand message)
        {
            _logger.LogInformation(string.Format("Receive quantification request for microarray. Message Id: {0}", message.CorrelationId));

            var blob = SerializationExtension.DeserializeDictionaryFromBytes(message.MeasurementTO.Blob);

            if (!blob.ContainsKey(DataVectorKey))
            {
                return Task.CompletedTask;
            }

            var dv = SerializationExtension.DeserializeDVFromString(blob[DataVectorKey].ToString());
           
            List<string> errors = null;
            IReportable spectrumResults = null;
            try
            {
                // All settings come from MicroArraySettings, including whether a background
                // correction is applied and the wavelength used for it.
                spectrumResults =
                    new QuantifyMicroArray
                    {
                      Factor = message.MicroArraySettings.Factor,
                      NucleicAcidUnit = message.MicroArraySettings.NucleicAcidUnit,
                      UseBackgroundCorrection = message.MicroArraySettings.IsAnalysisCorrectionChecked,
                      BackgroundCorrectionWL = message.MicroArraySettings.AnalysisCorrectionWavelength,
                      Dye1 = message.MicroArraySettings.Dye1,
                      Dye2 = message.MicroArraySettings.Dye2,
                    }.Quantify(dv);
            }
            catch (Exception e)
            {
                errors = new List<string> { e.ToString() };
            }

            // The two dye settings are echoed back in the event so the consumer can label the
            // results without the original request.
            var m = new MicroArrayQuantificationResultsEvent
            {
                QuantResults = spectrumResults == null ? new Dictionary<string, object>() : DataAnalysisHelper.GetQuantResultDictionary((SpectrumResults)spectrumResults),
                MeasurementTO = message.MeasurementTO,
                CorrelationId = message.CorrelationId,
                Errors = errors,
                Dye1 = message.MicroArraySettings.Dye1,
                Dye2 = message.MicroArraySettings.Dye2
            };

            _logger.LogInformation(string.Format("Finish quantification for microarray and send back quant results. Message Id: {0}", message.CorrelationId));
            _publisher?.Publish(m).GetAwaiter().GetResult();

            return Task.CompletedTask;
        }

        public Task Handle(IProteinsAndLabelsQuantificationRequestCommand message)
        {
            _logger.LogInformation(string.Format("Receive quantification request for Proteins&Labels. Message Id: {0}", message.CorrelationId));

            var blob = SerializationExtension.DeserializeDictionaryFromBytes(message.MeasurementTO.Blob);

            if (!blob.ContainsKey(DataVectorKey))
            {
                return Task.CompletedTask;
            }

            var dv = SerializationExtension.DeserializeDVFromString(blob[DataVectorKey].ToString());

            List<string> errors = null;
            IReportable spectrumResults = null;
            try
            {
                // Combines protein settings (sample type, extinction coefficient, E1000, molecular
                // weight) with the dye and correction settings of a new quantifier for this
                // request.
                spectrumResults =
                    new QuantifyProteinsAndLabels
                    {
                        UseSlopingDyeCorrection = message.ProteinsAndLabelsSettings.IsSlopingDyeCorrectionChecked,
                        UseAnalysisCorrection = message.ProteinsAndLabelsSettings.IsAnalysisCorrectionChecked,
                        AnalysisCorrectionWL = message.ProteinsAndLabelsSettings.AnalysisCorrectionWavelength,
                        Dye1 = message.ProteinsAndLabelsSettings.Dye1,
                        Dye2 = message.ProteinsAndLabelsSettings.Dye2,
                        SampleType = message.ProteinsAndLabelsSettings.SampleType,
                        ExtCoef = message.ProteinsAndLabelsSettings.ExtCoef,
                        E1000 = message.ProteinsAndLabelsSettings.E1000,
                        MW = message.ProteinsAndLabelsSettings.MW,
                    }.Quantify(dv);
            }
            catch (Exception e)
            {
                errors = new List<string> { e.ToString() };
            }

            var m = new ProteinsAndLabelsQuantificationResultsEvent
            {
                QuantResults = spectrumResults == null ? new Dictionary<string, object>() : DataAnalysisHelper.GetQuantResultDictionary((SpectrumResults)spectrumResults),
                MeasurementTO = message.MeasurementTO,
                CorrelationId = message.CorrelationId,
                Errors = errors,
            };

            _logger.LogInformation(string.Format("Finish quantification for Proteins&Labels and send back quant results. Message Id: {0}", message.CorrelationId));
            _publisher?.Publish(m).GetAwaiter().GetResult();

            return Task.CompletedTask;
        }

        public Task Handle(IColorimetricsQuantificationRequestCommand message)
        {
            _logger.LogInformation(string.Format("Receive quantification request for colorimetrics. Message Id: {0}", message.CorrelationId));

            var colorimetricsSettings = message.ColorimetricsSettings;

            var blob = SerializationExtension.DeserializeDictionaryFromBytes(message.MeasurementTO.Blob);

            if (!blob.ContainsKey(DataVectorKey))
            {
                return Task.CompletedTask;
            }

            var dv = SerializationExtension.DeserializeDVFromString(blob[DataVectorKey].ToString());
          
            // Starts empty rather than null, unlike the fixed-method handlers, so this event
            // always carries an error list.
            var errors = new List<string>();
            var m = new ColorimetricsQuantificationResultsEvent{
                CorrelationId = message.CorrelationId
            };

            try
            {
                // The sample type picks the analysis type, and that also picks the cache slot.
                // Different colorimetric sample types keep separate cached handlers.
                AnalysisTypeEnum quantType = DataAnalysisHelper.GetAnalysisTypeEnum(message.ColorimetricsSettings.SampleType);

                IReportable spectrumResults = null;

                Guid stdReplicateGroupId = colorimetricsSettings.ReplicateGroupId;
                string stdCurveType = colorimetricsSettings.CurveType;
                double stdConcentration = colorimetricsSettings.StandardConcentration;


                // No method info is passed, so a new handler is built from the analysis type and
                // group id alone. The experiment id string serves as the group id.
                QuantifyWithStandards handler = GetQuantHandler(quantType, message.MeasurementTO.ExperimentId.ToString());
                // When no handler can be made, the event is published with no results and an empty
                // error list.
                if (handler != null)
                {
                    // Re-collection takes precedence over adding a standard. Both paths refit the
                    // curve and return calibration info instead of sample results.
                    if (colorimetricsSettings.IsReCollectStandard) 
                    {
                        // re collect standard 
                        handler.UpdateStandard(dv, stdConcentration, stdReplicateGroupId.ToString(), colorimetricsSettings.CurrentLoadStandardId);

                        bool status = handler.Calibrate(stdCurveType);
                        var results = handler.GetCalibrationInfo(status);
                        results.Add("StandardsCurveStatus", status.ToString());
                        m.QuantResults = DataAnalysisHelper.GetQuantResultDictionary(results);

                    } else if (colorimetricsSettings.IsStandard)
                    {
                        // add standard 
                        handler.AddStandard(dv, stdConcentration, stdReplicateGroupId.ToString());

                        // The curve type is taken from this request on every refit, so the fit
                        // always follows the latest request.
                        bool status = handler.Calibrate(stdCurveType);
                        var results = handler.GetCalibrationInfo(status);
                        results.Add("StandardsCurveStatus", status.ToString());
                        m.QuantResults = DataAnalysisHelper.GetQuantResultDictionary(results);
                    }
                    else
                    {
                        spectrumResults = handler.Quantify(dv);

                        if (spectrumResults != null)
                        {
                            m.QuantResults = DataAnalysisHelper.GetQuantResultDictionary((SpectrumResults)spectrumResults);
                        }
                        else
                        {
                            // As in the custom-method path, the local list becomes the handler's
                            // own error list.
                            errors = handler.Errors;
                            if (!handler.isCalibrated)
                            {
                                errors.Add("The method is not calibrated");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError("Failed to quantify measurement data for colorimetrics protein. Error: " + e.Message);
                errors.Add(e.Message);
            }

            m.Errors = errors;

            // Every error reported to the caller is also logged, so an exception caught above is
            // logged twice.
            errors.ForEach(x =>
            {
                _logger.LogError(x);
            });

            _logger.LogInformation(string.Format("Finish quantification for colorimetrics protein and send back quant results. Message Id: {0}", message.CorrelationId));
            _publisher?.Publish(m).GetAwaiter().GetResult();

            return Task.CompletedTask;
        }

        public Task Handle(IColorimetricsInitialStandardsRequestCommand message)
        {
            _logger.LogInformation(string.Format("Receive ColorimetricsInitialStandardsRequestCommand request for colorimetrics. Message Id: {0}", message.CorrelationId));

            // Remains false when no handler exists for the sample type, so that case reports
            // failure.
            bool status = false;
            var m = new ColorimetricsInitialStandardsResultEvent
            {
                CorrelationId = message.CorrelationId
            };

            try
            {
                AnalysisTypeEnum quantType = DataAnalysisHelper.GetAnalysisTypeEnum(message.SampleType);

                // Keyed by the message's StandardGroupId. A later colorimetric quantification
                // reuses these standards only if its experiment id string equals this value;
                // otherwise GetQuantHandler replaces the handler.
                QuantifyWithStandards quantHandler = GetQuantHandler(quantType, message.StandardGroupId);
                if (quantHandler != null)
                {
                    // The absorbance and concentration lists are copied to arrays and passed in
                    // with the curve type. The returned flag becomes the event's success value.
                    status = quantHandler.AddUserDefinedStandards(message.Absourbances.ToArray(), message.Concentrations.ToArray(), message.CurveType);
                }

                m.IsSucceeded = status;

            }
            catch (Exception e)
            {
                _logger.LogError("Failed to add standard data for colorimetrics protein. Error: " + e.Message);
                // Any exception, including one raised while copying a null list, is reported only
                // as a failed result. The error message goes to the log, not into the event.
                m.IsSucceeded = false;
            }

            _logger.LogInformation("Finish add standard data for colorimetrics protein and send back results." + $"Result:{m.IsSucceeded} Message Id: {message.CorrelationId}");

            // The result event is published whether or not the standards were added, so the
            // requester always gets an answer.
            _publisher?.Publish(m).GetAwaiter().GetResult();

            return Task.CompletedTask;
        }
    }
}
