/*
 * Builds a multi-component quantification for a protein with up to two optional dye labels.
 * CreateQuantMethod starts from default proteins-and-labels parameters, applies the pathlength and
 * gets the method. It configures the polypeptide component with the same SampleType rules as the
 * A280 class, then adds 260, 280 and analysis-wavelength measurements, a 260/280 composite and a
 * 280 region. Each dye that is present adds its own component, measurement, region and ratio
 * composite. It also appends its corrections to the 260 and 280 measurement lists and the 280
 * region list, so those lists grow along with the component list. Quantify turns any exception
 * thrown while running the method into a null report.
 */
using System;
using System.Linq;
using DataStorage.Schema;
using DataVectorInterfaces;
using ParamObj;
using QuantFileFormat;
using QuantInterfaces;
using RobsonDefines;
using RobsonUtilities;
using SupportItems;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    /// <summary>
    /// Quantify Proteins and Labels Class.
    /// </summary>
    /// <seealso cref="ParamObj.ParamObject" />
    public class QuantifyProteinsAndLabels : ParamObject
    {
        /// <summary>
        /// Gets or sets the type of the sample.
        /// </summary>
        /// <value>The type of the sample.</value>
        public string SampleType { get; set; }

        /// <summary>
        /// Gets or sets the 1 mg/ml extCoefficient of the protein.
        /// </summary>
        public string E1000 { get; set; }

        /// <summary>
        /// Gets or sets the molecular weight.
        /// </summary>
        public string MW { get; set; }

        /// <summary>
        /// Gets or sets the extinction extCoefficient.
        /// </summary>
        public string ExtCoef { get; set; }

        /// <summary>
        /// Gets or sets the dye1.
        /// </summary>
        /// <value>The dye1.</value>
        public DyeInfo Dye1 { get; set; }

        /// <summary>
        /// Gets or sets the dye2.
        /// </summary>
        /// <value>The dye2.</value>
        public DyeInfo Dye2 { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the analysis wavelength correction is used.
        /// </summary>
        public bool UseAnalysisCorrection { get; set; }

        /// <summary>
        /// Gets or sets the analysis correction wavelength.
        /// </summary>
        public double AnalysisCorrectionWL { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the sloping dye correction is used.
        /// </summary>
        public bool UseSlopingDyeCorrection { get; set; }

        public IQuantMethodInterface CreateQuantMethod(IDataVector idv)
        {
            IQuantMethodInterface quantMethod = null;

            //parameters
            object uvquantParamObject = QuantParametersSetup.SetupDefaultQuantParametersForProteinsAndLabels();
            //options
            ParamObject quantOptionObject = SetupQuantOptions();

            // quantOptions is used only when a dye with a non-null Unit is present.
            var uvQuantParameters = uvquantParamObject as UVQuantParamObject;
            var quantOptions = quantOptionObject as QuantOptionsParamObject;
            if (uvQuantParameters != null)
            {
                // A negative pathlength is not applied, so the setup default stays.
                var pathlength = HelperItems.GetEffectivePathlength(idv);
                if (pathlength >= 0.0)
                {
                    uvQuantParameters.QuantPathlength.DefaultPathlength = pathlength;
                    uvQuantParameters.QuantPathlength.CurrentPathlength = pathlength;
                }
                // The method is created and given the parameters before any measurements, regions
                // or dyes are added; those are appended to uvQuantParameters afterwards.
                quantMethod = IQuantMethodFactory.CreateMethod(uvQuantParameters.MethodType);
                if (quantMethod != null)
                {
                    quantMethod.QuantParameters = uvQuantParameters;
                }
                #region Polypeptides
                //Polypeptides
                QuantComponent polypeptideComponent;

                // Makes sure there is a polypeptide component at index 0, either by reusing the
                // first one or by creating and adding one.
                if (uvQuantParameters.QuantComponents.ComponentList.Count > 0)
                {
                    polypeptideComponent = uvQuantParameters.QuantComponents.ComponentList[0];
                }
                else
                {
                    polypeptideComponent = QuantParametersSetup.CreateProteinsAndLabelsComponent();
                    uvQuantParameters.QuantComponents.ComponentList.Add(polypeptideComponent);
                }
                polypeptideComponent.ComponentUnitStd = "mg/ml";
                polypeptideComponent.ComponentUnitStdMultiplier = -1.0;
                polypeptideComponent.ComponentUnitStdGroup = "Mass/Volume";

                // Same table as the A280 class: a SampleType that is null or not listed keeps 10;
                // "Bsa" gives 6.7, "LgG" 13.7 and "Lysozyme" 26.4.
                double fE1000 = 10;
                if (SampleType == "Abs")
                {
                    fE1000 = 10;
                }
                else if (SampleType == "Bsa")
                {
                    fE1000 = 6.7;
                }
                else if (SampleType == "LgG")
                {
                    fE1000 = 13.7;
                }
                else if (SampleType == "Lysozyme")
                {
                    fE1000 = 26.4;
                }
                else if (SampleType == "OtherProteinEmw")
                {
                    // Text that is not a number throws, so the caller reports it.
                    var e1000 = double.Parse(E1000, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                    // Example: E1000 "1.5" gives 1500.
                    fE1000 = e1000 * 1000.0;
                }
                else if (SampleType == "OtherProteinE1")
                {
                    // A non-numeric ExtCoef throws here, because Parse is used rather than
                    // TryParse.
                    fE1000 = double.Parse(ExtCoef, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                }

                // Example: E1000 "1.5" and MW "66.5" give a coefficient of 1500 / 66500 × 10 ≈
                // 0.2256 and a factor ≈ 4.433, with both multipliers -3. A non-numeric MW throws
                // at the Parse call.
                if (SampleType == "OtherProteinEmw")
                {
                    polypeptideComponent.ComponentUseExtinction = ExtinctionCoefficientTypes.Emw;
                    var value = double.Parse(MW, System.Globalization.NumberStyles.Any,
                                        System.Globalization.CultureInfo.InvariantCulture);
                    polypeptideComponent.ComponentMolecularWeight = value * 1000.0;
                    polypeptideComponent.ComponentMolecWeightMultiplier = -3.0;
                    double.TryParse(E1000, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value);
                    polypeptideComponent.ComponentExtinctionCoeff = fE1000;
                    polypeptideComponent.ComponentExtinctionMultiplier = -3.0;
                    polypeptideComponent.ComponentExtinctionCoeff = polypeptideComponent.ComponentExtinctionCoeff / polypeptideComponent.ComponentMolecularWeight;
                    polypeptideComponent.ComponentExtinctionCoeff = polypeptideComponent.ComponentExtinctionCoeff * 10.0;
                    polypeptideComponent.ComponentExtinctionFactor = 1.0 / polypeptideComponent.ComponentExtinctionCoeff;
                }
                else
                {
                    // The factor form stores the chosen value as the coefficient and its
                    // reciprocal as the factor, with multiplier 0. For example, "LgG" gives 13.7
                    // and factor ≈ 0.073.
                    polypeptideComponent.ComponentUseExtinction = ExtinctionCoefficientTypes.ComponentFactor;
                    polypeptideComponent.ComponentExtinctionCoeff = fE1000;
                    polypeptideComponent.ComponentExtinctionFactor = 1.0 / polypeptideComponent.ComponentExtinctionCoeff;
                    polypeptideComponent.ComponentExtinctionMultiplier = 0.0;
                }

                #endregion

                #region A260
                // The 260 measurement starts with one 0.0 correction, matching the single
                // polypeptide component at this point; each dye later appends its Correction260
                // after it.
                var measWavelength260 = QuantParametersSetup.Create260Measurement();
                measWavelength260.MeasUsePctMeasCorrect = true;
                measWavelength260.MeasPctMeasCorrect = new ListWithEvents<double>();
                measWavelength260.MeasPctMeasCorrect.Add(0.0);
                uvQuantParameters.QuantMeasurements.MeasurementList.Add(measWavelength260);

                #endregion

                #region A280
                //Component is shared
                var measWavelength280 = QuantParametersSetup.Create280Measurement();
                // Built the same way as the 260 measurement; each dye later appends its
                // Correction280 here.
                measWavelength280.MeasUsePctMeasCorrect = true;
                measWavelength280.MeasPctMeasCorrect = new ListWithEvents<double>();
                measWavelength280.MeasPctMeasCorrect.Add(0.0);
                uvQuantParameters.QuantMeasurements.MeasurementList.Add(measWavelength280);
                #endregion

                #region MeasCorrection
                //Analysis/baseline correction
                var measCorrection = QuantParametersSetup.CreateWavelengthMeasurement(AnalysisCorrectionWL, "AnalysisWL");//Component is shared
                // This measurement is built at AnalysisCorrectionWL whether or not
                // UseAnalysisCorrection is set. It starts with two 0.0 entries and receives no dye
                // entries.
                measCorrection.MeasUsePctMeasCorrect = true;
                measCorrection.MeasPctMeasCorrect = new ListWithEvents<double>();
                measCorrection.MeasPctMeasCorrect.Add(0.0);
                measCorrection.MeasPctMeasCorrect.Add(0.0);
                uvQuantParameters.QuantMeasurements.MeasurementList.Add(measCorrection);
                #endregion

                #region Composite
                // Adds the fixed 260/280 ratio composite before any dye composites, so it comes
                // first in CompositeList.
                var compositeA260A280 = QuantParametersSetup.Create260_280Composite();
                uvQuantParameters.QuantComposites.CompositeList.Add(compositeA260A280);
                #endregion

                #region Regions
                //Regions
                var region280A280 = QuantParametersSetup.CreateRegion(280, 280, new double[] { 0.0 });
                // With analysis correction on, the 280 region uses a two-point baseline with base,
                // and its base range is the single wavelength AnalysisCorrectionWL because start
                // equals end. With it off, the region keeps the baseline CreateRegion gave it.
                if (UseAnalysisCorrection)
                {
                    region280A280.RegBaselineType = BaselineTypes.TwoPointWithBase;
                    region280A280.RegBase1Start = AnalysisCorrectionWL;
                    region280A280.RegBase1End = AnalysisCorrectionWL;
                }
                #endregion


                // The 280 region is in RegionList before UpdateRegionUsedForFactorMethod runs. The
                // call is repeated after each dye region is added, so each time it runs on the
                // current region list.
                uvQuantParameters.QuantRegions.RegionList.Add(region280A280);    //Component are shared
                //calculate the extCoefficients
                quantMethod.UpdateRegionUsedForFactorMethod();

                //Dye1
                if (Dye1 != null && Dye1.Name != "None")
                {
                    //Component
                    var componentDye1 = QuantParametersSetup.CreateDye1Component(Dye1);
                    // The Dye1 block runs only when Dye1 is set and its Name is not "None". Its
                    // component is appended after the polypeptide, so it sits at index 1.
                    uvQuantParameters.QuantComponents.ComponentList.Add(componentDye1);
                    // A null Unit keeps the unit CreateDye1Component set; otherwise the unit is
                    // changed using the options built by SetupQuantOptions.
                    if (Dye1.Unit != null)
                    {
                        HelperItems.ChangeComponentUnits(componentDye1, quantOptions, Dye1.Unit);
                    }

                    // Each list gets one entry per dye, in the same order as the components are
                    // added. With both dyes, the 280 measurement list ends up holding 0.0,
                    // Dye1.Correction280 and then Dye2.Correction280.
                    measWavelength260.MeasPctMeasCorrect.Add(Dye1.Correction260);
                    measWavelength280.MeasPctMeasCorrect.Add(Dye1.Correction280);
                    region280A280.RegionPctMeasCorrect.Add(Dye1.Correction280);

                    //Measurement
                    var dyeMeasurement = QuantParametersSetup.CreateDye1Measurement(Dye1);
                    // Without sloping correction, the dye measurement gets a two-point baseline
                    // with no base across 450 to 850; with it, the baseline from
                    // CreateDye1Measurement stays.
                    if (!UseSlopingDyeCorrection)
                    {
                        dyeMeasurement.MeasRegBaselineType = BaselineTypes.TwoPointNoBase;
                        dyeMeasurement.MeasRegBase1Start = 450;
                        dyeMeasurement.MeasRegBase1End = 850;
                    }
                    uvQuantParameters.QuantMeasurements.MeasurementList.Add(dyeMeasurement);

                    //Region
                    var dyeRegion = QuantParametersSetup.CreateDyeRegion(Dye1);
                    // The dye region gets the same baseline choice as the measurement above, so
                    // both use one baseline setting.
                    if (!UseSlopingDyeCorrection)
                    {
                        dyeRegion.RegBaselineType = BaselineTypes.TwoPointNoBase;
                        dyeRegion.RegBase1Start = 450;
                        dyeRegion.RegBase1End = 850;
                    }
                    uvQuantParameters.QuantRegions.RegionList.Add(dyeRegion);

                    //calculate the extCoefficients
                    quantMethod.UpdateRegionUsedForFactorMethod();

                    //Composite
                    QuantComposite composite = new QuantComposite();
                    // The ratio composite uses the dye's name in its equation; for example, a dye
                    // named "X" gives "M(X)/M(A280)", reported as a number to 2 decimals.
                    composite.CompositeResultType = "Dye1/280";
                    composite.CompositeResultTypeTranslate = "Dye1/280";
                    composite.CompositeName = "Dye1/280";
                    composite.CompositeDecimals = 2;
                    composite.CompositeEquation = "M(" + Dye1.Name + ")/M(A280)";
                    composite.CompositeReportOption = ReportingTypes.Numeric;
                    composite.CompositeReportNameOfComponent = ReportingOptions.Name;
                    uvQuantParameters.QuantComposites.CompositeList.Add(composite);
                }

                //Dye2
                if (Dye2 != null && Dye2.Name != "None")
                {
                    //Component
                    var componentDye2 = QuantParametersSetup.CreateDye2Component(Dye2);
                    // Dye2 mirrors Dye1. If Dye1 was skipped, Dye2's component lands at index 1,
                    // and its corrections follow the initial 0.0 entries directly.
                    uvQuantParameters.QuantComponents.ComponentList.Add(componentDye2);
                    if (Dye2.Unit != null)
                    {
                        HelperItems.ChangeComponentUnits(componentDye2, quantOptions, Dye2.Unit);
                    }

                    // These appends keep the three correction lists aligned with the component
                    // order, just as in the Dye1 block.
                    measWavelength260.MeasPctMeasCorrect.Add(Dye2.Correction260);
                    measWavelength280.MeasPctMeasCorrect.Add(Dye2.Correction280);
                    region280A280.RegionPctMeasCorrect.Add(Dye2.Correction280);

                    //Measurement
                    var dyeMeasurement = QuantParametersSetup.CreateDye2Measurement(Dye2);
                    // The same 450 to 850 flat baseline is used when sloping dye correction is
                    // off.
                    if (!UseSlopingDyeCorrection)
                    {
                        dyeMeasurement.MeasRegBaselineType = BaselineTypes.TwoPointNoBase;
                        dyeMeasurement.MeasRegBase1Start = 450;
                        dyeMeasurement.MeasRegBase1End = 850;
                    }
                    uvQuantParameters.QuantMeasurements.MeasurementList.Add(dyeMeasurement);

                    //Region
                    var dyeRegion = QuantParametersSetup.CreateDyeRegion(Dye2);
                    if (!UseSlopingDyeCorrection)
                    {
                        dyeRegion.RegBaselineType = BaselineTypes.TwoPointNoBase;
                        dyeRegion.RegBase1Start = 450;
                        dyeRegion.RegBase1End = 850;
                    }
                    uvQuantParameters.QuantRegions.RegionList.Add(dyeRegion);

                    //calculate the extCoefficients
                    quantMethod.UpdateRegionUsedForFactorMethod();


                    //Composite
                    QuantComposite composite = new QuantComposite();
                    // This composite is named "Dye2/280", so it is kept apart from the Dye1 ratio
                    // in the results.
                    composite.CompositeResultType = "Dye2/280";
                    composite.CompositeResultTypeTranslate = "Dye2/280";
                    composite.CompositeName = "Dye2/280";
                    composite.CompositeDecimals = 2;
                    composite.CompositeEquation = "M(" + Dye2.Name + ")/M(A280)";
                    composite.CompositeReportOption = ReportingTypes.Numeric;
                    composite.CompositeReportNameOfComponent = ReportingOptions.Name;
                    uvQuantParameters.QuantComposites.CompositeList.Add(composite);
                }
            }

            return quantMethod;
        }

        /// <summary>
        /// Quantifies the specified data vector.
        /// </summary>
        /// <param name="DataVector">The data vector.</param>
        /// <returns></returns>
        public IReportable Quantify(IDataVector DataVector)
        {
            IReportable report = null;

            // CreateQuantMethod is called outside the try, so its parse exceptions reach the
            // caller. Exceptions from Calibrate, Predict or QuantResults are swallowed and leave
            // report null. A null method throws on Calibrate inside the try, which also ends in a
            // null report.
            var quantMethod = CreateQuantMethod(DataVector);
            try
            {
                quantMethod.Calibrate();
                quantMethod.Predict(DataVector);
                report = quantMethod.QuantResults;
            }
            catch (Exception)
            {
                
            }

            return report;
        }

        /// <summary>
        /// Setups the quantity options.
        /// </summary>
        private ParamObject SetupQuantOptions()
        {
           
            // Clears both lists, then offers three Mass/Volume units and three Molarity units; the
            // last unit is written directly as "mM" rather than taken from a resource.
            QuantOptionsParamObject options = new QuantOptionsParamObject();
            if (options != null)
            {
                options.ComponentList.Clear();
                options.UnitList.Clear();

                var name = UVResources.Translatable.Strings.IDS_MicGramsPerML;
                var unit = new QuantOptionsUnitParamObject(true, name, name, "Mass/Volume", 3);
                options.UnitList.Add(unit);

                name = UVResources.Translatable.Strings.IDS_MicGramsPerMicLiter;
                unit = new QuantOptionsUnitParamObject(true, name, name, "Mass/Volume", 0);
                options.UnitList.Add(unit);

                name = UVResources.Translatable.Strings.IDS_NanoGramsPerMicLiter;
                unit = new QuantOptionsUnitParamObject(true, name, name, "Mass/Volume", 3);
                options.UnitList.Add(unit);

                name = UVResources.Translatable.Strings.IDS_PicoMolePerMicLiter;
                unit = new QuantOptionsUnitParamObject(true, name, name, "Molarity", 6);
                options.UnitList.Add(unit);

                name = UVResources.Translatable.Strings.IDS_MicroMolar;
                unit = new QuantOptionsUnitParamObject(true, name, name, "Molarity", 6);
                options.UnitList.Add(unit);

                name = "mM";
                unit = new QuantOptionsUnitParamObject(true, name, name, "Molarity", 3);
                options.UnitList.Add(unit);
            }

            return options;
        }
    }
}
