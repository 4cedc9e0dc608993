/*
 * Declares only public string constants, grouped by form: dotted three-part keys, identifier keys,
 * short lowercase keys, and nucleic-acid type labels. Nothing is computed; each value is used
 * exactly as written, so changing a string changes every comparison made against it.
 */
namespace Pegasus.Backend.Engines.AnalysisEngine
{
    public class NameConstants
    {
        public const string Quant = "quant";
        public const string NucleicAcid = "Nucleic Acid";
        public const string ProteinA280 = "Protein A280";
        public const string PurityA260A230 = "260/230";
        public const string PurityA260A280 = "260/280";
        /// <summary>
        /// Most dotted keys below pair a PcModeMeasureSample key with a PcModeBlank key sharing the
        /// rest of the path; the WIBPotentialBadBlank pair also differs in its middle segment.
        /// </summary>
        public const string SampleSpectrum = "PcModeMeasureSample.MeasureSample.Sample";
        public const string WibPotentialBadBlank = "PcModeMeasureSample.MeasureSample.WIBPotentialBadBlank";
        public const string WibPotentialBadBlankOrigin = "PcModeBlank.PcModeBlank.WIBPotentialBadBlank";
        public const string ImageAnalysisCompletionCode = "PcModeMeasureSample.ImageAnalysis.CompletionCode";
        public const string BlankImageAnalysisCompletionCode = "PcModeBlank.ImageAnalysis.CompletionCode";
        public const string StartMeasurementType = "PcModeMeasureSample.start.MeasurementType";
        public const string BlankStartMeasurementType = "PcModeBlank.start.MeasurementType";
        public const string ImageAnalysisLightScatterFactor = "PcModeMeasureSample.ImageAnalysis.LightScatterFactor";
        public const string BlankImageAnalysisLightScatterFactor = "PcModeBlank.ImageAnalysis.LightScatterFactor";
        public const string ImageAnalysisBubblenessFactor = "PcModeMeasureSample.ImageAnalysis.BubblenessFactor";
        public const string BlankImageAnalysisBubblenessFactor = "PcModeBlank.ImageAnalysis.BubblenessFactor";

        /// <summary>
        /// Identifier keys in mixed case, unlike the lowercase keys that follow.
        /// </summary>
        public const string ReplicateGroupId = "ReplicateGroupID";
        public const string MeasurementId = "MeasurementIDGUID";

        public const string SampleType = "sampletype";
        public const string ExtinctionCoefficient = "extcoef";
        public const string E1000 = "e1000";
        public const string Mw = "mw";
        public const string SearchableAppName = "searchableappname";
        public const string DsDna = "dsDNA";
        public const string Rna = "RNA";
        public const string SsDna = "ssDNA";
        public const string CustomNucleic = "CustomNucleic";
    }
}
