/*
 * Builds and runs a nucleic-acid quantification method for microarray samples. CreateQuantMethod
 * takes the microarray default parameters and a fixed unit list. It rebuilds the components,
 * measurements and regions from the properties: one nucleic-acid component, 260, 280 and
 * AnalysisWL measurements, and a 260 region. Each optional dye then adds its own component,
 * measurement and region and appends correction values to the 260 and 280 measurements and the 260
 * region. Quantify builds that method, copies the effective pathlength from the data vector's
 * collect status when present, then calibrates, predicts and returns the results.
 */
using ParamObj;
using QuantInterfaces;
using QuantFileFormat;
using UVResources.Translatable;
using DataVectorInterfaces;
using DataStorage.Schema;
using UVCollectParameters;
namespace Pegasus.Backend.Engines.AnalysisEngine
{
    public class QuantifyMicroArray : ParamObject
    {
        #region Properties
        /// <summary>
        /// Passed to CreateNucleicAcidComponent to build the single nucleic-acid component.
        /// </summary>
        public double Factor { get; set; }
        /// <summary>
        /// Unit name applied to the nucleic-acid component through the option units built in
        /// SetupQuantOptions.
        /// </summary>
        public string NucleicAcidUnit { get; set; }
        public bool UseBackgroundCorrection { get; set; }
        /// <summary>
        /// Always used for the extra "AnalysisWL" measurement. It is used for the 260 region only
        /// when UseBackgroundCorrection is true.
        /// </summary>
        public double BackgroundCorrectionWL { get; set; }
        //dye contains wavelength, correction factor, other info requiredto create a quant measurement and quant regions 
        public DyeInfo Dye1 { get; set; }
        /// <summary>
        /// Both dyes are optional. Each non-null dye adds one component, one measurement and one
        /// region, and appends its corrections to the 260 and 280 measurements and to the 260
        /// region.
        /// </summary>
        public DyeInfo Dye2 { get; set; }

        #endregion

        #region Public/Private Methods


