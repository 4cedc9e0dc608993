// Stand-in for the maker's QuantFileFormat library (the parameters of a UV quant method),
// written from this code's calls.
using DataVectorInterfaces;
using ParamObj;
using QuantInterfaces;

namespace QuantFileFormat
{
    public class UVQuantParamObject : ParamObject, IQuantParameters
    {
        public int MethodType => QuantGeneral.MethodType;

        public QuantGeneralInfo QuantGeneral { get; } = new QuantGeneralInfo();

        public QuantComponentsInfo QuantComponents { get; } = new QuantComponentsInfo();

        public QuantMeasurementsInfo QuantMeasurements { get; } = new QuantMeasurementsInfo();

        public QuantCompositesInfo QuantComposites { get; } = new QuantCompositesInfo();

        public QuantRegionsInfo QuantRegions { get; } = new QuantRegionsInfo();

        public QuantStandardsInfo QuantStandards { get; } = new QuantStandardsInfo();

        public QuantPathlengthInfo QuantPathlength { get; set; } = new QuantPathlengthInfo();
    }

    public class QuantGeneralInfo
    {
        public int MethodType { get; set; }
        public int CustomMethod { get; set; }
        public int MethodCalibrationType { get; set; }
        public int ScanMode { get; set; }
        public double DisplayStartLocation { get; set; }
        public double DisplayEndLocation { get; set; }
        public bool CheckMonotone { get; set; }

        /// <summary>Factor: concentrations ÷ InsightPostFactor; Equation: ÷ the value of InsightPostEquation.</summary>
        public PostCorrectionTypes InsightPostCorrect { get; set; }
        public double InsightPostFactor { get; set; }
        public string InsightPostEquation { get; set; }

        /// <summary>Set by the method's Calibrate.</summary>
        public bool MethodCalibrated { get; internal set; }

        /// <summary>The answers of a chemometric method.</summary>
        public ListWithEvents<QuantAnswer> AnswerList { get; } = new ListWithEvents<QuantAnswer>();
    }

    public class QuantAnswer
    {
        public string NameStr { get; set; }
        public string UntransPassFailStr { get; set; }
        public string ResultStr { get; set; }
        public string UncertaintyStr { get; set; }
    }

    public class QuantComponentsInfo
    {
        public ListWithEvents<QuantComponent> ComponentList { get; } = new ListWithEvents<QuantComponent>();
    }

    public class QuantMeasurementsInfo
    {
        public ListWithEvents<QuantMeasurement> MeasurementList { get; } = new ListWithEvents<QuantMeasurement>();
    }

    public class QuantCompositesInfo
    {
        public ListWithEvents<QuantComposite> CompositeList { get; } = new ListWithEvents<QuantComposite>();
    }

    public class QuantRegionsInfo
    {
        public ListWithEvents<QuantRegion> RegionList { get; } = new ListWithEvents<QuantRegion>();
    }

    public class QuantStandardsInfo
    {
        public ListWithEvents<QuantStandard> StandardList { get; } = new ListWithEvents<QuantStandard>();

        /// <summary>When it has entries, Calibrate uses it instead of StandardList.</summary>
        public ListWithEvents<QuantStandard> PredefinedStandardList { get; } = new ListWithEvents<QuantStandard>();

        /// <summary>1: standards of one concentration are averaged into one point.</summary>
        public int CombineReplicateStds { get; set; }

        /// <summary>True: a standard with a spectrum is measured on it, else its StandardBeersYValue is used.</summary>
        public bool MeasureStandards { get; set; } = true;
    }

    /// <summary>Pathlengths in mm; CurrentPathlength is used when > 0, else DefaultPathlength.</summary>
    public class QuantPathlengthInfo
    {
        public PathlengthTypes PathlengthType { get; set; }
        public double DefaultPathlength { get; set; } = 10.0;
        public double CurrentPathlength { get; set; } = 10.0;
        public bool PathAlwaysTheSame => PathlengthType == PathlengthTypes.FixedValue;
    }

    /// <summary>
    /// A result of the method: Concentration = value of its region × ComponentExtinctionFactor ×
    /// 10^(ComponentUnitPredictionMultiplier − ComponentUnitStdMultiplier), or read off the
    /// calibration curve for ReportWithoutCorrection.
    /// </summary>
    public class QuantComponent
    {
        public string ComponentResultType { get; set; }
        public string ComponentResultTypeTranslate { get; set; }
        public string ComponentName { get; set; }
        public string ComponentCodedName { get; set; }
        public string ComponentUnitStd { get; set; }
        public string ComponentUnitStdGroup { get; set; }
        public double ComponentUnitStdMultiplier { get; set; }
        public string ComponentUnitPrediction { get; set; }
        public string ComponentUnitPredictionGroup { get; set; }
        public double ComponentUnitPredictionMultiplier { get; set; }
        public string ComponentInternalUnitName { get; set; }
        public int ComponentDecimals { get; set; } = 3;
        public int ComponentDefaultDecimals { get; set; } = 3;
        public ReportingTypes ComponentReportOption { get; set; }
        public ReportingOptions ComponentReportNameOfComponent { get; set; }
        public ExtinctionCoefficientTypes ComponentUseExtinction { get; set; }
        public double ComponentExtinctionCoeff { get; set; }
        public double ComponentExtinctionFactor { get; set; }
        public double ComponentExtinctionMultiplier { get; set; }
        public double ComponentExtinctCorrection { get; set; }
        public double ComponentMolecularWeight { get; set; }
        public string ComponentMolecularWeightUnit { get; set; }
        public double ComponentMolecWeightMultiplier { get; set; }
        public int ComponentExtrapolateType { get; set; }
        public double ComponentExtrapolateThreshold { get; set; }
        public bool ComponentEditable { get; set; }
        public string ComponentCorrectionName { get; set; }
        public string ComponentCorrectionText { get; set; }
        public double ComponentSqCorrelationCoeff { get; set; }
        public bool CorrectCompUsed { get; set; }

