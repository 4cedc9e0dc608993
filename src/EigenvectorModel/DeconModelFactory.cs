/*
 * Hands out eigenvector model interpreters for the four DNA and RNA model types, loading each .evm
 * file on first request and caching it in a static field. Later requests return the same instance,
 * so every caller shares its state.
 */
using System;
using System.IO;
using System.Reflection;
using Pegasus.Backend.ThirdParty.EigenvectorModel;

namespace Pegasus.Backend.Engines.AnalysisEngine.EigenvectorModel
{
    public class DeconModelFactory
    {
        #region ModelFile

        private const string DnaHighFileName = "DNA_High.evm";
        private const string DnaLowFileName = "DNA_Low.evm";
        private const string RnaHighFileName = "RNA_High.evm";
        private const string RnaLowFileName = "RNA_Low.evm";
        private static ModelInterpreter DnaHighModelInterpreter;
        private static ModelInterpreter DnaLowModelInterpreter;
        private static ModelInterpreter RnaHighModelInterpreter;
        private static ModelInterpreter RnaLowModelInterpreter;

        #endregion

        #region Load Model file

        /// <summary>
        ///     Gets the model interpreter.
        /// </summary>
        /// <param name="eigenModelType">Type of the eigen model.</param>
        public static ModelInterpreter GetModelInterpreter(DeconModelType eigenModelType)
        {
            switch (eigenModelType)
            {
                case DeconModelType.DnaHigh:
                    // A null field means not yet loaded or a failed load, so a failed file is
                    // tried again on each request.
                    if (DnaHighModelInterpreter == null)
                        DnaHighModelInterpreter = LoadModelInterpreter(DnaHighFileName);
                    return DnaHighModelInterpreter;
                case DeconModelType.DnaLow:
                    if (DnaLowModelInterpreter == null)
                        DnaLowModelInterpreter = LoadModelInterpreter(DnaLowFileName);
                    return DnaLowModelInterpreter;
                case DeconModelType.RnaHigh:
                    if (RnaHighModelInterpreter == null)
                        RnaHighModelInterpreter = LoadModelInterpreter(RnaHighFileName);
                    return RnaHighModelInterpreter;
                case DeconModelType.RnaLow:
                    if (RnaLowModelInterpreter == null)
                        RnaLowModelInterpreter = LoadModelInterpreter(RnaLowFileName);
                    return RnaLowModelInterpreter;
                // Unknown model types return null, as a failed load does, so callers cannot tell
                // the two apart.
                default:
                    return null;
            }
        }

        private static ModelInterpreter LoadModelInterpreter(string fileName)
        {
            try
            {
                // Model files are looked up under DeconModel/Data next to the executing assembly.
                return new ModelInterpreter(Path.Combine(
                    Path.GetDirectoryName(Assembly
                        .GetExecutingAssembly().Location), "DeconModel", "Data", fileName));
            }
            catch (Exception ex)
            {
                // Load errors are only written to the console and become a null interpreter.
                Console.WriteLine(ex);
                return null;
            }
        }

        #endregion
    }
}
