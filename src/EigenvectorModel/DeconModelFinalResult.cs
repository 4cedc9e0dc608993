/*
 * Holds one deconvolution outcome: whether to show it, the corrected absorbance and concentration
 * or an error text, the contaminant absorbance, and their area vectors.
 */
using DataVectorInterfaces;

namespace Pegasus.Backend.Engines.AnalysisEngine.EigenvectorModel
{
    public class DeconModelFinalResult
    {
        #region variables

        public bool ShowFlag { get; set; }

        public double Absorbance { get; set; }

        public double CorrectedCon { get; set; }

        public string CorrectedErrorText { get; set; }

        public double ContaminantAbsorbance { get; set; }
        public IDataVector Vector;
        public IDataVector ContaminantVector;

        #endregion variables
    }
}
