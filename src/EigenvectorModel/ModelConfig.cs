using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Pegasus.Common.Utilities;

namespace Pegasus.Backend.Engines.AnalysisEngine.EigenvectorModel
{
    /// <summary>
    /// Marks a ModelConfig field as overridable by an entry in ModelConfig.csv.
    /// </summary>
    internal class ConfigAttribute : Attribute
    {
    }

    /// <summary>
    ///     ModelConfigOperation
    /// </summary>
    public static class ModelConfig
    {
        #region Model Config Property

        /// <summary>
        ///     baseline In UpperLimit Default=50
        /// </summary>
        [Config]
        public static double DnaHighT = 50.0;

        /// <summary>
        ///     baseline In LowerLimit Default=5
        /// </summary>
        [Config]
        public static double DnaHighQ = 5.0;

        /// <summary>
        ///     baseline In UpperLimit Default=50
        /// </summary>
        [Config]
        public static double DnaLowT = 50.0;

        /// <summary>
        ///     baseline In LowerLimit Default=10
        /// </summary>
        [Config]
        public static double DnaLowQ = 10.0;

        /// <summary>
        ///     baseline In UpperLimit Default=50
        /// </summary>
        [Config]
        public static double RnaHighT = 50.0;

        /// <summary>
        ///     baseline In LowerLimit Default=5
        /// </summary>
        [Config]
        public static double RnaHighQ = 5.0;

        /// <summary>
        ///     baseline In UpperLimit Default=50
        /// </summary>
        [Config]
        public static double RnaLowT = 50.0;

        /// <summary>
        ///     baseline In LowerLimit Default=10
        /// </summary>
        [Config]
        public static double RnaLowQ = 10.0;

        /// <summary>
        ///     Absorbance Range Low
        /// </summary>
        [Config]
        public static double AbsLowValue = 1.0;

        /// <summary>
        ///     Absorbance Range High
        /// </summary>
        [Config]
        public static double AbsHighValue = 20.0;


        /// <summary>
        ///     Upper limit to allow DNA concentration when the purity for RNA contamination is low
        ///     Above 0.9 is 100% DNA data unreliable
        /// </summary>
        [Config]
        public static double Purity_DNA_Upper_Threshold = 0.90;

        /// <summary>
        ///     Lower limit to allow DNA concentration when the purity for RNA contamination is low
        ///     Below 0.1 is 100% RNA data unreliable
        /// </summary>
        [Config]
        public static double Purity_DNA_Lower_Threshold = 0.10;

        /// <summary>
        ///     Upper limit to allow RNA concentration when the purity for DNA contamination is low
        ///     Above 0.9 is 100% RNA data unreliable
        /// </summary>
        [Config]
        public static double Purity_RNA_Upper_Threshold = 0.90;

        /// <summary>
        ///     Lower limit to allow RNA concentration when the purity for DNA contamination is low
        ///     Below 0.1 is 100% DNA data unreliable
        /// </summary>
        [Config]
        public static double Purity_RNA_Lower_Threshold = 0.10;

        /// <summary>
        ///     Conversion of DNA absorbance to concentration
        ///     Default =50.
        /// </summary>
        [Config]
        public static double DNAFactor = 50.0;

        /// <summary>
        ///     Conversion of RNA absorbance to concentration
        ///     Default =40
        /// </summary>
        [Config]
        public static double RNAFactor = 40.0;

        /// <summary>
        ///     Upper limit to allow DNA or RNA concentration when the purity for DNA or RNA contamination is low.
        ///     Above 0.9 is 100% DNA for example
        /// </summary>
        [Config]
        public static double BaseLineHigh = 1.5;

        /// <summary>
        ///     Lower limit to allow DNA or RNA concentration when the purity for DNA or RNA contamination is low.
        ///     Below 0.1 is 100% RNA for example
        /// </summary>
        [Config]
        public static double BaselineLow = -0.5;

        /// <summary>
        ///     Upper limit Path length allowable for values, data flagged as unreliable
        /// </summary>
        [Config]
        public static double PathlengthHigh = 14.5;

        /// <summary>
        ///     Lower limit Path length allowable for values, data flagged as unreliable
        /// </summary>
        [Config]
        public static double PathlengthLow = 11;

        /// <summary>
        ///     Minimum allowable Purity value
        /// </summary>
        [Config]
        public static double LowDna = 0.2;

        /// <summary>
        ///     Minimum allowable Purity value
        /// </summary>
        [Config]
        public static double LowRna = 0.2;

        /// <summary>
        ///     Low Range for DnaPurity Contaminant display
        /// </summary>
        [Config]
        public static double DnaPurityContaminantLowRange = 0.15;

        #endregion

        /// <summary>
        /// Starts from the [Config] field defaults. Only names that appear here are taken from the
        /// CSV.
        /// </summary>
        private static Dictionary<string, double> dicConfigSetting = new Dictionary<string, double>();

        private static void InitializeDicConfig()
        {
            foreach (var item in typeof(ModelConfig).GetFields())
                if (item.GetCustomAttribute(typeof(ConfigAttribute)) != null)
                    dicConfigSetting.Add(item.Name, Convert.ToDouble(item.GetValue(null)));
        }

        /// <summary>
        ///     Loads the model configuration.
        /// </summary>
        public static void LoadModelConfig()
        {
            try
            {
                // Initialised only once, so a reload starts from the values already applied, not
                // from the field defaults.
                if (dicConfigSetting.Count == 0)
                    InitializeDicConfig();
                using var fileStream = File.OpenRead(Path
                    .Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                        "ModelConfig", "ModelConfig.csv"));
                using var sr = new StreamReader(fileStream);
                while (!sr.EndOfStream)
                {
                    var arr = sr.ReadLine().Split(',');
                    var key = arr[0];
                    var value = Convert.ToDouble(arr[1]);
                    // Names in the CSV that match no [Config] field are ignored.
                    if (dicConfigSetting.ContainsKey(key))
                        dicConfigSetting[key] = value;
                }

                // Writes every stored value back, including any not listed in the file, to the
                // static fields.
                var modelConfigFields = typeof(ModelConfig).GetFields().ToList();
                foreach (var keyValue in dicConfigSetting)
                {
                    var field
                        = modelConfigFields.Find(x => x.Name.Equals(keyValue.Key));
                    if (field != null)
                        field.SetValue(null, keyValue.Value);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }
}
