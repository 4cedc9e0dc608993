/*
 * Records one deconvolution analysis as a comma-separated row appended to DeconLog.csv under the
 * common application folder, and loads wavelength-to-factor pairs from a CSV shipped beside the
 * assembly. Callers fill the static logModel with a DeconLogModel and then call
 * WriteResultsToFile. That call resolves the log path, writes a header only when the file does not
 * yet exist, and appends the row built from logModel. The header and row builders must list their
 * 26 columns in the same order, since nothing matches them by name. File and parse failures are
 * caught rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Pegasus.Common;
using Pegasus.Common.Constants;

namespace Pegasus.Backend.Engines.AnalysisEngine.EigenvectorModel
{
    /// <summary>
    /// Flat holder for the values written to one log row; GetModelLogString reads every property,
    /// and both DeconModelResult references must be non-null there because their QValue and T2Value
    /// are read directly.
    /// </summary>
    public class DeconLogModel
    {
        public string ApplicationName { get; set; }
        public string SampleName { get; set; }
        public string UID { get; set; }

        /// <summary>
        /// These four values are strings and are appended to the row as they are, while the doubles
        /// and bools below use their default ToString, which follows the current culture for
        /// doubles and writes True or False for bools.
        /// </summary>
        public string A260Abs { get; set; }
        public string DNAYhatValue { get; set; }
        public string RNAYhatValue { get; set; }
        public string A260Predicted { get; set; }
        public double DNAPurity { get; set; }
        public double RNAPurity { get; set; }
        public bool DNAQRange { get; set; }
        public bool RNAQRange { get; set; }
        public bool IsDNAApp { get; set; }
        public bool IsRNAApp { get; set; }
        public bool IslowRna { get; set; }
        public bool IslowDna { get; set; }
        
        public bool Dna100 { get; set; }
        public bool Rna100 { get; set; }
        public bool ShowConcValue { get; set; }
        public bool ShowConcErrorText { get; set; }
        
        public bool ShowFlag { get; set; }

        public double Baseline { get; set; }
        public bool A260InRange { get; set; }
        public DeconModelResult DnaHighEigenResults { get; set; }
        public DeconModelResult RnaHighEigenResults { get; set; }

    }
    
    /**************************** === Deconvolution Model Logger ==============================*/
    public static class DeconHelper
    {
        /// <summary>
        /// Set only by InitializeFile; WriteResultsToFile calls that first so the path is in place
        /// before File.AppendText uses it.
        /// </summary>
        private static string FullFilename;
        
        /// <summary>
        /// String separator for log file data values.
        /// </summary>
        public static string Separator { get { return ","; } }
        /// <summary>
        /// Shared static input for GetModelLogString: it must hold a model before the public
        /// WriteResultsToFile runs, and each call logs whatever it holds at that moment.
        /// </summary>
        public static DeconLogModel logModel { get; set; }
        private static string GetModelLogString()
        {
            var sb = new StringBuilder();
            // The first column is the local date and time joined by a space; every later field is
            // prefixed with Separator, so the row ends without a trailing comma.
            sb.Append(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
            sb.Append(Separator + logModel.SampleName);
            sb.Append(Separator + logModel.UID);
            sb.Append(Separator + logModel.ApplicationName);
            
            sb.Append(Separator + logModel.A260Abs);
            sb.Append(
$"{Separator}{logModel.Baseline}");
            
            sb.Append(Separator + logModel.DNAYhatValue);
            sb.Append(Separator + logModel.RNAYhatValue);
            
            // Q then T2 for DNA, then Q then T2 for RNA, matching the four DNA_High and RNA_High
            // header columns.
            sb.Append($"{Separator}{logModel.DnaHighEigenResults.QValue}");
            sb.Append($"{Separator}{logModel.DnaHighEigenResults.T2Value}");
            sb.Append($"{Separator}{logModel.RnaHighEigenResults.QValue}");
            sb.Append($"{Separator}{logModel.RnaHighEigenResults.T2Value}");
            sb.Append(
$"{Separator}{logModel.DNAPurity}");
            sb.Append($"{Separator}{logModel.RNAPurity}");
            sb.Append($"{Separator}{logModel.DNAQRange}");
            sb.Append($"{Separator}{logModel.RNAQRange}");
            sb.Append($"{Separator}{logModel.IsDNAApp}");
            sb.Append($"{Separator}{logModel.IsRNAApp}");
            sb.Append(
$"{Separator}{logModel.IslowRna}");
            sb.Append($"{Separator}{logModel.IslowDna}");
            sb.Append($"{Separator}{logModel.Dna100}");
            sb.Append($"{Separator}{logModel.Rna100}");
            sb.Append(
$"{Separator}{logModel.A260InRange}");
            sb.Append($"{Separator}{logModel.ShowConcValue}");
            sb.Append($"{Separator}{logModel.ShowConcErrorText}");
            sb.Append($"{Separator}{logModel.ShowFlag}");
            return sb.ToString();
        }


        /// <summary>
        /// This method builds the header for the deconModel log file
        /// </summary>
        private static string GetLogHeader()
        {
            // Column names are emitted in exactly the order GetModelLogString appends values, so a
            // new field must go at the same position in both methods.
            StringBuilder logsb = new StringBuilder();

            logsb.Append("Date");
            logsb.Append(Separator + "Sample");
            logsb.Append(Separator + "UID");
            logsb.Append(
Separator + "app");
            
            logsb.Append(Separator + "A260Abs");
            logsb.Append(Separator + "Baseline");
            
            logsb.Append(Separator + "DnaHighAbs");
            logsb.Append(Separator + "RnaHighAbs");
            
            logsb.Append(Separator + "DNA_High_Q");
            logsb.Append(Separator + "DNA_High_T");
            logsb.Append(Separator + "RNA_High_Q");
            logsb.Append(Separator + "RNA_High_T");
            
            logsb.Append(Separator + "DNAPurity");
            logsb.Append(
Separator + "RNAPurity");
            logsb.Append(Separator + "DNAQRange");
            logsb.Append(Separator + "RNAQRange");
            logsb.Append(Separator + "IsDNAApp");
            logsb.Append(Separator + "IsRNAApp");
            logsb.Append(
Separator + "lowRNA");
            logsb.Append(Separator + "lowDNA");
            logsb.Append(Separator + "Dna100");
            logsb.Append(Separator + "Rna100");
            logsb.Append(
Separator + "A260InRange");
            logsb.Append(Separator + "ShowConcValue");
            logsb.Append(Separator + "ShowConcErrorText");
            logsb.Append(Separator + 
"ShowFlag");
            return logsb.ToString();
        }

        public static void WriteResultsToFile()
        {
            // Wraps the single current row in a list so the private overload can prepend the
            // header to it; the row is built before that overload's try block runs.
            WriteResultsToFile(new List<string> {GetModelLogString()});
        }
        
        private static void WriteResultsToFile(List<string> resultLines)
        {
            // Null or empty input writes nothing and does not even create the log folder.
            if (resultLines == null || !resultLines.Any())
                return;

            try
            {
                InitializeFile();
                // Existence is tested before the append opens the file, because File.AppendText
                // creates a missing file and a later check would never add the header.
                if (!CheckFileExist())
                    resultLines.Insert(0, GetLogHeader());
                // AppendText opens in append mode, so each call adds lines to the end of the
                // existing log; disposing the writer flushes and closes it before the next call.
                using (StreamWriter wf = File.AppendText(FullFilename))
                {
                    foreach (var log in resultLines)
                    {
                        wf.WriteLine(log);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        
        public static void InitializeFile()
        {
            try
            {
                
                // Creates Logs/AnalysisServer under the common app folder on first use, including
                // any missing parent folders; a failure is only printed, leaving FullFilename at
                // its previous value.
                string 
folder = Path.Combine(SystemConstants.CommonAppFolder, "Logs", "AnalysisServer");
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                
                var fileName = "DeconLog.csv";
                FullFilename = Path.Combine(folder, fileName);
                
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        private static bool CheckFileExist()
        {
            string folder = Path.Combine(SystemConstants.CommonAppFolder, "Logs", "AnalysisServer");
            var fileName = "DeconLog.csv";
            return File.Exists(Path.Combine(folder, fileName));
        }
        
        public static Dictionary<double, double> LoadDependentFactors()
        {
            Dictionary<double, double> dependentFactors = new Dictionary<double, double>();

            try
            {
                // The path is relative to the assembly's own folder.
                using (var dependentFactorCSV = new 
StreamReader(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DeconModel", "Data", "DependentFactors.csv")))
                {
                    // Each line must hold a wavelength and a factor separated by a comma, parsed
                    // with the current culture; for example "260,1.5" becomes key 260.0 with value
                    // 1.5, and extra fields are ignored.
                    while (!dependentFactorCSV.EndOfStream)
                    {
                        var row = dependentFactorCSV.ReadLine();
                        var section = row.Split(',');

                        var wavelength = Convert.ToDouble(section[0]);
                        var factor = Convert.ToDouble(section[1]);

                        // Add throws on a repeated wavelength, and that case lands in the catch
                        // just as a short row or an unparsable number does, so the caller gets
                        // null instead of a partial dictionary; an empty file yields an empty
                        // dictionary.
                        dependentFactors.Add(wavelength, factor);
                    }
                }

                return dependentFactors;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }
    }
}
