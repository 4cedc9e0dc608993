// Stand-in for the maker's QuantFileFormat library (the parameters of a UV quant method),
// written from this code's calls: its enumerations.
using System;

namespace QuantFileFormat
{
    public enum MethodTypeEnum
    {
        Standard = 1
    }

    public enum MethodCalibrationTypeEnum
    {
        StandardCurve,
        MultipleStds,
        SingleStd
    }

    public enum CustomMethodTypes
    {
        None = 0
    }

    public enum CalibrationExtrapolationTypes
    {
        Flag,
        NoExtrapolation
    }

    public enum ScanModeTypeEnum
    {
        Absorbance
    }

    public enum PathlengthTypes
    {
        FixedValue,
        PATHLENGTH_TYPE_FIXED = FixedValue
    }

    public enum ExtinctionCoefficientTypes
    {
        OneAbsEqualsOneMgPerMl,
        ReportWithoutCorrection,
        Standard,
        UserDefinedExtinctionFactor,
        Emw,
        ComponentFactor
    }

    public enum BaselineTypes
    {
        None,
        OneWavelength,
        TwoWavelengths,
        TwoPointWithBase,
        TwoPointNoBase
    }

    public enum BaselineRangeTypes
    {
        Single
    }

    public enum RegionTypes
    {
        FixedWavelength,
        CalibrationRegion
    }

    public enum MeasureRegionTypes
    {
        FixedWavelength
    }

    public enum PostCorrectionTypes
    {
        None,
        Factor,
        Equation
    }

    public enum ReportingTypes
    {
        ReportComponent,
        ReportIt,
        DoNotIncludeInResults,
        Numeric
    }

    [Flags]
    public enum ReportingOptions
    {
        Result = 1,
        Application = 2,
        GraphLegend = 4,
        Kind = 8,
        Chart = 16,
        Excel = 32,
        LogFile = 64,
        NameAbbreviation = 128,
        Name = 256
    }

    public enum StandardUsageTypes
    {
        kForCalibration
    }
}
