/*
 * Declares the enums and parameter objects for custom and chemometric methods, plus deconvolution
 * impurity data. RequestReader's options read these enums from their names.
 */
using System;
using System.Collections.Generic;
using DataVectorInterfaces;

namespace DataStorage.SharedObjects
{
    public enum AnalysisCorrectionEnum
    {
        None,
        AtASingleWavelength,
        WithinARange
    }

    /// <summary>
    /// Member names stand for unit texts, e.g., ng_per_uL, and request JSON must use these exact
    /// member names.
    /// </summary>
    public enum CustomMethodUnitsEnum
    {
        ng_per_uL,
        M,
        moles_per_L,
        mM,
        uM,
        pmole_per_uL,
        nM,
        g_per_L,
        mg_per_L,
        ug_per_L,
        g_per_mL,
        mg_per_mL,
        ug_per_mL,
        ug_per_uL,
        ng_per_nL,
        percent,
        IU
    }

    public enum MoleWeightUnitsEnum
    {
        amu,
        Da,
        kDa
    }

    public class EquationInfo
    {
        public string EquationName { get; set; }

        public string Equation { get; set; }

        public string Units { get; set; }
    }

    public class StandardInfo
    {
        public double StandardConcentration { get; set; }
    }

    public class CustomMethodParametersInfo
    {
        public Guid MethodGroupDataId { get; set; }

        public bool IsStandardCurveMethod { get; set; }

        /// <summary>
        /// Unlike FormulaList below, StandardList has no initializer and stays null unless it is
        /// set.
        /// </summary>
        public List<StandardInfo> StandardList { get; set; }

        public string CurveType { get; set; }

        public string ResultName { get; set; }

        public CustomMethodUnitsEnum ResultUnits { get; set; }

        public double MeasurementStartWavelength { get; set; }

        public double MeasurementEndWavelength { get; set; }

        public bool AnalysisWavelengthSelected { get; set; }

        public double AnalysisWavelength { get; set; }

        public AnalysisCorrectionEnum AnalysisCorrection { get; set; }

        public double AnalysisCorrectionWavelengthSingle { get; set; }

        public double AnalysisCorrectionWavelengthOne { get; set; }

        public double AnalysisCorrectionWavelengthTwo { get; set; }

        public EquationInfo AnalysisEquation { get; set; }

        public List<EquationInfo> FormulaList { get; set; } = new List<EquationInfo>();

        public bool UseExtCoeff { get; set; }

        public double UserFactor { get; set; }

        public CustomMethodUnitsEnum UserFactorUnits { get; set; }

        public double ExtCoeff { get; set; }

        public CustomMethodUnitsEnum ExtCoeffUnits { get; set; }

        public double MolecularWeight { get; set; }

        public MoleWeightUnitsEnum MolecularWeightUnits { get; set; }
    }

    public class ChemometricMethodParametersInfo
    {
        /// <summary>Names the method file, "&lt;id&gt;.qnt".</summary>
        public Guid MethodGroupDataId { get; set; }
    }

    public class DeconImpurity
    {
        public string ImpurityComponentName { get; set; }

        public double ImpurityConcentration { get; set; }

        public string ImpurityConfidenceLevel { get; set; }

        public IDataVector ImpuritySpectrum { get; set; }
    }

    public class DeconDataInfo
    {
        /// <summary>
        /// Get-only and starts empty, so impurities are added in place.
        /// </summary>
        public List<DeconImpurity> Impurities { get; } = new List<DeconImpurity>();
    }
}
