/*
 * Declares the storage schema types. They are WIB result metadata and help levels, WIB analysis
 * results whose AnalysisType is fixed by each subclass, a measurement row with a string-keyed
 * blob, and the dye data.
 */
using System;
using System.Collections.Generic;

namespace DataStorage.Schema
{
    public class WibResultMetaData
    {
        public Guid MeasurementId { get; set; }

        public string AnalysisType { get; set; }

        public string ComponentName { get; set; }

        public string HelpStatus { get; set; }
    }

    public class WibHelpLevel
    {
        public int LevelValue { get; set; }

        public string HelpType { get; set; }

        public string HelpTitle { get; set; }

        public string Help { get; set; }
    }

    public class WibAnalysisResult
    {
        /// <summary>
        /// Protected, so only the subclasses below create results. Each passes a fixed type:
        /// "PurityRatio", "Bubbles" or "WIBBlank".
        /// </summary>
        protected WibAnalysisResult(string analysisType)
        {
            AnalysisType = analysisType;
        }

        /// <summary>
        /// Get-only, so a result's analysis type cannot change after construction.
        /// </summary>
        public string AnalysisType { get; }

        public string ComponentName { get; set; }

        public string HelpStatus { get; set; }

        public List<WibHelpLevel> HelpLevels { get; set; }
    }

    public class WibPurityRatioResult : WibAnalysisResult
    {
        public WibPurityRatioResult()
            : base("PurityRatio")
        {
        }

        public Guid MeasurementId { get; set; }
    }

    public class WibBubblesResult : WibAnalysisResult
    {
        public WibBubblesResult()
            : base("Bubbles")
        {
        }
    }

    public class WibBlankResult : WibAnalysisResult
    {
        public WibBlankResult()
            : base("WIBBlank")
        {
        }
    }

    public class MeasurementTableRow
    {
        public Guid Id { get; set; }

        /// <summary>The application type, its parts separated by '^'.</summary>
        public string AppType { get; set; }

        /// <summary>
        /// Has no initializer, so it is null until assigned.
        /// </summary>
        public Dictionary<string, object> Blob { get; set; }
    }

    public class DyeInfo
    {
        public string Name { get; set; }

        public string Unit { get; set; }

        public double Wavelength { get; set; }

        public double Coefficient { get; set; }

        public double Correction260 { get; set; }

        public double Correction280 { get; set; }
    }
}
