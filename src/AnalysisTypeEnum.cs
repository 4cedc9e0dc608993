/*
 * Lists the kinds of analysis the engine tells apart, from a blank reading through nucleic acid,
 * protein and custom quantitation.
 */
namespace Pegasus.Backend.Engines.AnalysisEngine
{
    public enum AnalysisTypeEnum
    {
        Blank,
        NucleicAcid,
        MicroArray,
        UVVis,
        CellCultures,
        A280,
        ProteinsLabels,
        ProteinBCA,
        ProteinBradford,
        ProteinLowry,
        ProteinPierce,
        A205, 
        CustomQuant,
        DiagnosticsPV,
        ChemometricQuant
    }
}
