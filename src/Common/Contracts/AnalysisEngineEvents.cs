/*
 * Declares the quantification result events. The base class carries a correlation id, a results
 * dictionary and an error list. Measurement-based subclasses add the MeasurementTO, and the
 * chemometric and microarray ones add method parameters or two dyes. The custom-method and
 * colorimetrics events derive straight from the base class, so they carry no measurement.
 */
using System;
using System.Collections.Generic;
using DataStorage.Schema;
using DataStorage.SharedObjects;
using Pegasus.Common.Contracts.MeasureEngine;

namespace Pegasus.Common.Contracts.AnalysisEngine
{
    public abstract class QuantificationResultsEvent
    {
        public Guid CorrelationId { get; set; }

        /// <summary>
        /// Neither QuantResults nor Errors has an initializer, so both stay null until set.
        /// </summary>
        public Dictionary<string, object> QuantResults { get; set; }

        public List<string> Errors { get; set; }
    }

    public abstract class MeasurementQuantificationResultsEvent : QuantificationResultsEvent
    {
        public MeasurementTO MeasurementTO { get; set; }
    }

    public class ChemometricQuantificationResultsEvent : MeasurementQuantificationResultsEvent
    {
        /// <summary>
        /// Repeats the method parameters from the request alongside the results.
        /// </summary>
        public ChemometricMethodParametersInfo MethodParametersInfo { get; set; }

        public string SpectrumResultsInString { get; set; }
    }

    public class CustomMethodQuantificationResultsEvent : QuantificationResultsEvent
    {
        public CustomMethodParametersInfo MethodParamInfo { get; set; }
    }

    public class NucleicAcidQuantificationResultsEvent : MeasurementQuantificationResultsEvent
    {
    }

    public class ProteinA280QuantificationResultsEvent : MeasurementQuantificationResultsEvent
    {
    }

    public class ProteinA205QuantificationResultsEvent : MeasurementQuantificationResultsEvent
    {
    }

    public class ProteinsAndLabelsQuantificationResultsEvent : MeasurementQuantificationResultsEvent
    {
    }

    public class MicroArrayQuantificationResultsEvent : MeasurementQuantificationResultsEvent
    {
        public DyeInfo Dye1 { get; set; }

        public DyeInfo Dye2 { get; set; }
    }

    public class ColorimetricsQuantificationResultsEvent : QuantificationResultsEvent
    {
    }

    public class ColorimetricsInitialStandardsResultEvent
    {
        public Guid CorrelationId { get; set; }

        public bool IsSucceeded { get; set; }
    }
}
