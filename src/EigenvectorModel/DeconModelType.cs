/*
 * Names the deconvolution model variants: high and low, for DNA and RNA.
 */
namespace Pegasus.Backend.Engines.AnalysisEngine.EigenvectorModel
{
    public enum DeconModelType
    {
        DnaHigh,
        DnaLow,
        RnaHigh,
        RnaLow
    }
}
