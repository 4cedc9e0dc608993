/*
 * Classifies a purity ratio as below, within, or above its limits.
 */
namespace Pegasus.Backend.Engines.AnalysisEngine
{
    public enum PurityRatioStatus
    {
        BelowLimit,
        InRange,
        AboveLimit
    }
}