        /// <summary>1–3: polynomial order of the calibration curve; 100 or more: linear interpolation.</summary>
        public int CorrectCompPolyOrder { get; set; }

        /// <summary>1: the curve goes through zero.</summary>
        public int CorrectCompZeroTreatment { get; set; }

        /// <summary>The calibration curve's coefficients, constant first.</summary>
        public ListWithEvents<double> CorrectionPolynomial { get; } = new ListWithEvents<double>();
    }

    /// <summary>The absorbance that feeds a component: Component i is fed by the region whose RegionUsed[i] ≠ 0, else region i.</summary>
    public class QuantRegion
    {
        public RegionTypes RegionType { get; set; }
        public double RegionXStart { get; set; }
        public double RegionXEnd { get; set; }
        public BaselineTypes RegBaselineType { get; set; }
        public BaselineRangeTypes RegBaselineRange { get; set; }
        public double RegBase1Start { get; set; }
        public double RegBase1End { get; set; }
        public double RegBase2Start { get; set; }
        public double RegBase2End { get; set; }
        public double RegBaseOffset { get; set; }

        /// <summary>When set, the region's value is this equation's.</summary>
        public string RegionCompositeEquation { get; set; }
        public string RegionCompositeEquationType { get; set; }
        public ListWithEvents<int> RegionUsed { get; set; } = new ListWithEvents<int>();
        public bool RegUsePctMeasCorrect { get; set; }

        /// <summary>Fractions of the components' region values to subtract, paired with the components from the list's end.</summary>
        public ListWithEvents<double> RegionPctMeasCorrect { get; set; } = new ListWithEvents<double>();
    }

    public class QuantMeasurement
    {
        public string MeasResultType { get; set; }
        public string MeasResultTypeTranslate { get; set; }
        public string MeasName { get; set; }
        public string MeasUnitName { get; set; }
        public MeasureRegionTypes MeasRegionType { get; set; }
        public double MeasRegionXStart { get; set; }
        public double MeasRegionXEnd { get; set; }
        public BaselineTypes MeasRegBaselineType { get; set; }
        public BaselineRangeTypes MeasRegBaselineRange { get; set; }
        public double MeasRegBase1Start { get; set; }
        public double MeasRegBase1End { get; set; }
        public double MeasRegBase2Start { get; set; }
        public double MeasRegBase2End { get; set; }

        /// <summary>Negative: not rounded.</summary>
        public int MeasDecimals { get; set; } = 3;
        public ReportingTypes MeasReportOption { get; set; }
        public ReportingOptions MeasReportNameOfComponent { get; set; }
        public bool MeasUsePctMeasCorrect { get; set; }
        public ListWithEvents<double> MeasPctMeasCorrect { get; set; } = new ListWithEvents<double>();
    }

    /// <summary>A result computed from CompositeEquation.</summary>
    public class QuantComposite
    {
        public string CompositeResultType { get; set; }
        public string CompositeResultTypeTranslate { get; set; }
        public string CompositeName { get; set; }
        public string CompositeEquation { get; set; }
        public string CompositeTypeDescription { get; set; }
        public int CompositeType { get; set; }
        public string CompositeUnitName { get; set; }
        public int CompositeDecimals { get; set; } = 3;
        public ReportingTypes CompositeReportOption { get; set; }
        public ReportingOptions CompositeReportNameOfComponent { get; set; }
    }

    /// <summary>A standard; its Beers lists hold, per component, the calibration point that Calibrate made of it.</summary>
    public class QuantStandard
    {
        public string StandardName { get; set; }
        public double StandardPathlength { get; set; }
        public StandardUsageTypes StandardUsage { get; set; }
        public ListWithEvents<IDataVector> StandardData { get; } = new ListWithEvents<IDataVector>();
        public ListWithEvents<double> StandardConcentrations { get; } = new ListWithEvents<double>();
        public ListWithEvents<double> StandardBeersXValue { get; } = new ListWithEvents<double>();
        public ListWithEvents<double> StandardBeersYValue { get; } = new ListWithEvents<double>();
        public ListWithEvents<int> StandardBeersReplicateCount { get; } = new ListWithEvents<int>();

        public object Clone()
        {
            var clone = new QuantStandard { StandardName = StandardName, StandardPathlength = StandardPathlength, StandardUsage = StandardUsage };
            clone.StandardData.AddRange(StandardData);
            clone.StandardConcentrations.AddRange(StandardConcentrations);
            clone.StandardBeersXValue.AddRange(StandardBeersXValue);
            clone.StandardBeersYValue.AddRange(StandardBeersYValue);
            clone.StandardBeersReplicateCount.AddRange(StandardBeersReplicateCount);
            return clone;
        }
    }
}
