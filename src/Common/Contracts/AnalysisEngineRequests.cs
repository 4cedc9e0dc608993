/*
 * Declares the analysis request contracts. The interfaces expose only getters, and RequestReader
 * fills them from a JSON file, one property per JSON property of the same exact name. Value-typed
 * properties missing from the file read as their defaults, and reference-typed ones as null. The
 * settings classes are plain objects deserialized whole, with case-insensitive names and enums
 * given by name.
 */
using System;
using System.Collections.Generic;
using DataStorage.Schema;
using DataStorage.SharedObjects;
using Pegasus.Common.Contracts.MeasureEngine;

namespace Pegasus.Common.Contracts.AnalysisEngine
{
    public class WorkflowProgress
    {
        /// <summary>
        /// These initializers apply only when the object is created, e.g., by deserialization. A
        /// request file without "WorkflowProgress" gives a null WorkflowProgress, not an empty one.
        /// </summary>
        public Dictionary<string, string> InputArgs { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Values of this object-typed dictionary come back as string, double, bool, null or JSON
        /// text.
        /// </summary>
        public Dictionary<string, object> Results { get; set; } = new Dictionary<string, object>();
    }

    public interface IIdentificationRequestCommand
    {
        Guid CorrelationId { get; }

        WorkflowProgress WorkflowProgress { get; }

        MeasurementTO Measurement { get; }

        /// <summary>
        /// Read through PlainValueConverter, so JSON numbers arrive as doubles, e.g., 5 becomes
        /// 5.0.
        /// </summary>
        Dictionary<string, object> QuantResults { get; }
    }

    public interface INucleicAcidIdentificationRequestCommand : IIdentificationRequestCommand
    {
    }

    public interface IMicroArrayIdentificationRequestCommand : IIdentificationRequestCommand
    {
    }

    public interface IProteinA280IdentificationRequestCommand : IIdentificationRequestCommand
    {
    }

    public interface IProteinBCAIdentificationRequestCommand : IIdentificationRequestCommand
    {
    }

    public interface IProteinsAndLabelsIdentificationRequestCommand : IIdentificationRequestCommand
    {
    }

    public interface IQuantificationRequestCommand
    {
        Guid CorrelationId { get; }

        MeasurementTO MeasurementTO { get; }
    }

    public interface IChemometricQuantificationRequestCommand : IQuantificationRequestCommand
    {
        ChemometricMethodParametersInfo ChemometricMethod { get; }
    }

    public class CustomMethodSettings
    {
        public CustomMethodParametersInfo MethodParamInfo { get; set; }

        public bool IsReCollectStandard { get; set; }

        public bool IsStandard { get; set; }

        /// <summary>
        /// An int, so a JSON value with a fraction fails to deserialize.
        /// </summary>
        public int CurrentLoadStandardId { get; set; }
    }

    public interface ICustomMethodQuantificationRequestCommand : IQuantificationRequestCommand
    {
        CustomMethodSettings CustomMethod { get; }
    }

    public interface INucleicAcidQuantificationRequestCommand : IQuantificationRequestCommand
    {
        /// <summary>
        /// A missing "Factor" reads as 0.0.
        /// </summary>
        double Factor { get; }
    }

    public interface IProteinA280QuantificationRequestCommand : IQuantificationRequestCommand
    {
        /// <summary>
        /// These are strings, so the JSON must give them as strings. A bare number such as 43824
        /// makes deserialization throw.
        /// </summary>
        string SampleType { get; }

        string ExtCoef { get; }

        string E1000 { get; }

        string MW { get; }
    }

    public interface IProteinA205QuantificationRequestCommand : IQuantificationRequestCommand
    {
        string SampleType { get; }

        string ExtCoef { get; }
    }

    public class MicroArraySettings
    {
        public double Factor { get; set; }

        public string NucleicAcidUnit { get; set; }

        public bool IsAnalysisCorrectionChecked { get; set; }

        public double AnalysisCorrectionWavelength { get; set; }

        public DyeInfo Dye1 { get; set; }

        public DyeInfo Dye2 { get; set; }
    }

    public interface IMicroArrayQuantificationRequestCommand : IQuantificationRequestCommand
    {
        MicroArraySettings MicroArraySettings { get; }
    }

    public class ProteinsAndLabelsSettings
    {
        public bool IsSlopingDyeCorrectionChecked { get; set; }

        public bool IsAnalysisCorrectionChecked { get; set; }

        public double AnalysisCorrectionWavelength { get; set; }

        public DyeInfo Dye1 { get; set; }

        public DyeInfo Dye2 { get; set; }

        public string SampleType { get; set; }

        public string ExtCoef { get; set; }

        public string E1000 { get; set; }

        public string MW { get; set; }
    }

    public interface IProteinsAndLabelsQuantificationRequestCommand : IQuantificationRequestCommand
    {
        ProteinsAndLabelsSettings ProteinsAndLabelsSettings { get; }
    }

    public class ColorimetricsSettings
    {
        public string SampleType { get; set; }

        /// <summary>
        /// Must be a GUID string in the JSON, and a missing one reads as Guid.Empty.
        /// </summary>
        public Guid ReplicateGroupId { get; set; }

        public string CurveType { get; set; }

        public double StandardConcentration { get; set; }

        public bool IsReCollectStandard { get; set; }

        public bool IsStandard { get; set; }

        public int CurrentLoadStandardId { get; set; }
    }

    public interface IColorimetricsQuantificationRequestCommand : IQuantificationRequestCommand
    {
        ColorimetricsSettings ColorimetricsSettings { get; }
    }

    /// <summary>
    /// Stands apart from IQuantificationRequestCommand, so it has no MeasurementTO. It carries its
    /// data as two lists of doubles instead.
    /// </summary>
    public interface IColorimetricsInitialStandardsRequestCommand
    {
        Guid CorrelationId { get; }

        string SampleType { get; }

        string StandardGroupId { get; }

        string CurveType { get; }

        List<double> Absourbances { get; }

        List<double> Concentrations { get; }
    }
}
