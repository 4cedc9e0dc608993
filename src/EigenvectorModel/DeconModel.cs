/*
 * Runs two eigenvector regression models, DNA high and RNA high, on a UV spectrum to split the
 * value at 260 into DNA and RNA parts, then decides whether a corrected concentration can be shown
 * for a dsDNA or RNA app. LoadModelAndPredict drives the flow: it fills DeconHelper.logModel,
 * records the validation flags, picks the result through AreResultsToShowFlag, builds area vectors
 * from the dependent-factor table, and calls DeconHelper.WriteResultsToFile on every path past the
 * empty-spectrum check. The single instance loads the factor table and ModelConfig once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DataVectorInterfaces;
using DataVectorOperations;
using NServiceKit.Text;
using Pegasus.Backend.ThirdParty.EigenvectorModel;
using Pegasus.Common.Constants;
using Pegasus.Common.Utilities;

namespace Pegasus.Backend.Engines.AnalysisEngine.EigenvectorModel
{
    public class DeconModel
    {
        private static DeconModel _instance;
        /// <summary>
        /// Static, so it holds the app type of the most recent LoadModelAndPredict call.
        /// </summary>
        private static bool _isdsDna;
        private static Dictionary<double, double> _dicDependentFactors = new Dictionary<double, double>();
        /// <summary>
        /// Runs once, on the first Instance access, so the dependent factors and ModelConfig values
        /// are read a single time and reused by every later prediction.
        /// </summary>
        private DeconModel()
        {
            _dicDependentFactors = DeconHelper.LoadDependentFactors();
            ModelConfig.LoadModelConfig();
        }

        /// <summary>
        ///     A singleton instance of the <see cref="DeconModel" /> class.
        /// </summary>
        public static DeconModel Instance => _instance ?? (_instance = new DeconModel());

        #region Load Model and Calculate values

        /// <summary>
        ///     Load the Model and Predict
        /// </summary>
        public DeconModelFinalResult LoadModelAndPredict(string sampleName, string uid, string searchableAppName,
            string sampleSpectrum, bool contaminantsAbsorbanceIsValid, double contaminantsAbsorbance)
        {
            var ret = new DeconModelFinalResult {ShowFlag = false};
            try
            {
                // A null or empty spectrum returns null rather than a result with ShowFlag false,
                // so callers meet both outcomes.
                if (string.IsNullOrEmpty(sampleSpectrum))
                    return null;

                var uvSpectrum = sampleSpectrum.DeserializeDVFromString();

                var baseline = uvSpectrum.GetBaseLineValue();
                VectorTools.ExtractElement(uvSpectrum, 260, out var a260Abs);
                var dnaHighInterpreter = DeconModelFactory.GetModelInterpreter(DeconModelType.DnaHigh);
                var dnaHighResult = AnalyzeSpecificModel(uvSpectrum, dnaHighInterpreter);

                var rnaHighInterpreter = DeconModelFactory.GetModelInterpreter(DeconModelType.RnaHigh);
                var rnaHighResult = AnalyzeSpecificModel(uvSpectrum, rnaHighInterpreter);

                var dnaHighYvalue = dnaHighResult.YhatValue;
                var rnaHighYvalue = rnaHighResult.YhatValue;

                // Each purity is a model's predicted share of the measured value. Example: a260Abs
                // 2.0, DNA yhat 1.6 and RNA yhat 0.4 give DNA purity 0.8, RNA purity 0.2, and a260
                // 1.6, the absorbance left once the RNA part is removed.
                var dnaHighpurity = dnaHighYvalue / a260Abs;
                var rnaHighpurity = rnaHighYvalue / a260Abs;
                var a260 = a260Abs - rnaHighYvalue;
                var a260Predicted = dnaHighResult.YhatValue + rnaHighResult.YhatValue;

                // The IsDNAApp assignment also sets the static _isdsDna, which the two flag
                // methods called next read, so they must run after this.
                DeconHelper.logModel = new DeconLogModel
                {
                    SampleName = sampleName,
                    UID = uid,
                    ApplicationName = searchableAppName,
                    A260Abs = a260Abs.ToString(CultureInfo.InvariantCulture),
                    Baseline = baseline,
                    DNAYhatValue = dnaHighResult.YhatValue.ToString(CultureInfo.InvariantCulture),
                    RNAYhatValue = rnaHighResult.YhatValue.ToString(CultureInfo.InvariantCulture),
                    A260Predicted = a260Predicted.ToString(CultureInfo.InvariantCulture),
                    DnaHighEigenResults = dnaHighResult,
                    RnaHighEigenResults = rnaHighResult,
                    DNAPurity = dnaHighpurity,
                    RNAPurity = rnaHighpurity,
                    IsDNAApp =
                        _isdsDna = searchableAppName.EqualsWithUpperInvariant("dsDNA"),
                    IsRNAApp = searchableAppName.EqualsWithUpperInvariant("RNA")
                };

                WriteValidationResultsToLog(searchableAppName, a260Abs, dnaHighpurity, rnaHighpurity);
                var conErrorText = string.Empty;
                var showResults =
                    AreResultsToShowFlag(a260Abs, dnaHighpurity, rnaHighpurity, ref conErrorText);
                // Continuing the example with default thresholds and the 1 to 20 range, no purity
                // flag is set, so a dsDNA app shows results.
                if (searchableAppName.EqualsWithUpperInvariant("dsDNA") & showResults)
                {
                    ret.ShowFlag = true;

                    // An error text means one component is near 100%, so no corrected value or
                    // vector is given.
                    if (!string.IsNullOrEmpty(conErrorText))
                    {
                        ret.CorrectedErrorText = conErrorText;
                        ret.Vector = null;
                    }
                    else if (contaminantsAbsorbanceIsValid)
                    {
                        // Example: a260 1.6 minus a contaminant absorbance of 0.1 gives 1.5, and
                        // the default DNAFactor 50 turns that into 75.
                        ret.Absorbance = a260 - contaminantsAbsorbance;
                        ret.CorrectedCon = ret.Absorbance * ModelConfig.DNAFactor;
                        ret.Vector = GenerateDataVectors(ret.Absorbance);
                    }
                    else ret.Vector = null;

                    // For dsDNA the RNA prediction is the contaminant; the RNA branch below swaps
                    // the roles and uses a260 instead.
                    ret.ContaminantAbsorbance = rnaHighYvalue;
                    ret.ContaminantVector = GenerateDataVectors(ret.ContaminantAbsorbance);

                    DeconHelper.WriteResultsToFile();

                    return ret;
                }

                if (searchableAppName.EqualsWithUpperInvariant("RNA") & showResults)
                {
                    ret.ShowFlag = true;

                    if (!string.IsNullOrEmpty(conErrorText))
                    {
                        ret.CorrectedErrorText = conErrorText;
                        ret.Vector = null;
                    }
                    else if (contaminantsAbsorbanceIsValid)
                    {
                        // Here the RNA prediction is the corrected absorbance, scaled by
                        // RNAFactor, which defaults to 40.
                        ret.Absorbance = rnaHighYvalue - contaminantsAbsorbance;
                        ret.CorrectedCon = ret.Absorbance * ModelConfig.RNAFactor;
                        ret.Vector = GenerateDataVectors(ret.Absorbance);
                    }
                    else ret.Vector = null;

                    ret.ContaminantAbsorbance = a260;
                    ret.ContaminantVector = GenerateDataVectors(ret.ContaminantAbsorbance);

                    DeconHelper.WriteResultsToFile();

                    return ret;
                }

                // Other apps, or results failing the flag test, return with ShowFlag false and no
                // vectors.
                ret.ShowFlag = false;
                DeconHelper.WriteResultsToFile();

                return ret;
            }
            catch (Exception)
            {
                // Any exception, such as a null model interpreter or a failed parse, still writes
                // the log and returns ShowFlag false.
                ret.ShowFlag = false;
                DeconHelper.WriteResultsToFile();

                return ret;
            }
        }

        /// <summary>
        /// Recomputes the same flags as AreResultsToShowFlag but only stores them on
        /// DeconHelper.logModel, which must already be assigned.
        /// </summary>
        private void WriteValidationResultsToLog(string app, double a260Abs, double dnaHighpurity, double rnaHighpurity)
        {
            var isRNAApp = app.EqualsWithUpperInvariant("RNA");
            var isDSDNAApp = app.EqualsWithUpperInvariant("dsDNA");

            var dna100 = rnaHighpurity < ModelConfig.Purity_RNA_Lower_Threshold &
                         dnaHighpurity > ModelConfig.Purity_DNA_Upper_Threshold;
            var rna100 = dnaHighpurity < ModelConfig.Purity_DNA_Lower_Threshold &
                         rnaHighpurity > ModelConfig.Purity_RNA_Upper_Threshold;
            var islowDNA = dnaHighpurity < ModelConfig.LowDna;
            var islowRNA = rnaHighpurity < ModelConfig.LowRna;
            var A260InRange = ModelConfig.AbsLowValue <= a260Abs && a260Abs <= ModelConfig.AbsHighValue;
            var showConcValue = !dna100 & !rna100 & !islowRNA & !islowDNA;
            var showConcErrorText = false;
            if (_isdsDna)
                showConcErrorText = rna100;
            else
                showConcErrorText = dna100;
            var showResults = (showConcValue | showConcErrorText) & A260InRange;

            DeconHelper.logModel.IsDNAApp = isDSDNAApp;
            DeconHelper.logModel.IsRNAApp = isRNAApp;
            DeconHelper.logModel.IslowDna = islowDNA;
            DeconHelper.logModel.IslowRna = islowRNA;
            DeconHelper.logModel.Dna100 = dna100;
            DeconHelper.logModel.Rna100 = rna100;
            DeconHelper.logModel.A260InRange = A260InRange;
            DeconHelper.logModel.ShowConcValue = showConcValue;
            DeconHelper.logModel.ShowConcErrorText = showConcErrorText;
            DeconHelper.logModel.ShowFlag = showResults;
        }

        private bool AreResultsToShowFlag(double a260Abs, double dnaHighpurity, double rnaHighpurity,
            ref string conErrorText)
        {
            // dna100 means almost pure DNA: with defaults, RNA purity under 0.1 and DNA purity
            // over 0.9; rna100 is the mirror case.
            var dna100 = rnaHighpurity < ModelConfig.Purity_RNA_Lower_Threshold &
                         dnaHighpurity > ModelConfig.Purity_DNA_Upper_Threshold;
            var rna100 = dnaHighpurity < ModelConfig.Purity_DNA_Lower_Threshold &
                         rnaHighpurity > ModelConfig.Purity_RNA_Upper_Threshold;
            var islowDNA = dnaHighpurity < ModelConfig.LowDna;
            var islowRNA = rnaHighpurity < ModelConfig.LowRna;
            var A260InRange = ModelConfig.AbsLowValue <= a260Abs && a260Abs <= ModelConfig.AbsHighValue;

            // Values show only when no purity flag is set. For a dsDNA app an almost-pure-RNA
            // sample shows an error text instead; for any other app an almost-pure-DNA sample
            // does. Both also need a260Abs within AbsLowValue to AbsHighValue, inclusive.
            var showConcValue = !dna100 & !rna100 & !islowRNA & !islowDNA;
            var showConcErrorText = false;

            if (_isdsDna)
                showConcErrorText = rna100;
            else
                showConcErrorText = dna100;

            var showResults = (showConcValue | showConcErrorText) & A260InRange;

            // The text is set even when showResults is false: a dsDNA app with dna100 has both
            // show flags false, so the caller ignores the text. dna100 is checked first, so its
            // text wins if both flags were set.
            if (dna100)
            {
                conErrorText = "LessThan20PercentRNA";

                return showResults;
            }

            if (rna100) conErrorText = "LessThan20PercentDNA";

            return showResults;
        }

        /// <summary>
        ///     Analyzes the provided model interpreter.
        /// </summary>
        /// <param name="uvSpectrum">The uv spectrum.</param>
        /// <param name="modelInterpreter">The model interpreter.</param>
        /// <returns></returns>
        private DeconModelResult AnalyzeSpecificModel(IDataVector uvSpectrum, ModelInterpreter modelInterpreter)
        {
            var ret = new DeconModelResult();
            IVectorAxis abscissaVector = null, ordinateVector = null;
            // Only the ordinate values feed the model; a null ordinate leaves data empty, giving
            // an all-zero input row.
            VectorTools.GetXYPairs(ref uvSpectrum, ref abscissaVector, ref ordinateVector);

            var data = new double[0];
            if (ordinateVector != null) ordinateVector.GetData(ref data);
            // The input is truncated to the model's expected size. A shorter spectrum is left
            // zero-padded in the matrix, which Matrix initialises to zero.
            var size = Math.Min(modelInterpreter.inputDataSize, data.Length);
            var inputMatrix = new Matrix(1, modelInterpreter.inputDataSize);
            for (var index = 0; index < size; index++) inputMatrix[0, index] = data[index];

            // Interpreters are cached and shared by DeconModelFactory, so the input is set, apply
            // is run and the results are read in this order before the next call overwrites them.
            modelInterpreter.inputdata = inputMatrix;
            //Get the yhat, T2 and Q values.
            modelInterpreter.apply();
            ret.YhatValue = modelInterpreter.results.getVar("yhat")[0, 0];
            ret.T2Value = modelInterpreter.results.getVar("T2")[0, 0];
            ret.QValue = modelInterpreter.results.getVar("Q")[0, 0];

            return ret;
        }

        /// <summary>
        ///     Generates the data vectors.
        /// </summary>
        /// <param name="yhat">Yhat.</param>
        private IDataVector GenerateDataVectors(double yhat)
        {
            // Keys are x positions and values the dependent factors. Each area is 50 × yhat /
            // factor; yhat 1.5 with a factor 0.02 gives 3750. A zero factor gives area 0 instead
            // of dividing, and an empty table makes Min throw.
            var indexes = _dicDependentFactors.Keys.ToList();
            var areas = new List<double>();
            foreach (var key in indexes)
            {
                var absorption = _dicDependentFactors[key];
                var area = 0.0;
                if (Math.Abs(absorption) > 0)
                    area = 50 * yhat / absorption;
                areas.Add(area);
            }

            return DataAnalysisHelper.CreateRegularDataVector("AreaData", indexes.ToArray(), areas.ToArray(),
                indexes.Min(), indexes.Max(), AxisTypes.Arbitrary, AxisTypes.Custom);
        }

        #endregion Load Model and Calculate values
    }
}
