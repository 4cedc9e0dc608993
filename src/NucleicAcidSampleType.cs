/*
 * Lists the nucleic acid sample types, including oligo calculation and custom variants.
 */
namespace Pegasus.Backend.Engines.AnalysisEngine
{
    public enum NucleicAcidSampleType
    {
        DNA50,
        RNA40,
        OligoCalc,
        OligoCalcDNA,
        OligoCalcRNA,
        Custom,
    }
}
