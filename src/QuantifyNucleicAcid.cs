/*
 * Sets up and runs a single-component nucleic acid quantification. Quantify rebuilds the default
 * parameters and a fresh unit-options object on every call. It writes Factor into the first
 * component as a factor and as its reciprocal coefficient, and converts that component to the unit
 * held in _units. It copies the effective pathlength from the data vector's collect status when
 * one is present, then calibrates and runs a factory-made method on that same data vector. If a
 * cast fails or no method is created, the result is null.
 */
using DataVectorInterfaces;
using ParamObj;
using QuantFileFormat;
using QuantInterfaces;
using RobsonDefines;
using SupportItems;
using UVCollectParameters;
using UVResources.Translatable;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    /// <summary>
    /// Nucleic Acid Quantification
    /// Mask interface for a Beer's Law with Multiple Components, Base and Path Length Quantification
    /// </summary>
    public class QuantifyNucleicAcid : ParamObject
    {
        [PersistOnlyAttribute]
        double _factor = 50.0;
        [PersistOnlyAttribute]
        NucleicAcidSampleType _sampleType;
        [PersistOnlyAttribute]
        readonly string _units = Strings.IDS_NanoGramsPerMicLiter;

        [AccessOnlyAttribute]
        public ParamObject DefaultQuantParameters { get; set; }

        [AccessOnlyAttribute]
        public ParamObject DefaultQuantOptions { get; set; }

        /// <summary>
        /// Gets or sets the sample type.
        /// </summary>
        /// <value>The type of the sample.</value>
        [AccessOnlyAttribute]
        [ReportAttribute]
        public NucleicAcidSampleType SampleType
        {
            get
            {
                return _sampleType;
            }
            set
            {
                // StartChange and EndChange bracket the store, and HasChanged is set before
                // EndChange; the Factor setter follows the same order.
                StartChange();
                _sampleType = value;
                HasChanged = true;
                EndChange();
            }
        }

        /// <summary>
        /// Gets or sets the factor.
        /// </summary>
        /// <value>The factor.</value>
        [AccessOnlyAttribute]
        public double Factor
        {
            get
            {
                return _factor;
            }
            set
            {
                StartChange();
                _factor = value;
                HasChanged = true;
                EndChange();
            }
        }
        
        /// <summary>
        /// Quantitates the specified data vector.
        /// </summary>
        /// <param name="dataVector">The data vector.</param>
        /// <returns></returns>
        public IReportable Quantify(IDataVector dataVector)
        {
            // Both defaults are rebuilt on every call, so anything a caller stored in
            // DefaultQuantParameters or DefaultQuantOptions beforehand is replaced.
            DefaultQuantParameters = QuantParametersSetup.SetupQuantParametersForNucleicAcid();
            DefaultQuantOptions = SetupQuantOptions();

            var quantParameters = DefaultQuantParameters as UVQuantParamObject;
            IQuantMethodInterface quantMethod = null;

            if (quantParameters != null)
            {
                var options = DefaultQuantOptions as QuantOptionsParamObject;
                if (options != null)
                {
                    QuantComponent component = null;
                    // With an empty component list, component stays null, the factor and unit
                    // steps are skipped, and the setup's own values are used.
                    if (quantParameters.QuantComponents.ComponentList.Count > 0)
                    {
                        component = quantParameters.QuantComponents.ComponentList[0];
                    }
                    if (component != null)
                    {
                        component.ComponentExtinctionFactor = Factor;
                        // The coefficient is the reciprocal of Factor: Factor 50 gives 0.02, with
                        // multiplier 0. Under double division, a Factor of 0 gives positive
                        // infinity here.
                        component.ComponentExtinctionCoeff = 1.0 / Factor;
                        component.ComponentExtinctionMultiplier = 0.0;
                        HelperItems.ChangeComponentUnits(component, options, _units);
                    }

                    var dataVectorPlist = dataVector as IParamObjectList;
                    if (dataVectorPlist != null)
                    {
                        // The pathlength is taken only when the vector is a parameter list holding
                        // a UVCollectStatus under this name; otherwise the setup's pathlength
                        // stays.
                        var uvCollectStatus = dataVectorPlist.GetParamObjectByName("UVCollectParameters.UVCollectStatus") as UVCollectStatus;
                        if (uvCollectStatus != null)
                        {
                            quantParameters.QuantPathlength.DefaultPathlength = uvCollectStatus.EffectivePathlength;
                            quantParameters.QuantPathlength.CurrentPathlength = uvCollectStatus.EffectivePathlength;
                        }
                    }
                    // The method type comes from the parameters built above; if the factory
                    // returns null, Quantify returns null.
                    quantMethod = IQuantMethodFactory.CreateMethod(quantParameters.MethodType);
                }
            }

            IReportable report = null;
            if (quantMethod != null)
            {
                // Parameters must be assigned before Calibrate, and Calibrate must run before
                // Predict; results are read only after both.
                quantMethod.QuantParameters = quantParameters;
                quantMethod.Calibrate();
                quantMethod.Predict(dataVector);
                report = quantMethod.QuantResults;
            }
            
            return report;
        }

        /// <summary>
        /// Setups the quantity options.
        /// </summary>
        static ParamObject SetupQuantOptions()
        {
            // The list is cleared first, so only the three Mass/Volume units added below are
            // offered.
            var options = new QuantOptionsParamObject();

            options.UnitList.Clear();

            var name = Strings.IDS_MicGramsPerML;
            var unit = new QuantOptionsUnitParamObject(true, name, name, "Mass/Volume", 3);
            options.UnitList.Add(unit);

            name = Strings.IDS_MicGramsPerMicLiter;
            unit = new QuantOptionsUnitParamObject(true, name, name, "Mass/Volume", 0);
            options.UnitList.Add(unit);

            name = Strings.IDS_NanoGramsPerMicLiter;
            unit = new QuantOptionsUnitParamObject(true, name, name, "Mass/Volume", 3);
            options.UnitList.Add(unit);

            return options;
        }

        /// <summary>
        /// Nucleic Acid Constructor
        /// </summary>
        public QuantifyNucleicAcid()
        {

        }
    }
}