        /// <summary>
        /// Returns null when the default parameters or the options are not of the expected types,
        /// or when the factory yields no method for MethodType. In the last case the parameter
        /// lists below are still rebuilt but nothing is returned.
        /// </summary>
        public IQuantMethodInterface CreateQuantMethod()
        {
            IQuantMethodInterface returnValue = null;
            var contents = QuantParametersSetup.SetupDefaultQuantParametersForMicroArray();
            var options = SetupQuantOptions();
            var uvQuantParameters = contents as UVQuantParamObject;
            var quantOptions = options as QuantOptionsParamObject;
            if((uvQuantParameters != null)&&(quantOptions != null))
            {
                // The lists below are rebuilt on uvQuantParameters after it has been assigned to
                // the method's QuantParameters.
                returnValue = IQuantMethodFactory.CreateMethod(uvQuantParameters.MethodType);
                if(returnValue != null) returnValue.QuantParameters = uvQuantParameters;
                var unitList = quantOptions.GetByName("UnitList") as ListWithEvents<QuantOptionsUnitParamObject>;
                if(unitList != null)
                {
                    SupportItems.HelperItems.GetQuantOptionUnit(NucleicAcidUnit, unitList);
                }

                //specifically setup the components, measurements and regions
                uvQuantParameters.QuantComponents.ComponentList.Clear();
                // Clearing all three lists removes whatever the microarray defaults held, so they
                // end up holding only what this method adds.
                uvQuantParameters.QuantMeasurements.MeasurementList.Clear();
                uvQuantParameters.QuantRegions.RegionList.Clear();
                var nucleicAcid = QuantParametersSetup.CreateNucleicAcidComponent(Factor);
                SupportItems.HelperItems.ChangeComponentUnits(nucleicAcid, quantOptions, NucleicAcidUnit);
                uvQuantParameters.QuantComponents.ComponentList.Add(nucleicAcid);
                //260
                var meas260 = QuantParametersSetup.Create260Measurement();
                //always turn on the measurement correction - also make sure the array used is "per wavelength" only
                meas260.MeasUsePctMeasCorrect = true;
                // Each base measurement starts with a new two-entry list of zeros, and dye
                // corrections are appended after these two entries.
                meas260.MeasPctMeasCorrect = new ListWithEvents<double>();
                meas260.MeasPctMeasCorrect.Add(0.0);
                meas260.MeasPctMeasCorrect.Add(0.0);
                uvQuantParameters.QuantMeasurements.MeasurementList.Add(meas260);
                //280
                var meas280 = QuantParametersSetup.Create280Measurement();
                //always turn on the measurement correction - also make sure the array used is "per wavelength" only
                meas280.MeasUsePctMeasCorrect = true;
                meas280.MeasPctMeasCorrect = new ListWithEvents<double>();
                meas280.MeasPctMeasCorrect.Add(0.0);
                meas280.MeasPctMeasCorrect.Add(0.0);
                uvQuantParameters.QuantMeasurements.MeasurementList.Add(meas280);
                //Background correction should be added here as a measurement
                var meas = QuantParametersSetup.CreateWavelengthMeasurement(BackgroundCorrectionWL, "AnalysisWL");
                //always turn on the measurement correction - also make sure the array used is "per wavelength" only
                meas.MeasUsePctMeasCorrect = true;
                meas.MeasPctMeasCorrect = new ListWithEvents<double>();
                meas.MeasPctMeasCorrect.Add(0.0);
                meas.MeasPctMeasCorrect.Add(0.0);
                // The AnalysisWL measurement is added whether or not background correction is on.
                // No dye appends to its list, so it keeps exactly two zeros.
                uvQuantParameters.QuantMeasurements.MeasurementList.Add(meas);

                //region 
                QuantRegion region;
                // Chooses the region overload. With correction on, the 260 region also takes
                // BackgroundCorrectionWL.
                if (UseBackgroundCorrection)
                {
                    region = QuantParametersSetup.CreateRegion(260, 260, BackgroundCorrectionWL, new double[2]);
                }
                else
                {
                    region = QuantParametersSetup.CreateRegion(260, 260, new double[2]);
                }

                uvQuantParameters.QuantRegions.RegionList.Add(region);
                // Runs after the main region and again after each dye region, so with both dyes
                // set it runs three times.
                if (returnValue != null) returnValue.UpdateRegionUsedForFactorMethod();
                if (Dye1 != null)
                {
                    //Dye1 component
                    var c1 = QuantParametersSetup.CreateDye1Component(Dye1);
                    uvQuantParameters.QuantComponents.ComponentList.Add(c1);

                    // A null unit leaves the dye component with whatever unit CreateDye1Component
                    // gave it.
                    if (Dye1.Unit != null)
                    {
                        SupportItems.HelperItems.ChangeComponentUnits(c1, quantOptions, Dye1.Unit);
                    }
                    //Dye1 measurement
                    var meas1 = QuantParametersSetup.CreateDye1Measurement(Dye1);
                    uvQuantParameters.QuantMeasurements.MeasurementList.Add(meas1);
                    // Trace with only Dye1 set: meas260 ends as [0, 0, Dye1.Correction260] and
                    // meas280 as [0, 0, Dye1.Correction280].
                    meas260.MeasPctMeasCorrect.Add(Dye1.Correction260);
                    meas280.MeasPctMeasCorrect.Add(Dye1.Correction280);
                    //Dye1 region
                    region.RegionPctMeasCorrect.Add(Dye1.Correction260);
                    var r1 = QuantParametersSetup.CreateRegion(Dye1.Wavelength, Dye1.Wavelength, 400, 750, new double[2]);
                    // Dye regions have percent measurement correction turned off. The 260 region
                    // is the one that collects the dye corrections.
                    r1.RegUsePctMeasCorrect = false;
                    uvQuantParameters.QuantRegions.RegionList.Add(r1);
                    if (returnValue != null) returnValue.UpdateRegionUsedForFactorMethod();
                }
                // Runs after the Dye1 block. With both dyes, Dye2's corrections become the fourth
                // entries. With only Dye2 set, they become the third.
                if (Dye2 != null)
                {
                    //Dye2 Component
                    var c2 = QuantParametersSetup.CreateDye2Component(Dye2);
                    uvQuantParameters.QuantComponents.ComponentList.Add(c2);
                    if (Dye2.Unit != null)
                    {
                        SupportItems.HelperItems.ChangeComponentUnits(c2, quantOptions, Dye2.Unit);
                    }
                    //Dye2 measurement
                    var meas2 = QuantParametersSetup.CreateDye2Measurement(Dye2);
                    uvQuantParameters.QuantMeasurements.MeasurementList.Add(meas2);
                    meas260.MeasPctMeasCorrect.Add(Dye2.Correction260);
                    meas280.MeasPctMeasCorrect.Add(Dye2.Correction280);
                    //Dye2 region
                    region.RegionPctMeasCorrect.Add(Dye2.Correction260);
                    var r2 = QuantParametersSetup.CreateRegion(Dye2.Wavelength, Dye2.Wavelength, 400, 750, new double[2]);
                    r2.RegUsePctMeasCorrect = false;
                    uvQuantParameters.QuantRegions.RegionList.Add(r2);
                    if (returnValue != null) returnValue.UpdateRegionUsedForFactorMethod();
                }
            }


            return returnValue;
        }
        /// <summary>
        /// Builds a new method on every call, so property changes between calls take effect.
        /// Returns null when CreateQuantMethod yields no method.
        /// </summary>
        public IReportable Quantify(IDataVector DataVector)
        {
            IReportable quantResult = null;
            var method = this.CreateQuantMethod();
            if (method != null)
            {
                var rawParams = method.QuantParameters as UVQuantParamObject;
                if (rawParams != null)
                {
                    var paramListDataVector = DataVector as IParamObjectList;
                    if (paramListDataVector != null)
                    {
                        // The status is looked up by its type's full name. If the data vector is
                        // not an IParamObjectList or has no such status, the pathlengths are left
                        // unchanged.
                        var collect = paramListDataVector.GetParamObjectByName(typeof(UVCollectStatus).FullName) as UVCollectStatus;
                        if (collect != null)
                        {
                            rawParams.QuantPathlength.DefaultPathlength = collect.EffectivePathlength;
                            rawParams.QuantPathlength.CurrentPathlength = collect.EffectivePathlength;
                        }
                    }
                }
                method.QuantParameters = rawParams;
                // Calibrate, then Predict on the data vector. QuantResults is read only after both
                // have run.
                method.Calibrate();
                method.Predict(DataVector);
                quantResult = method.QuantResults;
            }

            return quantResult;
        }

