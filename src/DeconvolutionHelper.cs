/*
 * Turns quant method predictions into result dictionaries for nucleic acid and protein
 * deconvolution. DeconvolutionModel reads a quant method file from a QuantMethods folder beside
 * the executing assembly and runs its prediction on a data vector, throwing with the collected
 * messages if either step fails. The Transfer methods take such parameters and first OR the
 * pass/fail answers into a relevance bit mask. They then copy only answers whose
 * DeconvolutionUtils mapping shares a bit with that mask. The bit flags are declared in both
 * static classes and must stay equal.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Pegasus.Common.Utilities;
using DataVectorInterfaces;
using Quant;
using QuantFileFormat;
using QuantInterfaces;

namespace Pegasus.Backend.Engines.AnalysisEngine
{

    public static class DeconvolutionExtensions
    {
        #region private members
        /// <summary>
        /// These are the answer names that carry pass/fail outcomes. They are compared exactly, so
        /// they must match the method's spelling and case.
        /// </summary>
        private const string NaPassFail = "NA Pass if Correction";
        private const string GuHClPassFail = "GuHCl Pass if found";
        private const string GuScnPassFail = "GuSCN Pass if found";
        private const string ProteinPassFail = "Prot Pass if Correction";

        private const int KeyGuHClDataVector = 601;
        private const int KeyGuScnDataVector = 602;
        private const int KeyGuNucleicAcidDataVector = 603;
        private const int KeyGuProteinDataVector = 604;
        private const int KeyGuPhenolDataVector = 605;

        /// <summary>
        /// Single-bit flags that are ORed into the relevance mask. Each mapping's Relevancy is
        /// tested against the mask with a bitwise AND.
        /// </summary>
        private const int UseGuHCl = 1;
        private const int UseGuScn = 2;
        private const int UseProtein = 4;
        private const int UsePhenol = 8;
        private const int UseNucleicAcid = 16;
        private const int Use260280 = 32;
        private const int Use260230 = 64;
        private const int UseNa = 128;
        #endregion

        #region extension methods


        /// <summary>
        /// Classifies the "260/230" entry against the inclusive range 1.8 to 3.0. A missing key
        /// gives 0.0 and so BelowLimit, 2.0 and 3.0 give InRange, and 3.01 gives AboveLimit. A NaN
        /// value fails both comparisons and lands in InRange.
        /// </summary>
        public static PurityRatioStatus GetA260A230PurityRatioStatus(this Dictionary<string, object> quantResults)
        {
            var value = quantResults.GetDoubleValueByKeyName("260/230", 0.0);
            const double lower = 1.8;
            const double upper = 3.0;
            if (value < lower)
            {
                return PurityRatioStatus.BelowLimit;
            }
            if (!(value > upper))
            {
                return PurityRatioStatus.InRange;
            }
            return PurityRatioStatus.AboveLimit;
        }


        /// <summary>
        /// Same classification as the 260/230 check, but on the "260/280" entry with inclusive
        /// limits from the caller. With limits 1.8 and 2.2, a value of 2.2 is InRange and 2.25 is
        /// AboveLimit.
        /// </summary>
        public static PurityRatioStatus GetA260A280PurityRatioStatus(this Dictionary<string, object> quantResults, double ratioMin,
            double ratioMax)
        {
            var value = quantResults.GetDoubleValueByKeyName("260/280", 0.0);
            if (value < ratioMin)
            {
                return PurityRatioStatus.BelowLimit;
            }
            if (!(value > ratioMax))
            {
                return PurityRatioStatus.InRange;
            }
            return PurityRatioStatus.AboveLimit;
        }








        /// <summary>
        /// Returns Guid.Empty when the dictionary or key is null or empty, the key is missing, or
        /// its value is empty. A present but malformed value makes the Guid constructor throw
        /// FormatException.
        /// </summary>
        public static Guid GetGuidByKeyName(this Dictionary<string, string> inputArgs, string keyName)
        {
            var guid = System.Guid.Empty;
            if (inputArgs != null && !string.IsNullOrEmpty(keyName) && inputArgs.ContainsKey(keyName))
            {
                var id = inputArgs[keyName];
                if (!string.IsNullOrEmpty(id))
                {
                    guid = new Guid(id);
                }
            }
            return guid;
        }

        /// <summary>
        /// Looks for the keyword as a case-insensitive substring of each key, in the dictionary's
        /// enumeration order, and parses the first match whose value is not empty. Matches with
        /// empty values are passed over. For example, keyword "method" matches a key
        /// "QuantMethodId".
        /// </summary>
        public static Guid GetGuidByKeywordInKeyName(this Dictionary<string, string> inputArgs, string keyword)
        {
            var guid = Guid.Empty;
            if (inputArgs != null && !string.IsNullOrEmpty(keyword))
            {
                foreach (var kvp in inputArgs)
                {
                    if (kvp.Key.ToUpperInvariant().Contains(keyword.ToUpperInvariant()))
                    {
                        var id = kvp.Value;
                        if (!string.IsNullOrEmpty(id))
                        {
                            guid = new Guid(id);
                            break;
                        }
                    }
                }
            }
            return guid;
        }

        /// <summary>
        /// Returns string.Empty when the key is missing, but a stored null comes back as null.
        /// </summary>
        public static string GetStringValueByKeyName(this Dictionary<string, string> inputArgs, string keyName)
        {
            var value = string.Empty;
            if (inputArgs != null && !string.IsNullOrEmpty(keyName) && inputArgs.ContainsKey(keyName))
            {
                value = inputArgs[keyName];
            }
            return value;
        }

        /// <summary>
        /// The default applies only when the key is missing. If the key is present but its text
        /// does not parse, TryParse sets the out value to 0, so the result is 0.0 rather than the
        /// default. NumberStyles.Any with the invariant culture accepts thousands separators and
        /// exponents, so "1,234.5" gives 1234.5.
        /// </summary>
        public static double GetDoubleValueByKeyName(this Dictionary<string, string> inputArgs, string keyName, double defaultValue = 1.0)
        {
            var value = defaultValue;
            if (inputArgs != null && !string.IsNullOrEmpty(keyName) && inputArgs.ContainsKey(keyName))
            {
                double.TryParse(inputArgs[keyName], System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out value);
            }
            return value;
        }


        /// <summary>
        /// Returns true if any key contains keyName as a substring, comparing upper-invariant
        /// forms, so "ratio" matches "260/280 RATIO". A null dictionary or keyName throws.
        /// </summary>
        public static bool ContainsKeyWithUpperInvariant(this Dictionary<string, object> inputArgs, string keyName)
        {
            bool contains = false;

            foreach (var kvp in inputArgs)
            {
                if (kvp.Key.ToUpperInvariant().Contains(keyName.ToUpperInvariant()))
                {
                    contains = true;
                    break;
                }
            }
            return contains;
        }

        /// <summary>
        /// Parses the value's ToString text under the same rules as the string overload. A missing
        /// key gives the default, unparseable text gives 0.0, and a stored null throws on ToString.
        /// </summary>
        public static double GetDoubleValueByKeyName(this Dictionary<string, object> inputArgs, string keyName, double defaultValue = 1.0)
        {
            var value = defaultValue;
            if (inputArgs != null && !string.IsNullOrEmpty(keyName) && inputArgs.ContainsKey(keyName))
            {
                double.TryParse(inputArgs[keyName].ToString(), System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out value);
            }
            return value;
        }

        public static string GetStringValueByKeyName(this Dictionary<string, object> inputArgs, string keyName)
        {
            var value = string.Empty;
            if (inputArgs != null && !string.IsNullOrEmpty(keyName) && inputArgs.ContainsKey(keyName))
            {
                value = inputArgs[keyName].ToString();
            }
            return value;
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any case, with surrounding whitespace. Any
        /// other text yields false, not defaultValue, which applies only to a missing key.
        /// </summary>
        public static bool GetBooleanValueByKeyName(this Dictionary<string, object> inputArgs, string keyName, bool defaultValue = false)
        {
            var value = defaultValue;
            if (inputArgs != null && !string.IsNullOrEmpty(keyName) && inputArgs.ContainsKey(keyName))
            {
                bool.TryParse(inputArgs[keyName].ToString(), out value);
            }
            return value;
        }

        /// <summary>
        /// Returns the stored object as it is, or null when the key is missing. Callers cannot tell
        /// a stored null from a missing key.
        /// </summary>
        public static object GetValueByKeyName(this Dictionary<string, object> inputArgs, string keyName)
        {
            object value = null;
            if (inputArgs != null && !string.IsNullOrEmpty(keyName) && inputArgs.ContainsKey(keyName))
            {
                value = inputArgs[keyName];
            }
            return value;
        }

        #endregion

        #region public methods


        /// <summary>
        /// Returns a multiplier for protein concentrations based on the "sampletype" entry. For the
        /// built-in types and OtherProteinE1 the result is 10 divided by the coefficient. Abs gives
        /// 1.0, Bsa about 1.4925, LgG about 0.7299 and Lysozyme about 0.3788, and a missing or
        /// unknown type uses 10 and gives 1.0.
        /// </summary>
        public static double GetProteinFactor(this Dictionary<string, string> args)
        {
            const double abs = 10.0;
            const double bsa = 6.7;
            const double lgG = 13.7;
            const double lysozyme = 26.4;
            // These inputs default to 1.0 when missing, so each scaled product defaults to 1000.
            // The E1% coefficient is taken as it is, like the built-in ones.
            var otherProteinEmw = args.GetDoubleValueByKeyName("e1000") * 1000.0;
            var otherProteinE1 = args.GetDoubleValueByKeyName("extcoef");
            var otherProteinMw = args.GetDoubleValueByKeyName("mw") * 1000.0;

            var proteinType = args.GetStringValueByKeyName("sampletype");

            var factor = 10.0;
            switch (proteinType)
            {
                case "Abs":
                    factor = abs;
                    break;
                case "Bsa":
                    factor = bsa;
                    break;
                case "LgG":
                    factor = lgG;
                    break;
                case "Lysozyme":
                    factor = lysozyme;
                    break;
                case "OtherProteinEmw":
                    factor = otherProteinEmw;
                    break;
                case "OtherProteinE1":
                    factor = otherProteinE1;
                    break;
            }

            // For OtherProteinEmw the two 1000 scalings cancel, and after the final multiply by 10
            // the result is mw divided by e1000. With e1000 = 50 and mw = 100, factor is 50000,
            // otherProteinMw is 100000, 1 / (0.5 * 10) = 0.2, and 0.2 * 10 = 2.0. A zero
            // coefficient makes the double division yield infinity.
            var proteinFactor = (proteinType == "OtherProteinEmw")
                ? 1 / (factor / otherProteinMw * 10)
                : 1 / factor;

            return proteinFactor * 10;
        }

        /// <summary>
        /// Returns 0 and leaves results untouched unless the parameters are a UVQuantParamObject.
        /// The answer list is walked twice because the mask must be complete before any value is
        /// filtered, and a pass/fail answer may come after the values it enables.
        /// </summary>
        public static int TransferNucleicAcidQuantAnswersToResults(this IQuantParameters quantParameters, IDictionary<string, object> results)
        {
            var relevance = 0;
            if (quantParameters == null)
            {
                return relevance;
            }
            var quantMethodObject = quantParameters as UVQuantParamObject;
            if (quantMethodObject == null)
            {
                return relevance;
            }
            foreach (var answer in quantMethodObject.QuantGeneral.AnswerList)
            {
                // Each passing outcome enables a set of bits, and only the exact text "Pass"
                // counts. NA passing gives protein, phenol, nucleic acid and both ratios
                // (4|8|16|32|64 = 124). GuHCl passing gives 16|32|64|1 = 113, and GuSCN passing
                // gives 16|32|64|2 = 114.
                switch (answer.NameStr)
                {
                    case NaPassFail:
                        if (answer.UntransPassFailStr == "Pass")
                        {
                            relevance |= UseProtein | UsePhenol | UseNucleicAcid | Use260280 | Use260230;
                        }
                        break;
                    case GuHClPassFail:
                        if (answer.UntransPassFailStr == "Pass")
                        {
                            relevance |= UseNucleicAcid | Use260280 | Use260230 | UseGuHCl;
                        }
                        break;
                    case GuScnPassFail:
                        if (answer.UntransPassFailStr == "Pass")
                        {
                            relevance |= UseNucleicAcid | Use260280 | Use260230 | UseGuScn;
                        }
                        break;
                }
            }
            var mapInfo = DeconvolutionUtils.GetNucleicAcidQuantInfoMap();
            foreach (var answer in quantMethodObject.QuantGeneral.AnswerList)
            {
                if (mapInfo.TryGetValue(answer.NameStr, out QuantMappingInfo quantMapInfo))
                {
                    // An answer is copied only if its mapping shares a bit with the mask and its
                    // result is not a zero result. With only GuHCl passing, the Guanidine SCN and
                    // protein values are skipped. Add throws if results already holds the key.
                    if ((quantMapInfo.Relevancy & relevance) != 0 && !answer.ResultStr.IsZeroResult())
                    {
                        results.Add(quantMapInfo.ConcentrationName, answer.ResultStr);
                        if (quantMapInfo.UncertaintyName != null)
                            results.Add(quantMapInfo.UncertaintyName, answer.UncertaintyStr);
                    }
                }
            }
            // The mask is returned as well, and it is 0 when no outcome passed.
            return relevance;
        }

        /// <summary>
        /// Works like the nucleic acid transfer but uses the protein map and scales the protein
        /// concentration by proteinFactor.
        /// </summary>
        public static int TransferProteinQuantAnswersToResults(this IQuantParameters quantParameters, IDictionary<string, object> results, double proteinFactor)
        {
            var relevance = 0;
            if (quantParameters == null)
            {
                return relevance;
            }
            var quantMethodObject = quantParameters as UVQuantParamObject;
            if (quantMethodObject == null)
            {
                return relevance;
            }

            foreach (var answer in quantMethodObject.QuantGeneral.AnswerList)
            {
                switch (answer.NameStr)
                {
                    // Protein passing gives 16|8|4|32 = 60, GuHCl gives 4|32|1 = 37 and GuSCN
                    // gives 4|32|2 = 38. No 260/230 bit is ever set, and the protein map has no
                    // 260/230 entry.
                    case ProteinPassFail:
                        if (answer.UntransPassFailStr == "Pass")
                        {
                            relevance |= UseNucleicAcid | UsePhenol | UseProtein | Use260280;
                        }
                        break;
                    case GuHClPassFail:
                        if (answer.UntransPassFailStr == "Pass")
                        {
                            relevance |= UseProtein | Use260280 | UseGuHCl;
                        }
                        break;
                    case GuScnPassFail:
                        if (answer.UntransPassFailStr == "Pass")
                        {
                            relevance |= UseProtein | Use260280 | UseGuScn;
                        }
                        break;
                }
            }

            // Stays 0.0 when the protein bit is off. The protein mapping's Relevancy is that same
            // bit, so the concentration is rescaled only when the bit is set.
            var proteinCorrection = 0.0;
            if ((relevance & UseProtein) != 0)
            {
                proteinCorrection = proteinFactor;
            }

            var mapInfo = DeconvolutionUtils.GetProteinQuantInfoMap();
            foreach (var answer in quantMethodObject.QuantGeneral.AnswerList)
            {
                if (mapInfo.TryGetValue(answer.NameStr, out QuantMappingInfo quantMapInfo))
                {
                    if ((quantMapInfo.Relevancy & relevance) != 0 && !answer.ResultStr.IsZeroResult())
                    {
                        var valueStr = answer.ResultStr;
                        // Parses the concentration text with the invariant culture, multiplies it,
                        // and writes it back with three decimals. For example, "0.5" with the Bsa
                        // factor 10/6.7 becomes "0.746". Text that does not parse becomes 0 and is
                        // stored as "0.000".
                        if (quantMapInfo.ConcentrationName == "ProteinConcentration")
                        {
                            double.TryParse(valueStr, System.Globalization.NumberStyles.Any, 
                                System.Globalization.CultureInfo.InvariantCulture, out var concentration);
                            concentration *= proteinCorrection;
                            valueStr = concentration.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        // Both protein 280 answer names map to ProteinConcentration. If a method
                        // reports both with non-zero results, the second Add throws.
                        results.Add(quantMapInfo.ConcentrationName, valueStr);

                        if (quantMapInfo.UncertaintyName != null)
                            results.Add(quantMapInfo.UncertaintyName, answer.UncertaintyStr);
                    }
                }
            }
            return relevance;
        }

        /// <summary>
        /// True for dsDNA, RNA or Protein A280, as compared by EqualsWithUpperInvariant.
        /// </summary>
        public static bool IsDeconvolutionRequired(this string searchableAppName)
        {
            return searchableAppName.EqualsWithUpperInvariant("dsDNA") ||
                   searchableAppName.EqualsWithUpperInvariant("RNA") ||
                   searchableAppName.EqualsWithUpperInvariant("Protein A280");
        }

        /// <summary>
        /// Uses the same names minus Protein A280, so the purity check applies to the two nucleic
        /// acid names only.
        /// </summary>
        public static bool IsNucleicAcidPurityRequired(this string searchableAppName)
        {
            return searchableAppName.EqualsWithUpperInvariant("dsDNA") ||
                   searchableAppName.EqualsWithUpperInvariant("RNA");
        }

        /// <summary>
        /// Uses the same two names as the purity check, so both methods return the same result for
        /// any input.
        /// </summary>
        public static bool IsDnaRnaIdentityRequired(this string searchableAppName)
        {
            return searchableAppName.EqualsWithUpperInvariant("dsDNA") ||
                   searchableAppName.EqualsWithUpperInvariant("RNA");
        }
        #endregion
    }

    /// <summary>
    /// Instance creates a model on first access and returns that same one afterwards. The public
    /// constructor still allows separate instances.
    /// </summary>
    public class DeconvolutionModel
    {
        private readonly Dictionary<String, IQuantParameters> _quantAnswers;
        private static DeconvolutionModel _instance;

        public static DeconvolutionModel Instance => _instance ?? (_instance = new DeconvolutionModel());

        public DeconvolutionModel()
        {
            _quantAnswers = new Dictionary<string, IQuantParameters>();
        }

        /// <summary>
        /// Builds the path from the executing assembly's folder, then QuantMethods, then the given
        /// file name. Returns null if the folder cannot be determined.
        /// </summary>
        private string GetFullQuantMethodFileName(string methodFilename)
        {
            var executingDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (executingDir != null)
            {
                var quantMethodFilePath = System.IO.Path.Combine(executingDir, "QuantMethods", methodFilename);
                return quantMethodFilePath;
            }
            return null;
        }

        public IQuantParameters LoadQuantMethodAndPredict(string methodFilename, IDataVector dataVector)
        {
            var quantMethod = new TQAnalystMethod();
            var quantParams = quantMethod.ReadTQMethod(GetFullQuantMethodFileName(methodFilename), out var messages);
            // Any message from reading counts as a failure, even if parameters were returned. The
            // exception text starts with the file name, followed by each message prefixed with a
            // tab and ended with a line break.
            if (messages.Count > 0)
            {
                var messageBuilder = new StringBuilder("Failed to load quant method: " + System.IO.Path.GetFileName(methodFilename));
                foreach (var msg in messages)
                {
                    messageBuilder.AppendLine("\t" + msg);
                }
                throw new Exception(messageBuilder.ToString());
            }

            // Predict runs on the loaded parameters and shares the same message list. After it
            // succeeds, those parameters are returned so they can be passed to the Transfer
            // methods.
            if (!quantMethod.Predict(quantParams, dataVector, true, ref messages))
            {
                var messageBuilder = new StringBuilder("Quant deconvolution is failed: ");
                foreach (var msg in messages)
                {
                    messageBuilder.AppendLine("\t" + msg);
                }
                throw new Exception(messageBuilder.ToString());
            }

            return quantParams;
        }

    }

    /// <summary>
    /// Describes where one quant answer goes in the results. Its value is stored under
    /// ConcentrationName and its uncertainty under UncertaintyName, with no uncertainty entry when
    /// that is null. Relevancy is the bit that must be in the mask for either to be copied.
    /// </summary>
    public class QuantMappingInfo
    {
        public readonly string ConcentrationName;
        public readonly string UncertaintyName;
        public readonly int Relevancy;

        public QuantMappingInfo(string concentrationName, string uncertaintyName, int relevancy)
        {
            ConcentrationName = concentrationName;
            UncertaintyName = uncertaintyName;
            Relevancy = relevancy;
        }
    }
    /// <summary>
    /// Builds and caches the answer-name mappings for both deconvolution kinds. The getters and
    /// caches are static, and the instance constructor does nothing.
    /// </summary>
    public class DeconvolutionUtils
    {
        #region private member


        #region Deconvolution Nucleic Acid
        /// <summary>
        /// Answer names as they appear in the quant method's answer list. Dictionary lookups on
        /// them are exact and case-sensitive.
        /// </summary>
        private const string GuHClValue = "Guanidine HCl";
        private const string GuScnValue = "Guanidine SCN";
        private const string ProteinAbsValue260 = "Hgt 260 Protein";
        private const string PhenolAbsValue260 = "Hgt 260 Phenol";
        private const string PureNaAbsValue260 = "Hgt 260 Total NA";
        private const string NaPassFail = "NA Pass if Correction";
        private const string GuHClPassFail = "GuHCl Pass if found";
        private const string GuScnPassFail = "GuSCN Pass if found";
        private const string Ratio260280 = "260 / 280 ratio";
        private const string Ratio260230 = "260 / 230 ratio";

        //Relevancy values
        private const int KeyGuHClDatavector = 601;
        private const int KeyGuScnDatavector = 602;
        private const int KeyGuNucleicAcidDatavector = 603;
        private const int KeyGuProteinDatavector = 604;
        private const int KeyGuPhenolDatavector = 605;

        /// <summary>
        /// These values must equal the flags in DeconvolutionExtensions, because masks built there
        /// are ANDed with the Relevancy values set here.
        /// </summary>
        private const int UseGuHCl = 1;
        private const int UseGuScn = 2;
        private const int UseProtein = 4;
        private const int UsePhenol = 8;
        private const int UseNucleicAcid = 16;
        private const int Use260280 = 32;
        private const int Use260230 = 64;
        private const int UseNa = 128;
        #endregion


        /// <summary>
        /// Built on the first call and cached in a static field, so every caller gets the same
        /// dictionary instance and sees any changes made to it. Seven answer names map here,
        /// including both 260 ratios.
        /// </summary>
        public static Dictionary<string, QuantMappingInfo> GetNucleicAcidQuantInfoMap()
        {
            if (_nucleicAcidQuantInfoMap != null)
            {
                return _nucleicAcidQuantInfoMap;
            }
            _nucleicAcidQuantInfoMap = new Dictionary<string, QuantMappingInfo>()
            {
                {GuHClValue, new QuantMappingInfo("GuanadineHClConcentration", "GuanadineConfidenceLevel", UseGuHCl)},
                {
                    GuScnValue,
                    new QuantMappingInfo("GuanadineITCConcentration", "GuanadineITCConfidenceLevel", UseGuScn)
                },
                {ProteinAbsValue260, new QuantMappingInfo("ProteinConcentration", "ProteinConfidenceLevel", UseProtein)},
                {
                    PhenolAbsValue260,
                    new QuantMappingInfo("PhenolConcentration", "PhenolConfidenceLevel", UsePhenol)
                },
                {
                    PureNaAbsValue260,
                    new QuantMappingInfo("PureAvrConc", "PureConfidenceLevel", UseNucleicAcid)
                },
                {Ratio260280, new QuantMappingInfo("PureAvrA260280", null, Use260280)},
                {Ratio260230, new QuantMappingInfo("PureAvrA260230", null, Use260230)},
            };
            return _nucleicAcidQuantInfoMap;
        }

        #region Deconvolution Protein
        /// <summary>
        /// The protein map reuses the guanidine names and the 260/280 ratio name declared above,
        /// and keys its other values on 280 instead of 260.
        /// </summary>
        private const string ProteinPassFail = "Prot Pass if Correction";
        private const string ProteinAbsValue280 = "Hgt 280 Protein";
        private const string ProteinAbsValue280Misspell = "Hgt 280 Proten"; // As found in original Quant Method for Protein A280
        private const string PhenolAbsValue280 = "Hgt 280 Phenol";
        private const string PureNaAbsValue280 = "Hgt 280 Total NA";
        private const string ProteinCorrectRatio = "Protein Correct Ratio";

        public static Dictionary<string, QuantMappingInfo> GetProteinQuantInfoMap()
        {
            if (_proteinQuantInfoMap != null)
            {
                return _proteinQuantInfoMap;
            }
            // Cached the same way as the nucleic acid map. Here total nucleic acid maps to
            // NucleicAcidConcentration rather than PureAvrConc, and there is no 260/230 entry.
            _proteinQuantInfoMap = new Dictionary<string, QuantMappingInfo>()
            {
                {GuHClValue, new QuantMappingInfo("GuanadineHClConcentration", "GuanadineConfidenceLevel", UseGuHCl)},
                {
                    GuScnValue,
                    new QuantMappingInfo("GuanadineITCConcentration", "GuanadineITCConfidenceLevel", UseGuScn)
                },
                {ProteinAbsValue280, new QuantMappingInfo("ProteinConcentration", "ProteinConfidenceLevel", UseProtein)},
                {ProteinAbsValue280Misspell, new QuantMappingInfo("ProteinConcentration", "ProteinConfidenceLevel", UseProtein)},
                {
                    PhenolAbsValue280,
                    new QuantMappingInfo("PhenolConcentration", "PhenolConfidenceLevel", UsePhenol)
                },
                {
                    PureNaAbsValue280,
                    new QuantMappingInfo("NucleicAcidConcentration", "NucleicAcidConfidenceLevel", UseNucleicAcid)
                },
                {Ratio260280, new QuantMappingInfo("PureAvrA260280", null, Use260280)},
            };
            return _proteinQuantInfoMap;
        }
        #endregion
        #endregion

        #region ctor

        public DeconvolutionUtils()
        {
        }
        #endregion

        /// <summary>
        /// Caches behind the two getters, each null until first requested.
        /// </summary>
        private static Dictionary<string, QuantMappingInfo> _proteinQuantInfoMap;

        private static Dictionary<string, QuantMappingInfo> _nucleicAcidQuantInfoMap;

    }
}
