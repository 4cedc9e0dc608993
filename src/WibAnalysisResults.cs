/*
 * Collects a measurement's stored WIB analysis results from its blob into this list and attaches
 * context help topics to each. CreateFrom pulls the 260/280 ratio, the 260/230 ratio, the bubbles
 * entry and the blank entry in that order, adds a default 260/230 warning when none are present,
 * and then calls SetupHelpLevels. Each entry's analysis type, component name and help status,
 * together with the application type, decide which help topics it gets. Every topic points at a
 * localized WIB index.html found by LocateWibHelp. That path lives in a static property, so it is
 * shared by all instances and refreshed on each lookup.
 */
using System.Collections.Generic;
using DataStorage.Schema;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Pegasus.Backend.Engines.AnalysisEngine {
	/// <summary>
	/// Wrapper round WIB Anaylsis results stored in blob.
	/// </summary>
	public class WibAnalysisResults : List<WibAnalysisResult> {

		/// <summary>
		/// Create results
		/// </summary>
		public void CreateFrom(MeasurementTableRow measurement) {
			// Results are appended to whatever the list already holds, so calling CreateFrom twice
			// on one instance duplicates entries.
			if (measurement == null) {
				throw new 
ArgumentNullException("measurement");
			}

			// The string each Add method returns is not used here; only the entries they add
			// matter.
			Add280PurityRatioFrom(measurement);
			Add230PurityRatioFrom(measurement);
			AddBubblesFrom(measurement);
			AddWIBBlankFrom(measurement);

			// With no stored results the list is never left empty: a single A260A230 entry with
			// status WarningAboveLimit is added instead.
			if (Count == 0) {
				PutInDefault(measurement);
			}
			// Only the part of AppType before the first '^' is used, so "NucleicAcid^X" gives
			// "NucleicAcid"; a type with no '^' is passed whole.
			SetupHelpLevels(measurement.AppType.Split('^')[0]);
		}

		/// <summary>
		/// All four Add methods follow one pattern. An absent key adds nothing and returns an empty
		/// string. A value of the wrong type throws InvalidOperationException, leaving entries
		/// added earlier in place. Otherwise the blob's own object gets its ComponentName set and
		/// is added, and its HelpStatus is returned, or an empty string if that is null.
		/// </summary>
		string Add230PurityRatioFrom(MeasurementTableRow measurement) {
			if (!measurement.Blob.ContainsKey("WibAnalysisResults_Purity_260_230")) {
				return string.Empty;
			}
			var data = 
measurement.Blob["WibAnalysisResults_Purity_260_230"] as WibPurityRatioResult;
			if (data == null) {
				throw new InvalidOperationException("WIB_ANALYSIS_RESULTS_PURITY_260_230 is not a WibPurityRatioResult");
			}
			// ComponentName is what SetupHelpLevels switches on to tell the two purity ratios
			// apart.
			data.ComponentName = "A260A230";
			Add(data);
			return data.HelpStatus ?? string.Empty;
		}

		string Add280PurityRatioFrom(MeasurementTableRow measurement) {
			if (!measurement.Blob.ContainsKey("WibAnalysisResults_Purity_260_280")) {
				return string.Empty;
			}
			var data = 
measurement.Blob["WibAnalysisResults_Purity_260_280"] as WibPurityRatioResult;
			if (data == null) {
				throw new InvalidOperationException("WIB_ANALYSIS_RESULTS_PURITY_260_280 is not a WibPurityRatioResult");
			}
			data.ComponentName = "A260A280";
			Add(data);
			return data.HelpStatus ?? string.Empty;
		}

		string AddBubblesFrom(MeasurementTableRow measurement) {
			if (!measurement.Blob.ContainsKey("WibAnalysisResults_Bubbles")) {
				return string.Empty;
			}
			var data = 
measurement.Blob["WibAnalysisResults_Bubbles"] as WibBubblesResult;
			if (data == null) {
				throw new InvalidOperationException("WIB_ANALYSIS_RESULTS_WIB_ANALYSIS_RESULTS_BUBBLES is not a WibBubblesResult");
			}
			data.ComponentName = "Bubbles";
			Add(data);
			return data.HelpStatus ?? string.Empty;
		}

		string AddWIBBlankFrom(MeasurementTableRow measurement) {
			if (!measurement.Blob.ContainsKey("WibAnalysisResults_BadBlank")) {
				return string.Empty;
			}
			var data = 
measurement.Blob["WibAnalysisResults_BadBlank"] as WibBlankResult;
			if (data == null) {
				throw new InvalidOperationException("WIB_ANALYSIS_RESULTS_WIB_ANALYSIS_RESULTS_BADBLANK is not a WibBlankResult");
			}
			data.ComponentName = "Blank";
			Add(data);
			return data.HelpStatus ?? string.Empty;
		}

		void PutInDefault(MeasurementTableRow measurement) {
			var wibPurityRatioResult = new WibPurityRatioResult();
			wibPurityRatioResult.HelpStatus = "WarningAboveLimit";
			wibPurityRatioResult.ComponentName = "A260A230";
			// MeasurementId ties the default entry to the measurement; no field beyond status,
			// component and this id is set.
			wibPurityRatioResult.MeasurementId = measurement.Id;
			Add(wibPurityRatioResult);
		}

		/// <summary>
		/// Get help for Alt State "BadBlank"
		/// </summary>
		public static List<WibHelpLevel> HelpLevelForBadBlank() {
			// Static entry point for callers without a result: the path is located first, and then
			// the fixed WarningAboveLimit status picks the high topic.
			LocateWibHelp();
			return
GatherBadBlankHelp("WarningAboveLimit");
		}

		/// <summary>
		/// Get help for Alt State "Bubbles"
		/// </summary>
		public static List<WibHelpLevel> 
HelpLevelForBubbles() {
			LocateWibHelp();
			return GatherBubblesHelp("WarningAboveLimit");
		}

		/// <summary>
		/// This is the file path used for help files.  Note that it has to point at the file
		/// </summary>
		static string WibIndexHtmlHelpPath {
			// Null until LocateWibHelp first runs, which is why every Create method passes it
			// through ?? string.Empty.
			get; set;
		}

		/// <private CFR="SS-3.6P1-9">
		/// Finds the help files for WIB and writes the file path to the WibIndexHtmlHelpPath property.
		/// </private>
		protected void SetupHelpLevels(string appType) {
			// Runs first so every Create method below reads a freshly located path.
			LocateWibHelp();
			foreach (WibAnalysisResult analysis in this) {
				// Purity ratios depend on the app type: NucleicAcid gets help for both ratios,
				// ProteinA280 only for A260A280, and any other app type leaves HelpLevels
				// unchanged; bubbles and blank ignore the app type.
				if (analysis.AnalysisType.Equals("PurityRatio")) {
					if (appType == "NucleicAcid") {
						switch (analysis.ComponentName) {
						case "A260A230":
							analysis.HelpLevels = GatherA260A230Help(analysis.HelpStatus);
							break;
						case "A260A280":
							analysis.HelpLevels = GatherA260A280Help(analysis.HelpStatus);
							break;
						}
					} else if (appType == 
"ProteinA280" && analysis.ComponentName == "A260A280") {
						analysis.HelpLevels = GatherProteinA280A260A280Help(analysis.HelpStatus);
					}
				} else if (analysis.AnalysisType.Equals("Bubbles")) {
					analysis.HelpLevels = 
GatherBubblesHelp(analysis.HelpStatus);
				} else if (analysis.AnalysisType.Equals("WIBBlank")) {
					analysis.HelpLevels = GatherBadBlankHelp(analysis.HelpStatus);
				}
			}
		}

		static void LocateWibHelp() {
			string helpDir = "";
			// Takes the assembly's CodeBase URI, unescapes its path so %20 becomes a space, and
			// goes one folder above the assembly's folder; an assembly in C:\App\bin gives
			// C:\App\WIB.
			UriBuilder uri = new 
UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
			helpDir = Path.Combine(Directory.GetParent(
				Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path))).FullName, "WIB");

			// Looks for <helpDir>/<two-letter language>/index.html, such as WIB/de/index.html for
			// German; if that file is missing the English path is used without checking that it
			// exists.
			string language = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
			WibIndexHtmlHelpPath = string.Empty;
			if (helpDir != string.Empty) {
				WibIndexHtmlHelpPath = Path.Combine(helpDir, language, "index.html");
				if (!File.Exists(WibIndexHtmlHelpPath)) {
					//default to English 
					language = "en";
					WibIndexHtmlHelpPath = Path.Combine(helpDir, language, "index.html");
				}
			}
		}

		static List<WibHelpLevel> GatherA260A230Help(string helpStatus) {
			// Any status not matched, including null, returns null, so the caller's HelpLevels
			// becomes null.
			switch(helpStatus) {
			case "Good":
				return CreateHelpLevelsFor230InRange();
			case "WarningAboveLimit":
				return CreateHelpLevelsFor230WarningsAboveLimit();
			case "WarningBelowLimit":
				return CreateHelpLevelsFor230WarningsBelowLimit();
			case "CantCalculate":
				return CreateHelpLevelsForCannotCalculate();
			}
			return null;
		}

		static List<WibHelpLevel> 