        #region Private Methods
        /// <summary>
        /// The option lists are emptied first, so the result holds no components and exactly six
        /// units in the order added: three Mass/Volume and three Molarity.
        /// </summary>
        private ParamObject SetupQuantOptions()
        {
            var returnValue = new QuantOptionsParamObject();
            if (returnValue != null)
            {
                returnValue.ComponentList.Clear();
                returnValue.UnitList.Clear();
                QuantOptionsUnitParamObject unit;
                var name = Strings.IDS_MicGramsPerML;
                unit = new QuantOptionsUnitParamObject(true, name, name, "Mass/Volume", 3);
                returnValue.UnitList.Add(unit);
                name = Strings.IDS_MicGramsPerMicLiter;
                unit = new QuantOptionsUnitParamObject(true, name, name, "Mass/Volume", 0);
                returnValue.UnitList.Add(unit);
                name = Strings.IDS_NanoGramsPerMicLiter;
                unit = new QuantOptionsUnitParamObject(true, name, name, "Mass/Volume", 3);
                returnValue.UnitList.Add(unit);
                name = Strings.IDS_PicoMolePerMicLiter;
                unit = new QuantOptionsUnitParamObject(true, name, name, "Molarity", 6);
                returnValue.UnitList.Add(unit);
                name = Strings.IDS_MicroMolar;
                unit = new QuantOptionsUnitParamObject(true, name, name, "Molarity", 6);
                returnValue.UnitList.Add(unit);
                name = "mM"; // unit no localizable
                unit = new QuantOptionsUnitParamObject(true, name, name, "Molarity", 3);
                returnValue.UnitList.Add(unit);
            }
            return returnValue;
        }
        #endregion
        #endregion
    }

}
