namespace Pegasus.Backend.Engines.AnalysisEngine.EigenvectorModel
{
    /// <summary>
    /// Per-model output: the prediction (yhat) and the T2 and Q statistics read back from the
    /// interpreter.
    /// </summary>
    public class DeconModelResult
    {
        #region variables

        /// <summary>
        ///     Yhat Value
        /// </summary>
        public double YhatValue { get; set; }

        /// <summary>
        ///     T2 Value
        /// </summary>
        public double T2Value { get; set; }

        /// <summary>
        ///     <b>Q</b> Value
        /// </summary>
        public double QValue { get; set; }

        #endregion variables
    }
}