GatherBubblesHelp(string helpStatus) {
			// Bubbles and blank have no Good case, so a Good status also yields null for them.
			switch(helpStatus) {
			case "WarningAboveLimit":
				return CreateHelpLevelsForBubblesWarningsAboveLimit();
			case "CantCalculate":
				return CreateHelpLevelsForCannotCalculate();
			}
			return null;
		}

		static List<WibHelpLevel> CreateHelpLevelsForBubblesInRange() {
			return new List<WibHelpLevel>{
				HelpLevelsHelper.TopicID_Bubbles_OK(0, WibIndexHtmlHelpPath ?? string.Empty)
			};
		}
		/// <summary>
		/// Each Create method returns a new one-item list holding a single HelpLevelsHelper topic,
		/// built with 0 and the current help path.
		/// </summary>
		static List<WibHelpLevel> 
CreateHelpLevelsForBubblesWarningsAboveLimit() {
			return new List<WibHelpLevel>{
				HelpLevelsHelper.TopicID_Bubbles_High(0, WibIndexHtmlHelpPath ?? string.Empty)
			};
		}

		static List<WibHelpLevel> GatherBadBlankHelp(string helpStatus) {
			switch(helpStatus) {
			case "WarningAboveLimit":
				return CreateHelpLevelsForBadBlankWarningsAboveLimit();
			case "CantCalculate":
				return CreateHelpLevelsForCannotCalculate();
			}
			return 
null;
		}
		static List<WibHelpLevel> CreateHelpLevelsForBadBlankWarningsAboveLimit() {
			return new List<WibHelpLevel>{
				HelpLevelsHelper.TopicID_BadBlank_High(0, WibIndexHtmlHelpPath ?? string.Empty)
			};
		}

		static List<WibHelpLevel> CreateHelpLevelsFor230InRange() {
			return new List<WibHelpLevel>{
				HelpLevelsHelper.TopicID_260_230_OK(0, WibIndexHtmlHelpPath ?? string.Empty)
			};
		}
		static List<WibHelpLevel> CreateHelpLevelsFor230WarningsAboveLimit() {
		return new List<WibHelpLevel>{
				HelpLevelsHelper.TopicID_260_230_High(0, WibIndexHtmlHelpPath ?? string.Empty)
		};
		}
		static List<WibHelpLevel> CreateHelpLevelsFor230WarningsBelowLimit() {
			return new List<WibHelpLevel>{
				HelpLevelsHelper.TopicID_260_230_Low(0, WibIndexHtmlHelpPath ?? string.Empty)
			};
		}
		/// <summary>
		/// Nucleic-acid ratios, bubbles and blank all use this topic for CantCalculate; the protein
		/// ratio uses its own unreliable topic instead.
		/// </summary>
		static List<WibHelpLevel> CreateHelpLevelsForCannotCalculate() {
			return new List<WibHelpLevel>{
				
HelpLevelsHelper.TopicID_Purity_Ratios_Unavailable(0, WibIndexHtmlHelpPath ?? string.Empty)
			};
		}

		static List<WibHelpLevel> GatherA260A280Help(string helpStatus) {
			switch(helpStatus) {
			case "Good":
				return CreateHelpLevelsFor280InRange();
			case "WarningAboveLimit":
				return CreateHelpLevelsFor280WarningsAboveLimit();
			case "WarningBelowLimit":
				return CreateHelpLevelsFor280WarningsBelowLimit();
			case "CantCalculate":
				return CreateHelpLevelsForCannotCalculate();
			}
			return 
null;
		}

		static List<WibHelpLevel> CreateHelpLevelsFor280InRange() {
			return new List<WibHelpLevel>{
				HelpLevelsHelper.TopicID_260_280_OK(0, WibIndexHtmlHelpPath ?? string.Empty)
			};
		}

		static List<WibHelpLevel> CreateHelpLevelsFor280WarningsAboveLimit() {
			return new List<WibHelpLevel>{
				HelpLevelsHelper.TopicID_260_280_High(0, 
WibIndexHtmlHelpPath ?? string.Empty)
			};
		}
		static List<WibHelpLevel> CreateHelpLevelsFor280WarningsBelowLimit() {
			return new List<WibHelpLevel>{
				HelpLevelsHelper.TopicID_260_280_Low(0, WibIndexHtmlHelpPath ?? string.Empty)
			};
		}

		static List<WibHelpLevel> GatherProteinA280A260A280Help(string helpStatus) {
			// Protein A260A280 has no WarningBelowLimit case, so that status yields null here.
			switch(helpStatus) {
			case "Good":
				return CreateHelpLevelsForProteinA280A260A280InRange();
			case "WarningAboveLimit":
				return CreateHelpLevelsForProteinA280A260A280WarningsAboveLimit();
			case "CantCalculate":
				return CreateHelpLevelsForProteinA280A260A280Unreliable();
			}
			return null;
		}
		static List<WibHelpLevel> 
CreateHelpLevelsForProteinA280A260A280InRange() {
			return new List<WibHelpLevel>{
				HelpLevelsHelper.TopicId260_280_Protein_A280_OK(0, WibIndexHtmlHelpPath ?? string.Empty)
			};
		}

		static List<WibHelpLevel> CreateHelpLevelsForProteinA280A260A280WarningsAboveLimit() {
			return new List<WibHelpLevel>{
				
HelpLevelsHelper.TopicIdProtein_A280_260_280_High(0, WibIndexHtmlHelpPath ?? string.Empty)
			};
		}
		static List<WibHelpLevel> CreateHelpLevelsForProteinA280A260A280Unreliable() {
			return new List<WibHelpLevel>{
				
HelpLevelsHelper.TopicIdProtein_A280_Purity_Ratios_Unreliable(0, WibIndexHtmlHelpPath ?? string.Empty)
			};
		}
	}

}
