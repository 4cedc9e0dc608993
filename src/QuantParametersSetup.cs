/*
 * Builds the parameter objects that drive UV/Vis quantitation. There are fixed presets for nucleic
 * acid, protein at 280 and 205 nm, proteins and labels, and microarray, and there are custom
 * methods described by a CustomMethodParametersInfo. SetupCustomQuant sends a custom method either
 * to a basic fixed-wavelength setup or to a standard-curve setup driven by the user's equation.
 * Both create a method through IQuantMethodFactory, fill a new UVQuantParamObject and attach it as
 * QuantParameters. Each setup clears the object's default component, measurement and composite
 * lists before adding its own. Unit names, groups and multipliers come from the lazily built
 * static _unitMap, the only state kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ParamObj;
using DataStorage.Schema;
using DataStorage.SharedObjects;
using RobsonUtilities;
using QuantInterfaces;
using QuantFileFormat;
using static SupportItems.HelperItems;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    /// <summary>
    /// All members are static, and each builder returns objects it has just created, so callers may
    /// change what they get back without touching later results; the unit table is the only data
    /// kept between calls.
    /// </summary>
    public class QuantParametersSetup
    {
        /// <summary>
        /// Maps each custom-method unit to its display name, group and multiplier. It stays null
        /// until the first GetUnitInfo call fills it, and that same dictionary then serves every
        /// later lookup.
        /// </summary>
        static Dictionary<CustomMethodUnitsEnum, UnitsConversionValues> _unitMap;
        
        /// <summary>
        /// One unit's display name, its group (only Mass/Volume and Molarity occur in this class)
        /// and the base-ten multiplier that gets copied into component unit fields.
        /// </summary>
        internal class UnitsConversionValues
        {
       		public string name;
       		public string group;
       		public double multiplier;
        		
        		/// <summary>
        		/// The three arguments map in order to name, group and multiplier; none of them is
        		/// checked.
        		/// </summary>
        		public UnitsConversionValues(string n, string g, double m)
        		{
        			name = n;
        			group = g;
        			multiplier = m;
        		}
        }
        
        /// <summary>
        /// Chooses between the two custom builders. The basic builder runs when there are no
        /// standards (IsStandardCurveMethod false and StandardList null or empty), when
        /// AnalysisWavelengthSelected is true, when an analysis correction is set, or when there is
        /// no equation text. Only a method with standards, no selected wavelength, no correction
        /// and a non-empty equation reaches the standard-curve builder. Example:
        /// IsStandardCurveMethod true, AnalysisWavelengthSelected false, correction None and an
        /// equation present gives the advanced path. The same inputs with a correction set give the
        /// basic path.
        /// </summary>
        public static IQuantMethodInterface SetupCustomQuant(CustomMethodParametersInfo MethodInfo)
        {
            IQuantMethodInterface QuantMethod = null;
            // If there are standards, use an advanved method
            // If the use has decided to compute a wavelength instead of selecting one
            // use an basic method. We want to provide the formula created but we do not
            // need to use standards or some of the more advanded method features.
            if ((!(MethodInfo.IsStandardCurveMethod || (MethodInfo.StandardList != null && MethodInfo.StandardList.Count > 0))) ||
                MethodInfo.AnalysisWavelengthSelected)
            {
                // A selected analysis wavelength takes priority even when standards exist, so a
                // standards-free method and any method with AnalysisWavelengthSelected both end
                // here.
                QuantMethod = SetupCustomQuantBasic(MethodInfo);
            }
            // If we are using an analysis correction we must have a wavelength to correct
            // at to use a basic method.
            else if (MethodInfo.AnalysisCorrection != AnalysisCorrectionEnum.None)
            {
                // This point is reached only when standards are present and no wavelength is
                // selected. An AnalysisWavelength of exactly 0.0 counts as unset. The exception
                // means no method is returned, so a caller that picks a correction must also
                // supply a nonzero wavelength.
                if (MethodInfo.AnalysisWavelength == 0.0)
                {
                    // We are basically unable to convert the equations to match UVC
                    // when using analysis correction since we can not create standards.
                    throw new InvalidOperationException(
                        "Can not use analysis correction with equation methods");
                }
                // A corrected method with a nonzero wavelength goes to the basic builder, whose
                // region maps the correction onto one or two baselines.
                QuantMethod = SetupCustomQuantBasic(MethodInfo);
            }
            // if the equation created by the user isn't set use the basic method setup
            // we should have only specified formula. There is small possiblity of error
            // where the equation member is not set due to a design change in the past.
            else if (MethodInfo.AnalysisEquation == null ||
                     string.IsNullOrEmpty(MethodInfo.AnalysisEquation.Equation))
            {
                // The standard-curve builder reads AnalysisEquation.Equation without checking it.
                // A null equation object or empty text is therefore routed here so that builder is
                // never called without an equation.
                QuantMethod = SetupCustomQuantBasic(MethodInfo);
            }
            else
            {
                // We have an equation and standards so we can use a standards based
                // method.
                QuantMethod = SetupCustomQuantAdvancedStandard(MethodInfo);
            }
            // Every branch above assigns QuantMethod or throws before this return.
            return QuantMethod;
        }


        /// <summary>
        /// Builds a standard-curve method whose result comes from the user's equation rather than
        /// from a fixed wavelength. Only SetupCustomQuant calls it, and only after checking that
        /// AnalysisEquation holds non-empty text, which is why the equation is read here without a
        /// null check. The order is: general settings, pathlength, one result component, one
        /// calibration region carrying the equation, one composite per FormulaList entry, and
        /// finally attaching the parameters to the method.
        /// </summary>
        private static IQuantMethodInterface SetupCustomQuantAdvancedStandard(CustomMethodParametersInfo MethodInfo)
        {
            // The factory is asked for the Standard method type, the same enum value written into
            // QuantGeneral.MethodType just below; the two are set separately.
            IQuantMethodInterface QuantMethod = IQuantMethodFactory.CreateMethod((int)MethodTypeEnum.Standard);
            UVQuantParamObject QuantParams = new UVQuantParamObject();


            if (QuantParams != null)
            {
                QuantParams.QuantGeneral.MethodType = (int)MethodTypeEnum.Standard;

                // Apply the method ranges for the start:end wavelength for the method
                QuantParams.QuantGeneral.DisplayStartLocation =
                    MethodInfo.MeasurementStartWavelength;
                // Start and end come straight from the method info. Nothing here limits them to
                // the instrument range, unlike the A280, proteins-and-labels and microarray
                // presets.
                QuantParams.QuantGeneral.DisplayEndLocation =
                    MethodInfo.MeasurementEndWavelength;

                QuantParams.QuantGeneral.CheckMonotone = false;


                // Clear the 260 and 280 default values.
                QuantParams.QuantComponents.ComponentList.Clear();
                QuantParams.QuantMeasurements.MeasurementList.Clear();
                QuantParams.QuantComposites.CompositeList.Clear();

                // Replicate standards are combined (flag 1) and calibration is a standard curve.
                // The basic builder writes MultipleStds instead when it has standards.
                QuantParams.QuantStandards.CombineReplicateStds = 1;
                QuantParams.QuantGeneral.MethodCalibrationType =
                    (int)MethodCalibrationTypeEnum.StandardCurve;

                // Every setup in this class writes None here, the two custom builders included.
                QuantParams.QuantGeneral.CustomMethod = (int)CustomMethodTypes.None;

                // Pathlength is fixed at 1.0 as both the default and the current value. This
                // matches the literal 1 substituted for Path() in the equation below.
                QuantPathlengthInfo info = new QuantPathlengthInfo();
                info.PathlengthType = PathlengthTypes.FixedValue;
                info.DefaultPathlength = 1.0;
                info.CurrentPathlength = 1.0;
                QuantParams.QuantPathlength = info;

				// Units are looked up once from ResultUnits. The same name, group and multiplier
				// fill both the standard and the prediction unit fields, so standard and predicted
				// values share one unit.
				UnitsConversionValues u = GetUnitInfo(MethodInfo.ResultUnits);
                
                // A single component carries the result, with ResultName written into its type,
                // translated type, name and coded name fields. Extinction is
                // ReportWithoutCorrection, and no coefficient or factor is assigned.
                QuantComponent Component = new QuantComponent();
                Component.ComponentResultType = MethodInfo.ResultName;
                Component.ComponentResultTypeTranslate = MethodInfo.ResultName;
                Component.ComponentName = MethodInfo.ResultName;
                Component.ComponentCodedName = MethodInfo.ResultName;

                Component.ComponentUnitStdGroup = u.group;
                Component.ComponentUnitStd = u.name;
                Component.ComponentUnitStdMultiplier = u.multiplier;
				
                Component.ComponentUnitPredictionGroup = u.group;
                Component.ComponentUnitPrediction = u.name;
                Component.ComponentUnitPredictionMultiplier = u.multiplier;

                Component.ComponentDefaultDecimals = 1;
                Component.ComponentDecimals = 1;
                Component.ComponentReportOption = ReportingTypes.ReportComponent;


                Component.ComponentUseExtinction =
                    ExtinctionCoefficientTypes.ReportWithoutCorrection;
                // Extrapolation type Flag with threshold 0.01 is the same pair the basic builder
                // uses when standards exist, and the same pair CreateColorimetricComponent sets.
                Component.ComponentExtrapolateType =
                    (int)CalibrationExtrapolationTypes.Flag;
                Component.ComponentExtrapolateThreshold = 0.01;
                Component.ComponentReportNameOfComponent =
                    ReportingOptions.Result | ReportingOptions.Application |
                    ReportingOptions.GraphLegend;

                Component.ComponentEditable = true;
                Component.ComponentInternalUnitName = "";
                Component.ComponentCodedName = "";
                Component.ComponentCorrectionName = "";
                Component.ComponentCorrectionText = "";
                Component.ComponentSqCorrelationCoeff = 0.0;
                // Correction is used, with polynomial order 1 and zero treatment 0;
                // CreateColorimetricComponent sets the same three values.
                Component.CorrectCompUsed = true;
                Component.CorrectCompPolyOrder = 1;
                Component.CorrectCompZeroTreatment = 0;

                QuantParams.QuantComponents.ComponentList.Add(Component);


                //Create a region over which we will do the analysis wavelength hit at
                //this is created even if the measurementstartwavelength and end
                //are the same since this also performs other aspects of the
                //analysis wavelength equation like baseline selection.
                QuantRegion Region = new QuantRegion();
                // The basic builder uses a FixedWavelength region at the analysis wavelength. This
                // CalibrationRegion instead has zero X bounds and no baseline, and carries the
                // equation assigned below.
                Region.RegionType = RegionTypes.CalibrationRegion;
                Region.RegionXStart = 0;
                Region.RegionXEnd = 0;
                Region.RegBaselineType = BaselineTypes.None;
                Region.RegBaselineRange = BaselineRangeTypes.Single;
                Region.RegBase1Start = 0;
                Region.RegBase1End = 0;
                Region.RegBase2Start = 0;
                Region.RegBase2End = 0;
                Region.RegBaseOffset = 0.0;

                string eqn = MethodInfo.AnalysisEquation.Equation;
                // Every Path() in the equation becomes the literal 1, matching the fixed 1.0
                // pathlength; for example 2*Path() becomes 2*1. An equation without Path() passes
                // through unchanged.
                if (eqn.Contains("Path()"))
                {
                    eqn = eqn.Replace("Path()", "1");
                }
                
                Region.RegionCompositeEquation = eqn;
                Region.RegionCompositeEquationType = "User defined";
                // RegionUsed gets one entry, 1, as the regions in the basic builder and in the
                // nucleic-acid, A280 and A205 presets do.
                Region.RegionUsed.Add(1);
                Region.RegUsePctMeasCorrect = false;
                // Percent measurement correction is off and its list is cleared, so this region
                // carries no correction values.
                Region.RegionPctMeasCorrect.Clear();
                
                QuantParams.QuantRegions.RegionList.Add(Region);

				// Each EquationInfo becomes one user-defined composite, in list order. Its name is
				// copied into the result type, translated type and name fields, and its units are
				// kept as given. An empty list adds none, and the basic builder runs the same
				// loop.
				foreach(EquationInfo einfo in MethodInfo.FormulaList)
				{
	                QuantComposite composite = new QuantComposite();
	                composite.CompositeResultType = einfo.EquationName;
	                composite.CompositeResultTypeTranslate = einfo.EquationName;
	                composite.CompositeName = einfo.EquationName;
	                composite.CompositeEquation = einfo.Equation;
	                composite.CompositeTypeDescription = "User defined";
	                composite.CompositeType = (int)QuantInterfaces.CompositeTypeEnum.User;
	                composite.CompositeUnitName = einfo.Units;
	                QuantParams.QuantComposites.CompositeList.Add(composite);
                }

                // Set the task into quant params
                QuantMethod.QuantParameters = QuantParams;
            }
            return QuantMethod;
        }
        /// <summary>
        /// Builds the component for the proteins-and-labels preset. It is a Mass/Volume result in
        /// mg/mL shown with 3 decimals, using extinction type OneAbsEqualsOneMgPerMl with
        /// coefficient, factor and correction all 1.0. Its report options include Kind and Chart. A
        /// new instance is returned on each call.
        /// </summary>
        internal static QuantComponent CreateProteinsAndLabelsComponent()
        {
            return new QuantComponent()
            {
                ComponentResultType = "Proteins and Labels",
                ComponentResultTypeTranslate =
                    UVResources.Translatable.Strings.IDS_Protein,
                ComponentName =
                    UVResources.Translatable.Strings.IDS_ProteinsLabelComponentName,
                ComponentUnitStdGroup = "Mass/Volume",
                ComponentUnitStd = UVResources.Translatable.Strings.IDS_MilGramsPerML,
                ComponentUnitStdMultiplier = -1.0,
                ComponentUnitPredictionGroup = "Mass/Volume",
                ComponentUnitPrediction =
                    UVResources.Translatable.Strings.IDS_MilGramsPerML,
                ComponentUnitPredictionMultiplier = 0,
                ComponentDefaultDecimals = 3,
                ComponentDecimals = 3,
                ComponentReportOption = ReportingTypes.ReportComponent,
                ComponentReportNameOfComponent = ReportingOptions.Result |
                    ReportingOptions.Application | ReportingOptions.GraphLegend |
                    ReportingOptions.Kind | ReportingOptions.Chart,
                ComponentUseExtinction =
                    ExtinctionCoefficientTypes.OneAbsEqualsOneMgPerMl,
                ComponentExtinctionCoeff = 1.0,
                ComponentExtinctionFactor = 1.0,
                ComponentExtinctionMultiplier = 0.0,
                ComponentExtinctCorrection = 1.0
            };
        }

        /// <summary>
        /// Builds a fixed-wavelength method: one component for the result, one region and one
        /// measurement at AnalysisWavelength, then the user's formulas as composites. Whether
        /// standards exist (IsStandardCurveMethod or a non-empty StandardList) is tested twice with
        /// the same expression. The first test sets the calibration fields; the second chooses
        /// between extinction-based settings and flagged calibration. The method is public, so it
        /// can also be called without SetupCustomQuant's routing checks.
        /// </summary>
        public static IQuantMethodInterface SetupCustomQuantBasic(CustomMethodParametersInfo MethodInfo)
        {
            IQuantMethodInterface QuantMethod = null;
            // Create the standard UV/Vis Quant Method
            QuantMethod = IQuantMethodFactory.CreateMethod((int)MethodTypeEnum.Standard);
            UVQuantParamObject QuantParams = new UVQuantParamObject();

            if (QuantParams != null)
            {
                // << Quant General >>
                QuantParams.QuantGeneral.MethodType = (int)MethodTypeEnum.Standard;

                // Apply the method ranges for the start:end wavelength for the method
                QuantParams.QuantGeneral.DisplayStartLocation =
                    MethodInfo.MeasurementStartWavelength;
                QuantParams.QuantGeneral.DisplayEndLocation =
                    MethodInfo.MeasurementEndWavelength;
                QuantParams.QuantGeneral.CheckMonotone = false;

                // Clear the 260 and 280 default values.
                QuantParams.QuantComponents.ComponentList.Clear();
                QuantParams.QuantMeasurements.MeasurementList.Clear();
                QuantParams.QuantComposites.CompositeList.Clear();

                // With standards, calibration uses MultipleStds and replicate standards are
                // combined. Without them, these two general fields are left as the new object has
                // them.
                if ((MethodInfo.IsStandardCurveMethod ||
                    (MethodInfo.StandardList != null &&
                    MethodInfo.StandardList.Count > 0)))
                {
                    QuantParams.QuantGeneral.MethodCalibrationType =
                        (int)MethodCalibrationTypeEnum.MultipleStds;
                    QuantParams.QuantStandards.CombineReplicateStds = 1;
                }

                // Pathlength is fixed at 1.0, as in the standard-curve builder, so both custom
                // paths use the same pathlength.
                QuantPathlengthInfo info = new QuantPathlengthInfo();
                info.PathlengthType = PathlengthTypes.FixedValue;
                info.DefaultPathlength = 1.0;
                info.CurrentPathlength = 1.0;
                QuantParams.QuantPathlength = info;

                QuantParams.QuantGeneral.CustomMethod = (int)CustomMethodTypes.None;

                // The result unit fields start from ResultUnits. The no-standards branch below may
                // replace the standard-unit fields, while the prediction fields keep ResultUnits.
                UnitsConversionValues u = GetUnitInfo(MethodInfo.ResultUnits);
                
                // Create a component for the result

                QuantComponent QuantComponent = new QuantComponent();
                QuantComponent.ComponentResultType = MethodInfo.ResultName;
                QuantComponent.ComponentResultTypeTranslate = MethodInfo.ResultName;
                QuantComponent.ComponentName = MethodInfo.ResultName;
                QuantComponent.ComponentCodedName = MethodInfo.ResultName;
 
                QuantComponent.ComponentUnitStdGroup = u.group;
                QuantComponent.ComponentUnitStd = u.name;
                QuantComponent.ComponentUnitStdMultiplier = u.multiplier;
				
                QuantComponent.ComponentUnitPredictionGroup = u.group;
                QuantComponent.ComponentUnitPrediction = u.name;
                QuantComponent.ComponentUnitPredictionMultiplier = u.multiplier;

                // Set the default decimals for the component
                QuantComponent.ComponentDefaultDecimals = 1;
                QuantComponent.ComponentDecimals = 1;
                QuantComponent.ComponentReportOption = ReportingTypes.ReportComponent;

                // Without standards the result depends on an extinction value. UseExtCoeff true
                // selects a coefficient (Standard); false selects a user factor
                // (UserDefinedExtinctionFactor).
                if (!(MethodInfo.IsStandardCurveMethod ||
                    (MethodInfo.StandardList != null &&
                    MethodInfo.StandardList.Count > 0)))
                {
                    if (MethodInfo.UseExtCoeff)
                    {
                        QuantComponent.ComponentUseExtinction =
                            ExtinctionCoefficientTypes.Standard;
                    }
                    else
                    {
                        QuantComponent.ComponentUseExtinction =
                            ExtinctionCoefficientTypes.UserDefinedExtinctionFactor;
                    }

                    // Factor and coefficient are reciprocals: a UserFactor of 50 gives a
                    // coefficient of 0.02. The standard-unit fields switch to UserFactorUnits.
                    // With ResultUnits ng_per_uL and UserFactorUnits mg_per_mL, for example, the
                    // standard unit becomes mg/mL (multiplier 0) while the prediction stays ng/µL
                    // (multiplier 3).
                    if (QuantComponent.ComponentUseExtinction ==
                        ExtinctionCoefficientTypes.UserDefinedExtinctionFactor)
                    {
                        QuantComponent.ComponentExtinctionFactor = MethodInfo.UserFactor;
                        QuantComponent.ComponentExtinctionCoeff =
                            1.0 / QuantComponent.ComponentExtinctionFactor;
                        
                        UnitsConversionValues un = GetUnitInfo(MethodInfo.UserFactorUnits);
                        QuantComponent.ComponentUnitStd = un.name;
                        QuantComponent.ComponentUnitStdMultiplier = un.multiplier;
                        QuantComponent.ComponentUnitStdGroup = un.group;
                        QuantComponent.ComponentExtinctionMultiplier = un.multiplier;
                        QuantComponent.ComponentExtinctCorrection = 1.0;
                    }
                    else if (QuantComponent.ComponentUseExtinction ==
                        ExtinctionCoefficientTypes.Standard)
                    {
                        QuantComponent.ComponentExtinctionCoeff = MethodInfo.ExtCoeff;
                        QuantComponent.ComponentExtinctionFactor = 1.0 / MethodInfo.ExtCoeff;

                        UnitsConversionValues un = GetUnitInfo(MethodInfo.ExtCoeffUnits);
                        QuantComponent.ComponentUnitStd = un.name;
                        QuantComponent.ComponentUnitStdMultiplier = un.multiplier;
                        QuantComponent.ComponentUnitStdGroup = un.group;
                    }

                    QuantComponent.ComponentExtinctionMultiplier = 0.0;
                    // Molecular weight is copied as given. Only amu, Da and kDa set the unit text
                    // and multiplier below; any other MolecularWeightUnits value leaves both
                    // fields as the new component has them.
                    QuantComponent.ComponentMolecularWeight = MethodInfo.MolecularWeight;

                	if (MethodInfo.MolecularWeightUnits == MoleWeightUnitsEnum.amu)
                	{
                		QuantComponent.ComponentMolecularWeightUnit = "Atomic mass units (amu)";
                		QuantComponent.ComponentMolecWeightMultiplier = -3.0;
                	}
                	else if (MethodInfo.MolecularWeightUnits == MoleWeightUnitsEnum.Da)
                	{
                		QuantComponent.ComponentMolecularWeightUnit = "Daltons (Da)";
                		// Daltons, like amu, get -3.0 while kiloDaltons get 0.0. The multiplier
                		// shifts the weight by a power of ten relative to the others.
                		QuantComponent.ComponentMolecWeightMultiplier = -3.0;
                    }
                    else if (MethodInfo.MolecularWeightUnits == MoleWeightUnitsEnum.kDa)
                    {
                        QuantComponent.ComponentMolecularWeightUnit = "kiloDaltons";
                        QuantComponent.ComponentMolecWeightMultiplier = 0.0;
                    }
                    
                    // In the extinction case there is no extrapolation and the threshold is 0.0.
                    // This contrasts with Flag and 0.01 when standards exist.
                    QuantComponent.ComponentExtrapolateType =
                        (int)CalibrationExtrapolationTypes.NoExtrapolation;
                    QuantComponent.ComponentExtrapolateThreshold = 0.0;
                }
                else
                {
                    // With standards the component reports without extinction correction and uses
                    // Flag extrapolation with threshold 0.01, the same as the standard-curve
                    // builder's component.
                    QuantComponent.ComponentUseExtinction =
                        ExtinctionCoefficientTypes.ReportWithoutCorrection;
                    QuantComponent.ComponentExtrapolateType =
                        (int)CalibrationExtrapolationTypes.Flag;
                    QuantComponent.ComponentExtrapolateThreshold = 0.01;
                }
                
                // Both branches end with the same report options, including Kind, which the
                // standard-curve builder's component does not list.
                QuantComponent.ComponentReportNameOfComponent =
                    ReportingOptions.Result | ReportingOptions.Application |
                    ReportingOptions.GraphLegend | ReportingOptions.Kind;
                QuantParams.QuantComponents.ComponentList.Add(QuantComponent);

                //Create the analysis wavelength region.
                QuantRegion QuantRegion = new QuantRegion();
                // Start and end both equal AnalysisWavelength, so the region is a single point;
                // for example, 260 gives 260 to 260.
                QuantRegion.RegionType = RegionTypes.FixedWavelength;
                QuantRegion.RegionXStart = MethodInfo.AnalysisWavelength;
                QuantRegion.RegionXEnd = MethodInfo.AnalysisWavelength;
                
                // None is the starting value, and only the two correction types below change it.
                // With AnalysisCorrection None the region stays uncorrected and its baseline
                // positions are not written.
                QuantRegion.RegBaselineType = BaselineTypes.None;

                // The drop down in the analysis wavelength method designer isn't
                // set properly for the correctly since the enum is kind of limited
                // so select off the method correctio type and properly map the
                // analysis wavelength correction fields to the correct field.
                if (MethodInfo.AnalysisCorrection == AnalysisCorrectionEnum.AtASingleWavelength)
                {
                    // Single-wavelength correction puts both ends of baseline 1 on
                    // AnalysisCorrectionWavelengthSingle.
                    QuantRegion.RegBaselineType = BaselineTypes.OneWavelength;
                    QuantRegion.RegBase1Start = MethodInfo.AnalysisCorrectionWavelengthSingle;
                    QuantRegion.RegBase1End = MethodInfo.AnalysisCorrectionWavelengthSingle;
                }
                else if (MethodInfo.AnalysisCorrection == AnalysisCorrectionEnum.WithinARange)
                {
                    // Range correction uses two zero-width baselines. Correction wavelengths 320
                    // and 340, for example, give baseline 1 at 320–320 and baseline 2 at 340–340.
                    QuantRegion.RegBaselineType = BaselineTypes.TwoWavelengths;
                    QuantRegion.RegBase1Start = MethodInfo.AnalysisCorrectionWavelengthOne;
                    QuantRegion.RegBase1End = MethodInfo.AnalysisCorrectionWavelengthOne;
                    QuantRegion.RegBase2Start = MethodInfo.AnalysisCorrectionWavelengthTwo;
                    QuantRegion.RegBase2End = MethodInfo.AnalysisCorrectionWavelengthTwo;
                }

                QuantRegion.RegBaselineRange = BaselineRangeTypes.Single;
                QuantRegion.RegUsePctMeasCorrect = false;
                // RegionUsed receives the single value 1 and percent correction stays off, as in
                // the standard-curve builder's region.
                QuantRegion.RegionUsed.Add(1);
                QuantParams.QuantRegions.RegionList.Add(QuantRegion);


                // One reported absorbance measurement at the same wavelength as the region. Its
                // internal type and name stay AnalysisWL, while the displayed type shows the
                // wavelength with no decimals. F0 rounds, so 259.6 becomes A(260) and 280 becomes
                // A(280).
                QuantMeasurement QuantMeasurement = new QuantMeasurement();
                QuantMeasurement.MeasResultType = "AnalysisWL";
                QuantMeasurement.MeasResultTypeTranslate = "A(" +
                    MethodInfo.AnalysisWavelength.ToString("F0") + ")";
                QuantMeasurement.MeasName = QuantMeasurement.MeasResultType;
                QuantMeasurement.MeasRegionType =
                    MeasureRegionTypes.FixedWavelength;
                QuantMeasurement.MeasRegionXStart = MethodInfo.AnalysisWavelength;
                QuantMeasurement.MeasRegionXEnd = MethodInfo.AnalysisWavelength;
                // Baseline settings are copied from the region just built, so the measurement
                // applies the same correction. This copy must stay after the correction mapping
                // above, or it would pick up the None values.
                QuantMeasurement.MeasRegBaselineType = QuantRegion.RegBaselineType;
                QuantMeasurement.MeasRegBase1Start = QuantRegion.RegBase1Start;
                QuantMeasurement.MeasRegBase1End = QuantRegion.RegBase1End;
                QuantMeasurement.MeasRegBase2Start = QuantRegion.RegBase2Start;
                QuantMeasurement.MeasRegBase2End = QuantRegion.RegBase2End;
                QuantMeasurement.MeasDecimals = 3;
                QuantMeasurement.MeasReportOption = ReportingTypes.ReportIt;
                QuantMeasurement.MeasReportNameOfComponent = ReportingOptions.Result |
                    ReportingOptions.Application | ReportingOptions.GraphLegend;
                // The unit text is the translated short absorbance string, as in
                // CreateWavelengthMeasurement, not the literal Abs used by the A205 and dye
                // measurements.
                QuantMeasurement.MeasUnitName = UVResources.Translatable.Strings.IDS_AbsorbanceShort;
                QuantMeasurement.MeasUsePctMeasCorrect = false;
                QuantParams.QuantMeasurements.MeasurementList.Add(QuantMeasurement);
                
                // go through each equation in the formula list.
                foreach (EquationInfo einfo in MethodInfo.FormulaList)
                {
                    // This is the same loop as in the standard-curve builder: one user-defined
                    // composite per FormulaList entry, in list order.
                    QuantComposite composite = new QuantComposite();
                    composite.CompositeResultType = einfo.EquationName;
                    composite.CompositeResultTypeTranslate = einfo.EquationName;
                    composite.CompositeName = einfo.EquationName;
                    composite.CompositeEquation = einfo.Equation;
                    composite.CompositeTypeDescription = "User defined";
                    composite.CompositeType = (int)QuantInterfaces.CompositeTypeEnum.User;
                    composite.CompositeUnitName = einfo.Units;
                    QuantParams.QuantComposites.CompositeList.Add(composite);
                }           

                // Set the task into quant params
                QuantMethod.QuantParameters = QuantParams;
            }
            return QuantMethod;
        }

        /// <summary>
        /// Returns the nucleic-acid preset. The display range is a fixed 220–350 with no instrument
        /// query, and the pathlength is 10.0. The nucleic-acid component has factor 50, which gives
        /// coefficient 0.02. Absorbance is measured at 230, 260 and 280, the region sits at 260,
        /// and two ratio composites are derived from those measurements.
        /// </summary>
        public static ParamObject SetupQuantParametersForNucleicAcid()
        {
            UVQuantParamObject QuantParams = new UVQuantParamObject();
            QuantParams.QuantGeneral.MethodType = (int)MethodTypeEnum.Standard;
            QuantParams.QuantComponents.ComponentList.Clear();
            QuantParams.QuantGeneral.DisplayStartLocation = 220;
            QuantParams.QuantGeneral.DisplayEndLocation = 350;
            QuantParams.QuantMeasurements.MeasurementList.Clear();
            QuantParams.QuantComposites.CompositeList.Clear();

            QuantParams.QuantGeneral.CustomMethod = (int)CustomMethodTypes.None;

            QuantPathlengthInfo info = new QuantPathlengthInfo();
            info.PathlengthType = PathlengthTypes.FixedValue;
            // Pathlength is 10.0 here and in the A280 and proteins-and-labels presets; the A205,
            // microarray and custom setups use 1.0.
            info.DefaultPathlength = 10.0;
            info.CurrentPathlength = 10.0;
            QuantParams.QuantPathlength = info;

            QuantComponent NucleicAcid = CreateNucleicAcidComponent(50.0);
            QuantParams.QuantComponents.ComponentList.Add(NucleicAcid);

            //Create the wavelength range of interest.
            //the region is created even if 260
            //and 280 are the same wavelength.
            QuantRegion Region = new QuantRegion();
            Region.RegionType = RegionTypes.FixedWavelength;
            Region.RegionXStart = 260;
            Region.RegionXEnd = 260;
            Region.RegBaselineType = BaselineTypes.None;
            Region.RegBaselineRange = BaselineRangeTypes.Single;
            // RegionUsed is replaced with a fresh list before 1 is added, so it holds exactly one
            // entry whatever the constructor put there.
            Region.RegionUsed = new ListWithEvents<int>();
            Region.RegionUsed.Add(1);
            QuantParams.QuantRegions.RegionList.Add(Region);

            //Create the wavelength measurements.

            // Resource shouldn't be translated because it must be English always
            QuantMeasurement m230 = new QuantMeasurement();


            #region 01. MeasResultTypeTranslate
            m230.MeasResultType = "A230";
            m230.MeasResultTypeTranslate = "A230";
            #endregion MeasResultTypeTranslate

            #region 02. MeasName
            m230.MeasName = "A230";
            #endregion MeasName

            #region 05. MeasRegionType
            m230.MeasRegionType = MeasureRegionTypes.FixedWavelength;
            #endregion MeasRegionType

            #region 06. MeasRegionXStart
            m230.MeasRegionXStart = 230;
            #endregion MeasRegionXStart

            #region 07. MeasRegionXEnd
            m230.MeasRegionXEnd = 230;
            #endregion MeasRegionXEnd

            #region 13. MeasDecimals
            m230.MeasDecimals = 3;
            #endregion MeasDecimals

            #region 14. MeasRegBaselineType
            m230.MeasRegBaselineType = BaselineTypes.None;
            #endregion MeasRegBaselineType

            #region 16. MeasReportOption
            // A230 is measured but kept out of the results; it exists to supply the denominator of
            // the 260/230 composite below.
            m230.MeasReportOption = ReportingTypes.DoNotIncludeInResults;
            #endregion MeasReportOption

            #region 18. MeasUnitName
            m230.MeasUnitName =
                UVResources.Translatable.Strings.IDS_AbsorbanceShort;
            #endregion MeasUnitName

            #region 19. MeasReportNameOfComponent
            m230.MeasReportNameOfComponent = ReportingOptions.Result |
                ReportingOptions.Application | ReportingOptions.GraphLegend;
            #endregion MeasReportNameOfComponent
            QuantParams.QuantMeasurements.MeasurementList.Add(m230);


            #region 01. MeasResultTypeTranslate
            QuantMeasurement m260 = new QuantMeasurement();
            m260.MeasResultType = "A260";
            m260.MeasResultTypeTranslate = "A260";
            #endregion MeasResultTypeTranslate

            #region 02. MeasName
            m260.MeasName = "A260";
            #endregion MeasName

            #region 05. MeasRegionType
            m260.MeasRegionType = MeasureRegionTypes.FixedWavelength;
            #endregion MeasRegionType

            #region 06. MeasRegionXStart
            m260.MeasRegionXStart = 260;
            #endregion MeasRegionXStart

            #region 07. MeasRegionXEnd
            m260.MeasRegionXEnd = 260;
            #endregion MeasRegionXEnd

            #region 13. MeasDecimals
            m260.MeasDecimals = 3;
            #endregion MeasDecimals

            #region 14. MeasRegBaselineType
            m260.MeasRegBaselineType = BaselineTypes.None;
            #endregion MeasRegBaselineType

            #region 16. MeasReportOption
            m260.MeasReportOption = ReportingTypes.ReportIt;
            #endregion MeasReportOption

            #region 18. MeasUnitName
            m260.MeasUnitName =
                UVResources.Translatable.Strings.IDS_AbsorbanceShort;
            #endregion MeasUnitName

            #region 19. MeasReportNameOfComponent
            // A260 and A280 report only the Result option here. A230 and the shared
            // Create260Measurement/Create280Measurement helpers also list Application and
            // GraphLegend.
            m260.MeasReportNameOfComponent = ReportingOptions.Result;
            #endregion MeasReportNameOfComponent

            QuantParams.QuantMeasurements.MeasurementList.Add(m260);

            #region 01. MeasResultTypeTranslate
            QuantMeasurement m280 = new QuantMeasurement();
            m280.MeasResultType = "A280";
            m280.MeasResultTypeTranslate = "A280";
            #endregion MeasResultTypeTranslate

            #region 02. MeasName
            m280.MeasName = "A280";
            #endregion MeasName

            #region 05. MeasRegionType
            m280.MeasRegionType = MeasureRegionTypes.FixedWavelength;
            #endregion MeasRegionType

            #region 06. MeasRegionXStart
            m280.MeasRegionXStart = 280;
            #endregion MeasRegionXStart

            #region 07. MeasRegionXEnd
            m280.MeasRegionXEnd = 280;
            #endregion MeasRegionXEnd

            #region 13. MeasDecimals
            m280.MeasDecimals = 3;
            #endregion MeasDecimals

            #region 14. MeasRegBaselineType
            m280.MeasRegBaselineType = BaselineTypes.None;
            #endregion MeasRegBaselineType

            #region 16. MeasReportOption
            m280.MeasReportOption = ReportingTypes.ReportIt;
            #endregion MeasReportOption

            #region 18. MeasUnitName
            m280.MeasUnitName =
                UVResources.Translatable.Strings.IDS_AbsorbanceShort;
            #endregion MeasUnitName

            #region 19. MeasReportNameOfComponent
            m280.MeasReportNameOfComponent = ReportingOptions.Result;
            #endregion MeasReportNameOfComponent
            QuantParams.QuantMeasurements.MeasurementList.Add(m280);

            //Create the composite for comparision
            QuantComposite Composite = new QuantComposite();
            
            #region 01. CompositeResultTypeTranslate
            // The composite equations refer to measurements as M(name), using the names A260, A230
            // and A280 given above. Renaming a measurement means editing these equations as well.
            Composite.CompositeResultType = "260/230";
            Composite.CompositeResultTypeTranslate = "260/230";
            #endregion CompositeResultTypeTranslate

            #region 02. CompositeName
            Composite.CompositeName = "260/230";
            #endregion CompositeName

            #region 03. CompositeDecimals
            // Ratios are shown with 2 decimals, while the measurements above use 3.
            Composite.CompositeDecimals = 2;
            #endregion CompositeDecimals

            #region 05. CompositeEquation
            Composite.CompositeEquation = "M(A260)/M(A230)";
            #endregion CompositeEquation

            #region 07. CompositeReportOption
            Composite.CompositeReportOption = ReportingTypes.ReportIt;
            #endregion CompositeReportOption

            #region 09. CompositeReportNameOfComponent
            Composite.CompositeReportNameOfComponent = ReportingOptions.Result;
            #endregion CompositeReportNameOfComponent

            QuantParams.QuantComposites.CompositeList.Add(Composite);
            
            
            // Composite2 ends up with the same field values that Create260_280Composite returns.
            QuantComposite Composite2 = new QuantComposite();

            #region 01. CompositeResultTypeTranslate
            Composite2.CompositeResultType = "260/280";
            Composite2.CompositeResultTypeTranslate = "260/280";
            #endregion CompositeResultTypeTranslate

            #region 02. CompositeName
            Composite2.CompositeName = "260/280";
            #endregion CompositeName

            #region 03. CompositeDecimals
            Composite2.CompositeDecimals = 2;
            #endregion CompositeDecimals

            #region 05. CompositeEquation
            Composite2.CompositeEquation = "M(A260)/M(A280)";
            #endregion CompositeEquation

            #region 07. CompositeReportOption
            Composite2.CompositeReportOption = ReportingTypes.ReportIt;
            #endregion CompositeReportOption

            #region 09. CompositeReportNameOfComponent
            Composite2.CompositeReportNameOfComponent = ReportingOptions.Result;
            #endregion CompositeReportNameOfComponent

            QuantParams.QuantComposites.CompositeList.Add(Composite2);
            // The object is returned through the ParamObject return type; code that needs the
            // UV-specific members has to treat it as UVQuantParamObject again.
            return QuantParams;
        }

        /// <summary>
        /// Returns the protein A280 preset. The display runs from the larger of 220 and the
        /// instrument minimum up to a fixed 350, and the pathlength is 10.0. It has a protein
        /// component with extinction type OneAbsEqualsOneMgPerMl, a single-point region at 280,
        /// A260 and A280 measurements from the shared helpers, and the 260/280 ratio.
        /// </summary>
        public static ParamObject SetupDefaultQuantParametersForProteinA280()
        {
            UVQuantParamObject QuantParams = new UVQuantParamObject();
            if (QuantParams != null)
            {
                QuantParams.QuantGeneral.MethodType = (int)MethodTypeEnum.Standard;

                // Clear the default values.
                QuantParams.QuantComponents.ComponentList.Clear();

                // Verify that the method settings are not outside the wavelength range
                // for the instrument.
                double MinWavelength;
                double MaxWavelength;
                // Only the minimum returned here affects this preset; the end of the display range
                // is set to 350 regardless.
                GetInstrumentMinMaxWavelength(out MinWavelength, out MaxWavelength);
                // Math.Max keeps the start at 220 unless the instrument's reported minimum is
                // higher.
                QuantParams.QuantGeneral.DisplayStartLocation =
                    Math.Max(220, MinWavelength);
                QuantParams.QuantGeneral.DisplayEndLocation = 350;
                QuantParams.QuantGeneral.CheckMonotone = false;
                QuantParams.QuantMeasurements.MeasurementList.Clear();
                QuantParams.QuantComposites.CompositeList.Clear();

                QuantParams.QuantGeneral.CustomMethod = (int)CustomMethodTypes.None;

                QuantPathlengthInfo info = new QuantPathlengthInfo();
                info.PathlengthType = PathlengthTypes.FixedValue;
                info.DefaultPathlength = 10.0;
                info.CurrentPathlength = 10.0;
                QuantParams.QuantPathlength = info;

                //Create the proteinA280 component.
                QuantComponent Component = CreateProteinA280Component();
                QuantParams.QuantComponents.ComponentList.Add(Component);

                //Create the wavelength range of interest.
                //the region is created even if 260 and 280 are the same wavelength.
                QuantRegion Region = CreateIntRegion(280, 280, new int[] { 1 } );
                QuantParams.QuantRegions.RegionList.Add(Region);

                //Create the wavelength measurements.
                QuantMeasurement m260 = Create260Measurement();
                // A260 is added before A280. Both come from CreateWavelengthMeasurement with 3
                // decimals, and they supply the 260/280 composite below.
                QuantParams.QuantMeasurements.MeasurementList.Add(m260);

                QuantMeasurement m280 = Create280Measurement();
                QuantParams.QuantMeasurements.MeasurementList.Add(m280);

                //Create the composite for comparision
                QuantComposite Composite = Create260_280Composite();
                QuantParams.QuantComposites.CompositeList.Add(Composite);
            }
            return QuantParams;
        }

        /// <summary>
        /// Builds the protein A205 preset with single-standard calibration in absorbance mode.
        /// sampleType chooses the post-correction by exact, case-sensitive string match:
        /// ProteinA205Method31 applies factor 31, ProteinA205MethodScopes applies an equation, and
        /// ProteinA205MethodOther applies ExtinctionValue as the factor. Any other string leaves
        /// the post-correction fields as the new object has them, and ExtinctionValue is read only
        /// in the Other case.
        /// </summary>
        public static ParamObject SetupQuantParametersForProteinA205(string sampleType, float ExtinctionValue)
        {
            UVQuantParamObject QuantParams = new UVQuantParamObject();
            if (QuantParams != null)
            {
                // Set Custom Method flag to false to make operator clear procedure during save operations
                QuantParams.QuantGeneral.CustomMethod = (int)CustomMethodTypes.None;

                // Set to Standard Mode
                QuantParams.QuantGeneral.MethodType = (int)MethodTypeEnum.Standard;
                // SingleStd calibration, unlike the MultipleStds or StandardCurve types the custom
                // builders set when they have standards.
                QuantParams.QuantGeneral.MethodCalibrationType =
                    (int)MethodCalibrationTypeEnum.SingleStd;
                QuantParams.QuantGeneral.ScanMode = (int)ScanModeTypeEnum.Absorbance;
                QuantParams.QuantGeneral.CheckMonotone = false;

                if (sampleType == "ProteinA205Method31")
                {
                    QuantParams.QuantGeneral.InsightPostCorrect =
                        PostCorrectionTypes.Factor;
                    QuantParams.QuantGeneral.InsightPostFactor = 31.0;
                }
                else if (sampleType == "ProteinA205MethodScopes")
                {
                    QuantParams.QuantGeneral.InsightPostCorrect =
                        PostCorrectionTypes.Equation;
                    // Arithmetic example: if Y(280,340) is half of Y(205,340), the expression
                    // gives 27 + 120 × 0.5 = 87.
                    QuantParams.QuantGeneral.InsightPostEquation =
                        "27 + (120 * Y(280,340) / Y(205,340))";
                }
                else if (sampleType == "ProteinA205MethodOther")
                {
                    QuantParams.QuantGeneral.InsightPostCorrect =
                        PostCorrectionTypes.Factor;
                    // The float ExtinctionValue widens to double exactly; 31.5f stays 31.5.
                    QuantParams.QuantGeneral.InsightPostFactor = ExtinctionValue;
                }
                
                // Clear components, measurements ...
                QuantParams.QuantComponents.ComponentList.Clear();
                QuantParams.QuantMeasurements.MeasurementList.Clear();
                QuantParams.QuantComposites.CompositeList.Clear();

                QuantPathlengthInfo info = new QuantPathlengthInfo();
                info.PathlengthType = PathlengthTypes.FixedValue;
                // Pathlength is 1.0 here, versus 10.0 in the nucleic-acid and A280 presets.
                info.DefaultPathlength = 1.0;
                info.CurrentPathlength = 1.0;
                QuantParams.QuantPathlength = info;

                // Unlike CreateProteinA280Component, this component reports to Chart, Excel, Kind,
                // Result and LogFile and leaves out Application and GraphLegend. Units are mg/mL
                // with multipliers 0.0 for both standard and prediction.
                QuantComponent Component = new QuantComponent();
                Component.ComponentResultType = "Protein A205";
                Component.ComponentResultTypeTranslate = UVResources.Translatable.Strings.IDS_Protein;
                Component.ComponentName = UVResources.Translatable.Strings.IDS_Protein;

                Component.ComponentUnitStdGroup = "Mass/Volume";
                Component.ComponentUnitStd = UVResources.Translatable.Strings.IDS_MilGramsPerML;

                Component.ComponentUnitStdMultiplier = 0.0;

                Component.ComponentUnitPredictionGroup = "Mass/Volume";
                Component.ComponentUnitPrediction = UVResources.Translatable.Strings.IDS_MilGramsPerML;
                Component.ComponentUnitPredictionMultiplier = 0.0;
                Component.ComponentDefaultDecimals = 3;
                Component.ComponentDecimals = 3;
                Component.ComponentReportOption = ReportingTypes.ReportComponent;
                Component.ComponentReportNameOfComponent = ReportingOptions.Chart |
                ReportingOptions.Excel | ReportingOptions.Kind | ReportingOptions.Result |
                ReportingOptions.LogFile;
                Component.ComponentUseExtinction = ExtinctionCoefficientTypes.OneAbsEqualsOneMgPerMl;
                Component.ComponentExtinctionCoeff = 1.0;
                Component.ComponentExtinctionFactor = 1.0;
                Component.ComponentExtinctionMultiplier = 0.0;
                Component.ComponentExtinctCorrection = 1.0;
                QuantParams.QuantComponents.ComponentList.Add(Component);

                // The region sits at 205 with a one-wavelength baseline whose two ends are both at
                // 340.
                QuantRegion Region = new QuantRegion();
                Region.RegionType = RegionTypes.FixedWavelength;
                Region.RegionXStart = 205;
                Region.RegionXEnd = 205;
                Region.RegBaselineType = BaselineTypes.OneWavelength;
                Region.RegBaselineRange = BaselineRangeTypes.Single;
                Region.RegBase1Start = 340;
                Region.RegBase1End = 340;
                Region.RegionUsed = new ListWithEvents<int>();
                Region.RegionUsed.Add(1);
                QuantParams.QuantRegions.RegionList.Add(Region);

                // Three measurements follow. Axxx and A205 both sit at 205, but only A205 is
                // reported; A280 is reported at 280. All three carry MeasDecimals -100 and the
                // literal unit text Abs rather than the translated absorbance string.
                QuantMeasurement Measurement = new QuantMeasurement();
                Measurement.MeasResultType = "Axxx";
                Measurement.MeasResultTypeTranslate = "Axxx";
                Measurement.MeasName = "Axxx";
                Measurement.MeasRegionType = MeasureRegionTypes.FixedWavelength;
                Measurement.MeasRegionXStart = 205;
                Measurement.MeasRegionXEnd = 205;
                Measurement.MeasRegBaselineType = BaselineTypes.None;
                Measurement.MeasReportOption = ReportingTypes.DoNotIncludeInResults;
                Measurement.MeasDecimals = -100;
                Measurement.MeasReportNameOfComponent = ReportingOptions.Result |
                    ReportingOptions.LogFile | ReportingOptions.Excel;
                Measurement.MeasUnitName = "Abs";
                QuantParams.QuantMeasurements.MeasurementList.Add(Measurement);

                QuantMeasurement Measurement1 = new QuantMeasurement();
                Measurement1.MeasResultType = "A205";
                Measurement1.MeasResultTypeTranslate = "A205";
                Measurement1.MeasName = "A205";
                Measurement1.MeasRegionType = MeasureRegionTypes.FixedWavelength;
                Measurement1.MeasRegionXStart = 205;
                Measurement1.MeasRegionXEnd = 205;
                Measurement1.MeasRegBaselineType =
                    BaselineTypes.None;
                Measurement1.MeasReportOption = ReportingTypes.ReportIt;
                Measurement1.MeasDecimals = -100;
                Measurement1.MeasReportNameOfComponent = ReportingOptions.Result |
                    ReportingOptions.LogFile | ReportingOptions.Excel;
                Measurement1.MeasUnitName = "Abs";
                QuantParams.QuantMeasurements.MeasurementList.Add(Measurement1);

                QuantMeasurement Measurement2 = new QuantMeasurement();
                Measurement2.MeasResultType = "A280";
                Measurement2.MeasResultTypeTranslate = "A280";
                Measurement2.MeasName = "A280";
                Measurement2.MeasRegionType = MeasureRegionTypes.FixedWavelength;
                Measurement2.MeasRegionXStart = 280;
                Measurement2.MeasRegionXEnd = 280;
                Measurement2.MeasRegBaselineType = BaselineTypes.None;
                Measurement2.MeasReportOption = ReportingTypes.ReportIt;
                Measurement2.MeasDecimals = -100;
                Measurement2.MeasReportNameOfComponent = ReportingOptions.Result |
                    ReportingOptions.LogFile | ReportingOptions.Excel;
                Measurement2.MeasUnitName = "Abs";
                QuantParams.QuantMeasurements.MeasurementList.Add(Measurement2);
            }
            return QuantParams;
        }

        /// <summary>
        /// Returns a preset typed as object. Its display range and 10.0 pathlength match the A280
        /// preset, and it has a single proteins-and-labels component. It adds no region,
        /// measurement or composite, so those lists stay empty after the clears.
        /// </summary>
        internal static object SetupDefaultQuantParametersForProteinsAndLabels()
        {
            UVQuantParamObject QuantParams = new UVQuantParamObject();
            if (QuantParams != null)
            {
                #region [Components Channel] << proteins and labels >>
                QuantParams.QuantGeneral.MethodType =
                    (int)MethodTypeEnum.Standard;

                // Clear the default values.
                QuantParams.QuantComponents.ComponentList.Clear();

                // Verify that the method settings are not outside the
                // wavelength range for the instrument.
                double MinWavelength;
                double MaxWavelength;
                GetInstrumentMinMaxWavelength(out MinWavelength, out MaxWavelength);
                // Same instrument-limited start and fixed 350 end as the A280 preset.
                QuantParams.QuantGeneral.DisplayStartLocation =
                    Math.Max(220, MinWavelength);
                QuantParams.QuantGeneral.DisplayEndLocation = 350;
                QuantParams.QuantGeneral.CheckMonotone = false;
                QuantParams.QuantMeasurements.MeasurementList.Clear();
                QuantParams.QuantComposites.CompositeList.Clear();

                QuantParams.QuantGeneral.CustomMethod = (int)CustomMethodTypes.None;

                QuantPathlengthInfo info = new QuantPathlengthInfo();
                info.PathlengthType = PathlengthTypes.FixedValue;
                info.DefaultPathlength = 10.0;
                info.CurrentPathlength = 10.0;
                QuantParams.QuantPathlength = info;

                QuantComponent Component = CreateProteinsAndLabelsComponent();
                QuantParams.QuantComponents.ComponentList.Add(Component);
                #endregion [Components Channel] << proteins and labels >>
            }
            return QuantParams;
        }


        /// <summary>
        /// Builds the microarray preset: a nucleic-acid component with factor 50, a 1.0 pathlength,
        /// A260 and A280 measurements with percent correction turned on, a 260 region with two zero
        /// corrections, and the 260/280 ratio. The display range is clamped on both sides: an
        /// instrument reporting 190–1100 gives 220–750, and one reporting 230–700 gives 230–700.
        /// </summary>
        public static ParamObject SetupDefaultQuantParametersForMicroArray()
        {
            UVQuantParamObject QuantParams = new UVQuantParamObject();
            QuantParams.QuantGeneral.MethodType = (int)MethodTypeEnum.Standard;

            // Verify that the method settings are not outside the wavelength range
            // for the instrument; keep 260 and 280 in range.
            double MinWavelength;
            double MaxWavelength;
            GetInstrumentMinMaxWavelength(out MinWavelength, out MaxWavelength);
            QuantParams.QuantGeneral.DisplayStartLocation =
                Math.Max(220, MinWavelength);
            QuantParams.QuantGeneral.DisplayEndLocation =
                Math.Min(750, MaxWavelength);
            QuantParams.QuantComponents.ComponentList.Clear();
            QuantParams.QuantMeasurements.MeasurementList.Clear();
            QuantParams.QuantComposites.CompositeList.Clear();
            // Only this preset also clears RegionList before building its own region.
            QuantParams.QuantRegions.RegionList.Clear();

            QuantParams.QuantGeneral.CustomMethod = (int)CustomMethodTypes.None;

            //Create the component nucleic Acid
            QuantComponent Component = CreateNucleicAcidComponent(50.0);
            QuantParams.QuantComponents.ComponentList.Add(Component);

            //Create the pathlength
            QuantPathlengthInfo info = new QuantPathlengthInfo();
            info.PathlengthType = PathlengthTypes.FixedValue;
            info.DefaultPathlength = 1.0;
            info.CurrentPathlength = 1.0;
            QuantParams.QuantPathlength = info;

            //Create the 260 wavelength measurement
            QuantMeasurement m260 = Create260Measurement();
            // Percent correction is switched on with two 0.0 entries on each measurement, the same
            // count CreateRegion puts on the region below. A fresh list replaces whatever the
            // helper left on the measurement.
            m260.MeasUsePctMeasCorrect = true;
            m260.MeasPctMeasCorrect = new ListWithEvents<double>();
            m260.MeasPctMeasCorrect.Add(0.0);
            m260.MeasPctMeasCorrect.Add(0.0);
            QuantParams.QuantMeasurements.MeasurementList.Add(m260);
            
            //Create the 280 wavelength measurement
            QuantMeasurement m280 = Create280Measurement();
            m280.MeasUsePctMeasCorrect = true;
            m280.MeasPctMeasCorrect = new ListWithEvents<double>();
            m280.MeasPctMeasCorrect.Add(0.0);
            m280.MeasPctMeasCorrect.Add(0.0);
            QuantParams.QuantMeasurements.MeasurementList.Add(m280);
            
            //Create the wavelength range of interest.
            //the region is created even if 260 and 280 are the same wavelength.
            QuantRegion Region = CreateRegion(260, 260, new double[] { 0, 0 } );
            // This region comes from the three-argument CreateRegion. Percent correction is
            // therefore on with two zeros, there is no baseline, and RegionUsed is left as
            // constructed.
            QuantParams.QuantRegions.RegionList.Add(Region);

            //Create the composite for compairision
            QuantComposite Composite = Create260_280Composite();
            QuantParams.QuantComposites.CompositeList.Add(Composite);
            return QuantParams;
        }

        /// <summary>
        /// Protein component for A280 readings, using mg/mL for both standard and prediction
        /// (multipliers 0.0) with 3 decimals. Extinction is OneAbsEqualsOneMgPerMl with
        /// coefficient, factor and correction 1.0 and extinction multiplier 0.0. Each call returns
        /// a new instance.
        /// </summary>
        public static QuantComponent CreateProteinA280Component()
        {
            return new QuantComponent()
            {
                ComponentResultType = "Protein A280",
                ComponentResultTypeTranslate =
                    UVResources.Translatable.Strings.IDS_Protein,
                ComponentName = UVResources.Translatable.Strings.IDS_ProteinA280,
                ComponentUnitStdGroup = "Mass/Volume",
                ComponentUnitStd = UVResources.Translatable.Strings.IDS_MilGramsPerML,
                ComponentUnitStdMultiplier = 0.0,
                ComponentUnitPredictionGroup = "Mass/Volume",
                ComponentUnitPrediction = UVResources.Translatable.Strings.IDS_MilGramsPerML,
                ComponentUnitPredictionMultiplier = 0.0,
                ComponentDefaultDecimals = 3,
                ComponentDecimals = 3,
                ComponentReportOption = ReportingTypes.ReportComponent,
                ComponentReportNameOfComponent = ReportingOptions.Result |
                    ReportingOptions.Application | ReportingOptions.GraphLegend |
                    ReportingOptions.Kind | ReportingOptions.Chart,
                ComponentUseExtinction = ExtinctionCoefficientTypes.OneAbsEqualsOneMgPerMl,
                ComponentExtinctionCoeff = 1.0,
                ComponentExtinctionFactor = 1.0,
                ComponentExtinctionMultiplier = 0.0,
                ComponentExtinctCorrection = 1.0,
            };
        }

        /// <summary>
        /// The 280 nm absorbance measurement named A280, with all three name fields set to A280 by
        /// CreateWavelengthMeasurement.
        /// </summary>
        public static QuantMeasurement Create280Measurement()
        {
            return CreateWavelengthMeasurement(280.0, "A280");
        }
        
        /// <summary>
        /// The 260 nm counterpart, named A260, which the 260/280 composite divides by A280.
        /// </summary>
        public static QuantMeasurement Create260Measurement()
        {
            return CreateWavelengthMeasurement(260.0, "A260");
        }

        /// <summary>
        /// The 260/280 ratio composite, shown with 2 decimals; its equation divides measurement
        /// A260 by A280. The A280 and microarray presets use it.
        /// </summary>
        public static QuantComposite Create260_280Composite()
        {
            return new QuantComposite()
            {
                CompositeResultType = "260/280",
                CompositeResultTypeTranslate = "260/280",
                CompositeName = "260/280",
                CompositeDecimals = 2,
                CompositeEquation = "M(A260)/M(A280)",
                CompositeReportOption = ReportingTypes.ReportIt,
                CompositeReportNameOfComponent = ReportingOptions.Result
            };
        }

        
        /// <summary>
        /// Returns the name, group and multiplier for a unit, building the table on first use.
        /// Apart from IU, each multiplier equals log10 of how many of that unit make one g/L
        /// (Mass/Volume) or one M (Molarity). For example, 1 g/L is 1000 mg/L, so mg/L is 3, and 1
        /// M is 1000000 µM, so µM is 6.
        /// </summary>
        private static UnitsConversionValues GetUnitInfo(CustomMethodUnitsEnum units)
        {
        	if (_unitMap == null)
        	{
        		// Dictionary.Add throws on a repeated key, so each enum value may appear only once
        		// in this block; adding a unit takes one more Add line here.
        		_unitMap = new Dictionary<CustomMethodUnitsEnum, UnitsConversionValues>();
        		// 1 ng/µL equals 1 mg/L, hence the same multiplier of 3.
        		_unitMap.Add(CustomMethodUnitsEnum.ng_per_uL, new UnitsConversionValues("ng/\u00b5L",
        		                                              "Mass/Volume", 3.0));
        		
        		_unitMap.Add(CustomMethodUnitsEnum.M, new UnitsConversionValues("M",
        		                                              "Molarity", 0.0));
        		_unitMap.Add(CustomMethodUnitsEnum.moles_per_L, new UnitsConversionValues("moles/L",
        		                                              "Molarity", 0.0));
        		_unitMap.Add(CustomMethodUnitsEnum.mM, new UnitsConversionValues("mM",
        		                                              "Molarity", 3.0));

        		_unitMap.Add(CustomMethodUnitsEnum.uM, new UnitsConversionValues("\u00b5M",
        		                                              "Molarity", 6.0));
                // 1 pmole/µL equals 1 µM, hence the same multiplier of 6.
                _unitMap.Add(CustomMethodUnitsEnum.pmole_per_uL, new UnitsConversionValues("pmole/µL",
                                                      "Molarity", 6.0));
				
        		_unitMap.Add(CustomMethodUnitsEnum.nM, new UnitsConversionValues("nM",
        		                                              "Molarity", 9.0));
				
        		_unitMap.Add(CustomMethodUnitsEnum.g_per_L, new UnitsConversionValues("g/L",
        		                                              "Mass/Volume", 0.0));
        		_unitMap.Add(CustomMethodUnitsEnum.mg_per_L, new UnitsConversionValues("mg/L",
        		                                              "Mass/Volume", 3.0));
        		_unitMap.Add(CustomMethodUnitsEnum.ug_per_L, new UnitsConversionValues("µg/L",
        		                                              "Mass/Volume", 6.0));
				
        		// 1 g/L is 0.001 g/mL, so g/mL gets a negative exponent, -3.
        		_unitMap.Add(CustomMethodUnitsEnum.g_per_mL, new UnitsConversionValues("g/mL",
        		                                              "Mass/Volume", -3.0));
        		_unitMap.Add(CustomMethodUnitsEnum.mg_per_mL, new UnitsConversionValues("mg/mL",
        		                                            "Mass/Volume", 0.0));
        		_unitMap.Add(CustomMethodUnitsEnum.ug_per_mL, new UnitsConversionValues("µg/mL",
        		                                            "Mass/Volume", 3.0));
        		// µg/µL and ng/nL both equal mg/mL and g/L, so all four carry multiplier 0.
        		_unitMap.Add(CustomMethodUnitsEnum.ug_per_uL, new UnitsConversionValues("µg/µL",
        		                                            "Mass/Volume", 0.0));
        		_unitMap.Add(CustomMethodUnitsEnum.ng_per_nL, new UnitsConversionValues("ng/nL",
        		                                            "Mass/Volume", 0.0));
        		// Percent here is grams per 100 mL. Since 1 g/L is 0.1 %, the multiplier is -1.
        		_unitMap.Add(CustomMethodUnitsEnum.percent, new UnitsConversionValues("%",
        		                                              "Mass/Volume", -1.0));
        		_unitMap.Add(CustomMethodUnitsEnum.IU, new UnitsConversionValues("IU",
        		                                            "Mass/Volume", 0.0));
        	}
        	
        	// Default to ng/uL
        	UnitsConversionValues u = _unitMap.Values.First();
        	
        	_unitMap.TryGetValue(units, out u);
        	return u;
        }

        /// <summary>
        /// Builds a reported single-point absorbance measurement. nameWL fills the result type,
        /// translated type and name, and the measurement region starts and ends at the given
        /// wavelength. There is no baseline and no percent correction, and values show 3 decimals.
        /// </summary>
        public static QuantMeasurement CreateWavelengthMeasurement(double wavelength,
                                                                   string nameWL)
        {
            return new QuantMeasurement()
            {
                MeasResultType = nameWL,
                MeasResultTypeTranslate = nameWL,
                MeasName = nameWL,
                MeasRegionType = MeasureRegionTypes.FixedWavelength,
                MeasRegionXStart = wavelength,
                MeasRegionXEnd = wavelength,
                MeasRegBaselineType = BaselineTypes.None,
                MeasDecimals = 3,
                MeasReportOption = ReportingTypes.ReportIt,
                MeasReportNameOfComponent = ReportingOptions.Result |
                    ReportingOptions.Application | ReportingOptions.GraphLegend,
                MeasUnitName = UVResources.Translatable.Strings.IDS_AbsorbanceShort,
                MeasUsePctMeasCorrect = false
            };
        }

        /// <summary>
        /// Base region builder for a fixed-wavelength range from XStart to XEnd, with no baseline
        /// and baseline 1 zeroed. Percent correction is switched on, and the list gets one entry
        /// per array element, copied in order: {0, 0} gives two zeros, while an empty array leaves
        /// correction on with an empty list. RegionUsed is not touched. Both baseline overloads
        /// start from this result.
        /// </summary>
        public static QuantRegion CreateRegion(double XStart, double XEnd,
                                               double[] corrections)
        {
            QuantRegion QuantRegion = new QuantRegion();
            QuantRegion.RegionType = RegionTypes.FixedWavelength;
            QuantRegion.RegionXStart = XStart;
            QuantRegion.RegionXEnd = XEnd;
            QuantRegion.RegBaselineType = BaselineTypes.None;
            QuantRegion.RegBase1Start = 0.0;
            QuantRegion.RegBase1End = 0.0;
            QuantRegion.RegBaselineRange = BaselineRangeTypes.Single;
            QuantRegion.RegUsePctMeasCorrect = true;
            QuantRegion.RegionPctMeasCorrect = new ListWithEvents<double>();
            foreach (double corr in corrections)
                QuantRegion.RegionPctMeasCorrect.Add(corr);
            return QuantRegion;
        }

        /// <summary>
        /// Protein component whose standard unit is fixed at mg/mL (multiplier 0.0), while the
        /// prediction unit takes units and multiplier from the caller; ("µg/mL", 3.0), for example,
        /// predicts in µg/mL. componentName fills only the result type; the displayed names use the
        /// protein resource string.
        /// </summary>
        public static QuantComponent CreateColorimetricComponent(string componentName,
                                                                 string units,
                                                                 double multiplier,
                                                                 double analysisWL)
        {
            return new QuantComponent()
            {
                ComponentResultType = componentName,
                ComponentResultTypeTranslate =
                    UVResources.Translatable.Strings.IDS_Protein,
                ComponentName = UVResources.Translatable.Strings.IDS_Protein,
                ComponentUnitStdGroup = "Mass/Volume",
                ComponentUnitStd = UVResources.Translatable.Strings.IDS_MilGramsPerML,
                ComponentUnitStdMultiplier = 0.0,
                ComponentUnitPredictionGroup = "Mass/Volume",
                ComponentUnitPrediction = units,
                ComponentUnitPredictionMultiplier = multiplier,
                ComponentDefaultDecimals = 3,
                ComponentDecimals = 3,
                ComponentReportOption = ReportingTypes.ReportComponent,
                ComponentReportNameOfComponent = ReportingOptions.Result |
                    ReportingOptions.Application | ReportingOptions.GraphLegend,
                ComponentUseExtinction = ExtinctionCoefficientTypes.ReportWithoutCorrection,
                CorrectCompUsed = true,
                CorrectCompPolyOrder = 1,
                CorrectCompZeroTreatment = 0,
                ComponentExtrapolateType = (int)CalibrationExtrapolationTypes.Flag,
                ComponentExtrapolateThreshold = 0.01,
			};
        }

        /// <summary>
        /// Fixed-wavelength region without a baseline. Its RegionUsed list is replaced and filled
        /// with the given integers in order. Unlike CreateRegion, it sets no percent correction and
        /// leaves the baseline positions as the new region has them.
        /// </summary>
        public static QuantRegion CreateIntRegion(double XStart, double XEnd, int[] corrections)
        {
            QuantRegion QuantRegion = new QuantRegion();
            QuantRegion.RegionType = RegionTypes.FixedWavelength;
            QuantRegion.RegionXStart = XStart;
            QuantRegion.RegionXEnd = XEnd;
            QuantRegion.RegBaselineType = BaselineTypes.None;
            QuantRegion.RegBaselineRange = BaselineRangeTypes.Single;
            QuantRegion.RegionUsed = new ListWithEvents<int>();
            foreach (int corr in corrections)
                QuantRegion.RegionUsed.Add(corr);

            return QuantRegion;
        }

        /// <summary>
        /// Two-baseline region: it starts from the base CreateRegion and switches to
        /// TwoWavelengths, with each baseline a single point. Baseline1 400 and baseline2 750, for
        /// example, give 400–400 and 750–750.
        /// </summary>
        public static QuantRegion CreateRegion(double XStart, double XEnd,
                                               double baseline1, double baseline2,
                                               double[] corr)
        {
            QuantRegion QuantRegion = CreateRegion(XStart, XEnd, corr);
            QuantRegion.RegBaselineType = BaselineTypes.TwoWavelengths;
            QuantRegion.RegBase1Start = baseline1;
            QuantRegion.RegBase1End = baseline1;
            QuantRegion.RegBase2Start = baseline2;
            QuantRegion.RegBase2End = baseline2;
            return QuantRegion;
        }

        /// <summary>
        /// One-baseline region built on the same base, with type OneWavelength and baseline 1 at a
        /// single point. The baseline 2 fields stay as the base region leaves them.
        /// </summary>
        public static QuantRegion CreateRegion(double XStart, double XEnd,
                                               double baseline, double[] corr)
        {
            QuantRegion QuantRegion = CreateRegion(XStart, XEnd, corr);
            QuantRegion.RegBaselineType = BaselineTypes.OneWavelength;
            QuantRegion.RegBase1Start = baseline;
            QuantRegion.RegBase1End = baseline;
            return QuantRegion;
        }



        /// <summary>
        /// Nucleic-acid component in ng/µL (multiplier 3.0 for both standard and prediction) with a
        /// user-defined extinction factor. A factor of exactly 0.0 becomes 1.0 so the reciprocal
        /// coefficient stays finite; a factor of 50 gives coefficient 0.02.
        /// </summary>
        public static QuantComponent CreateNucleicAcidComponent(double factor)
        {
            if (factor == 0.0)
                factor = 1.0;

            QuantComponent NucleicAcid = new QuantComponent()
            {
                ComponentResultType = "Nucleic Acid",
                ComponentResultTypeTranslate =
                    UVResources.Translatable.Strings.IDS_NucleicAcid,
                ComponentName = UVResources.Translatable.Strings.IDS_NucleicAcid,
                ComponentUnitStdGroup = "Mass/Volume",
                ComponentUnitStd =
                    UVResources.Translatable.Strings.IDS_NanoGramsPerMicLiter,
                ComponentUnitStdMultiplier = 3.0,
                ComponentUnitPredictionGroup = "Mass/Volume",
                ComponentUnitPrediction =
                    UVResources.Translatable.Strings.IDS_NanoGramsPerMicLiter,
                ComponentUnitPredictionMultiplier = 3.0,
                ComponentDefaultDecimals = 1,
                ComponentDecimals = 1,
                ComponentReportOption = ReportingTypes.ReportComponent,
                ComponentUseExtinction = ExtinctionCoefficientTypes.UserDefinedExtinctionFactor,
                ComponentReportNameOfComponent = ReportingOptions.Result |
                    ReportingOptions.Application | ReportingOptions.GraphLegend |
                    ReportingOptions.Kind,
                ComponentExtinctionFactor = factor,
                ComponentExtinctionCoeff = 1.0 / factor,
                ComponentExtinctionMultiplier = 0.0,
                ComponentExtinctCorrection = 1.0,
            };
            return NucleicAcid;
        }


        /// <summary>
        /// Returns the first entry whose Name equals dyeName under C# string equality, which is
        /// ordinal and case-sensitive. A null or empty dyeName returns null before the list is
        /// read, and no match also returns null. When names repeat, the earlier entry wins.
        /// </summary>
        public static QuantOptionsComponentParamObject FindDyeInOptions(string dyeName,
                                                                        ListWithEvents<QuantOptionsComponentParamObject> OptionsComponentList)
        {
            if (string.IsNullOrEmpty(dyeName))
                return null;
            
            QuantOptionsComponentParamObject dyeDefinition = null;
            foreach (QuantOptionsComponentParamObject  dyeDef in OptionsComponentList)
            {
                if (dyeDef.Name == dyeName)
                {
                    dyeDefinition = dyeDef;
                    break;
                }
            }
            return dyeDefinition;
        }

        /// <summary>
        /// Shared body of the two dye component builders; a null definition returns null instead of
        /// throwing. The dye is a Molarity component named after the definition, using the
        /// pico-mole-per-microlitre unit with standard multiplier 0.0 and prediction multiplier
        /// 6.0, and Standard extinction taken from Coefficient.
        /// </summary>
        private static QuantComponent CreateDyeComponent(DyeInfo dyeDefinition,
                                                  string componentType,
                                                  string componentTypeTrans)
        {
            if (dyeDefinition == null)
                return null;
            
            QuantComponent dyeComponent = new QuantComponent();

            #region 00. ComponentResultType
            dyeComponent.ComponentResultType = componentType;
            #endregion ComponentResultType

            #region 01. ComponentResultTypeTranslate
            dyeComponent.ComponentResultTypeTranslate = componentTypeTrans;
            #endregion ComponentResultTypeTranslate

            #region 02. ComponentName
            dyeComponent.ComponentName = dyeDefinition.Name;
            #endregion ComponentName

            #region 03. ComponentUnitStdGroup
            dyeComponent.ComponentUnitStdGroup = "Molarity";
            #endregion ComponentUnitStdGroup

            #region 04. ComponentUnitStd
            dyeComponent.ComponentUnitStd =
                UVResources.Translatable.Strings.IDS_PicoMolePerMicLiter;
            #endregion ComponentUnitStd

            #region 05. ComponentUnitStdMultiplier
            dyeComponent.ComponentUnitStdMultiplier = 0.0;
            #endregion ComponentUnitStdMultiplier

            #region 06. ComponentUnitPredictionGroup
            dyeComponent.ComponentUnitPredictionGroup = "Molarity";
            #endregion ComponentUnitPredictionGroup

            #region 07. ComponentUnitPrediction
            dyeComponent.ComponentUnitPrediction = 
                UVResources.Translatable.Strings.IDS_PicoMolePerMicLiter;
            #endregion ComponentUnitPrediction

            #region 08. ComponentUnitPredictionMultiplier
            dyeComponent.ComponentUnitPredictionMultiplier = 6.0;
            #endregion ComponentUnitPredictionMultiplier

            #region 11. ComponentReportOption
            dyeComponent.ComponentReportOption = ReportingTypes.ReportComponent;
            #endregion ComponentReportOption

            #region 13. ComponentUseExtinction
            dyeComponent.ComponentUseExtinction = ExtinctionCoefficientTypes.Standard;
            #endregion ComponentUseExtinction

            #region 15. ComponentReportNameOfComponent
            dyeComponent.ComponentReportNameOfComponent = ReportingOptions.Result |
                ReportingOptions.GraphLegend | ReportingOptions.Application |
                ReportingOptions.NameAbbreviation;
            #endregion ComponentReportNameOfComponent

            #region 21. ComponentExtinctionCoeff
            dyeComponent.ComponentExtinctionCoeff = dyeDefinition.Coefficient;
            #endregion ComponentExtinctionCoeff

            #region 23. ComponentExtinctionFactor
            // The factor is the reciprocal of the coefficient just set; 250000, for example, gives
            // 0.000004. This line reads the coefficient back, so it must follow that assignment.
            dyeComponent.ComponentExtinctionFactor =
                1 / dyeComponent.ComponentExtinctionCoeff;
            #endregion ComponentExtinctionFactor

            #region 26. ComponentExtinctionMultiplier
            dyeComponent.ComponentExtinctionMultiplier = 0.0;
            #endregion ComponentExtinctionMultiplier

            #region 29. ComponentExtinctCorrection
            dyeComponent.ComponentExtinctCorrection = 1.0;
            #endregion ComponentExtinctCorrection
            return dyeComponent;
        }

        /// <summary>
        /// Dye 1 wrapper, using the untranslated type Dye 1 and the translated Dye 1 resource; a
        /// null definition gives null.
        /// </summary>
        public static QuantComponent CreateDye1Component(DyeInfo dyeDefinition)
        {
            return CreateDyeComponent(dyeDefinition, "Dye 1",
                                     UVResources.Translatable.Strings.IDS_Dye1);
        }
        /// <summary>
        /// Dye 2 wrapper with the Dye 2 type strings; it behaves like the Dye 1 version, including
        /// on null.
        /// </summary>
        public static QuantComponent CreateDye2Component(DyeInfo dyeDefinition)
        {
            return CreateDyeComponent(dyeDefinition, "Dye 2",
                                      UVResources.Translatable.Strings.IDS_Dye2);
        }

        /// <summary>
        /// Builds a reported absorbance measurement at the dye's wavelength, named after the dye,
        /// with 3 decimals and no percent correction; a null definition returns null. The displayed
        /// type joins the translated label and the short absorbance text with a space.
        /// </summary>
        private static QuantMeasurement CreateDyeMeasurement(DyeInfo dyeDefinition,
                                                             string measurementType,
                                                             string measurementTypeTrans)
        {
            if (dyeDefinition == null)
                return null;
            
            QuantMeasurement dyeMeasurement = new QuantMeasurement();

            #region 00. MeasResultType
            dyeMeasurement.MeasResultType = measurementType;
            #endregion MeasResultType

            #region 01. MeasResultTypeTranslate
            dyeMeasurement.MeasResultTypeTranslate = measurementTypeTrans + " " +
                UVResources.Translatable.Strings.IDS_AbsorbanceShort;
            #endregion MeasResultTypeTranslate

            #region 02. MeasName
            dyeMeasurement.MeasName = dyeDefinition.Name;
            #endregion MeasName

            #region 05. MeasRegionType
            dyeMeasurement.MeasRegionType = MeasureRegionTypes.FixedWavelength;
            #endregion MeasRegionType

            #region 06. MeasRegionXStart
            dyeMeasurement.MeasRegionXStart = dyeDefinition.Wavelength;
            #endregion MeasRegionXStart

            #region 07. MeasRegionXEnd
            dyeMeasurement.MeasRegionXEnd = dyeDefinition.Wavelength;
            #endregion MeasRegionXEnd

            #region 08. MeasRegBaselineType
            dyeMeasurement.MeasRegBaselineType = BaselineTypes.TwoWavelengths;
            #endregion MeasRegBaselineType

            #region 09. RegBaselineRange
            dyeMeasurement.MeasRegBaselineRange = BaselineRangeTypes.Single;
            #endregion RegBaselineRange

            #region 11. RegBase1Start
            // The baseline points 400 and 750, each a zero-width range, match CreateDyeRegion's,
            // so the measurement and the region correct at the same wavelengths.
            dyeMeasurement.MeasRegBase1Start = 400;
            #endregion RegBase1Start

            #region 16. RegBase1End
            dyeMeasurement.MeasRegBase1End = 400;
            #endregion RegBase1End

            #region 12. RegBase2Start
            dyeMeasurement.MeasRegBase2Start = 750;
            #endregion RegBase2Start

            #region 17. RegBase2End
            dyeMeasurement.MeasRegBase2End = 750;
            #endregion RegBase2End

            #region 16. MeasReportOption
            dyeMeasurement.MeasReportOption = ReportingTypes.ReportIt;
            #endregion MeasReportOption

            #region 13. MeasDecimals
            dyeMeasurement.MeasDecimals = 3;
            #endregion MeasDecimals

            #region 28. MeasUsePctMeasCorrect
            dyeMeasurement.MeasUsePctMeasCorrect = false;
            #endregion MeasUsePctMeasCorrect

            #region 18. MeasUnitName
            // The unit text is the literal Abs, not the translated absorbance string that
            // CreateWavelengthMeasurement uses.
            dyeMeasurement.MeasUnitName = "Abs";
            #endregion MeasUnitName

            #region 19. MeasReportNameOfComponent
            dyeMeasurement.MeasReportNameOfComponent = ReportingOptions.Result;
            #endregion MeasReportNameOfComponent
            return dyeMeasurement;
        }

        /// <summary>
        /// Dye 1 measurement with internal type Dye 1 Abs; null passes through as null.
        /// </summary>
        public static QuantMeasurement CreateDye1Measurement(DyeInfo dyeDefinition)
        {
            return CreateDyeMeasurement(dyeDefinition, "Dye 1 Abs",
                                        UVResources.Translatable.Strings.IDS_Dye1);
        }

        /// <summary>
        /// Dye 2 measurement with internal type Dye 2 Abs; null passes through as null.
        /// </summary>
        public static QuantMeasurement CreateDye2Measurement(DyeInfo dyeDefinition)
        {
            return CreateDyeMeasurement(dyeDefinition, "Dye 2 Abs",
                                       UVResources.Translatable.Strings.IDS_Dye2);
        }

        /// <summary>
        /// Region counterpart of the dye measurement, at the same wavelength with the same 400 and
        /// 750 baselines. It reads dyeDefinition.Wavelength directly, so it expects a non-null
        /// definition. Percent correction is off and RegionUsed is not filled.
        /// </summary>
        public static QuantRegion CreateDyeRegion(DyeInfo dyeDefinition)
        {
            QuantRegion dyeRegion = new QuantRegion();

            #region 00. RegionType
            dyeRegion.RegionType = RegionTypes.FixedWavelength;
            #endregion RegionType

            #region 01. RegionXStart
            dyeRegion.RegionXStart = dyeDefinition.Wavelength;
            #endregion RegionXStart

            #region 07. RegionXEnd
            dyeRegion.RegionXEnd = dyeDefinition.Wavelength;
            #endregion RegionXEnd

            #region 09. RegBaselineRange
            dyeRegion.RegBaselineRange = BaselineRangeTypes.Single;
            #endregion RegBaselineRange

            #region 08. RegBaselineType
            dyeRegion.RegBaselineType = BaselineTypes.TwoWavelengths;
            #endregion RegBaselineType

            #region 11. RegBase1Start
            dyeRegion.RegBase1Start = 400;
            #endregion RegBase1Start

            #region 16. RegBase1End
            dyeRegion.RegBase1End = 400;
            #endregion RegBase1End

            #region 12. RegBase2Start
            dyeRegion.RegBase2Start = 750;
            #endregion RegBase2Start

            #region 17. RegBase2End
            dyeRegion.RegBase2End = 750;
            #endregion RegBase2End

            #region 28. RegUsePctMeasCorrect
            dyeRegion.RegUsePctMeasCorrect = false;
            #endregion RegUsePctMeasCorrect
            return dyeRegion;
        }
    }
}
