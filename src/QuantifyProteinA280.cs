/*
 * Builds and runs a single-component A280 protein quantification. CreateQuantMethod starts from
 * default A280 parameters, applies a non-negative effective pathlength from the data vector and
 * gets a method from the factory. It then sets the first component to mg/ml, with an extinction
 * value chosen by SampleType. Quantify calibrates and predicts with that method and returns its
 * results, or null when no method was made. Parse exceptions from the text inputs are not caught
 * in this file.
 */
using System.Linq;
using DataVectorInterfaces;
using ParamObj;
using QuantFileFormat;
using QuantInterfaces;
using RobsonDefines;
using SupportItems;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    /// <summary>
    /// Quantify Protein A280 Class.
    /// </summary>
    /// <seealso cref="ParamObj.ParamObject" />
    public class QuantifyProteinA280 : ParamObject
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

        public IQuantMethodInterface CreateQuantMethod(IDataVector idv)
        {
            IQuantMethodInterface quantMethod = null;

            var uvQuantParameters = QuantParametersSetup.SetupDefaultQuantParametersForProteinA280() as UVQuantParamObject;
            if (uvQuantParameters != null)
            {
                // A negative pathlength is not applied, so the setup default stays.
                var pathlength = HelperItems.GetEffectivePathlength(idv);
                if (pathlength >= 0.0)
                {
                    uvQuantParameters.QuantPathlength.DefaultPathlength = pathlength;
                    uvQuantParameters.QuantPathlength.CurrentPathlength = pathlength;
                }
                quantMethod = IQuantMethodFactory.CreateMethod(uvQuantParameters.MethodType);
                if (quantMethod != null)
                {
                    // The component settings below are applied whether or not the factory returned
                    // a method.
                    quantMethod.QuantParameters = uvQuantParameters;
                }

                QuantComponent component = null;
                // Makes sure there is a component to configure: the first one is reused, or a new
                // one is created and added to the list.
                if (uvQuantParameters.QuantComponents.ComponentList.Count > 0)
                {
                    component = uvQuantParameters.QuantComponents.ComponentList[0];
                }
                else
                {
                    component = QuantParametersSetup.CreateProteinA280Component();
                    uvQuantParameters.QuantComponents.ComponentList.Add(component);
                }

                component.ComponentUnitStd = "mg/ml";
                component.ComponentUnitStdMultiplier = -1.0;
                component.ComponentUnitStdGroup = "Mass/Volume";

                // A SampleType that is null or not listed keeps this default of 10, the same value
                // as "Abs"; "Bsa" gives 6.7, "LgG" 13.7 and "Lysozyme" 26.4.
                double extinctionCoeff = 10;
                if (SampleType == "Abs")
                {
                    extinctionCoeff = 10;
                }
                else if (SampleType == "Bsa")
                {
                    extinctionCoeff = 6.7;
                }
                else if (SampleType == "LgG")
                {
                    extinctionCoeff = 13.7;
                }
                else if (SampleType == "Lysozyme")
                {
                    extinctionCoeff = 26.4;
                }
                else if (SampleType == "OtherProteinEmw")
                {
                    // Text that is not a number throws, so the caller reports it. A number gives
                    // E1000 × 1000.
                    extinctionCoeff = double.Parse(E1000, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                    extinctionCoeff = extinctionCoeff * 1000.0;
                }
                else if (SampleType == "OtherProteinE1")
                {
                    // Text that is not a number throws here too.
                    extinctionCoeff = double.Parse(ExtCoef, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                }

                // The Emw path reads E1000 and MW both scaled by 1000. For example, E1000 "1.5"
                // and MW "66.5" give a coefficient of 1500 and a molecular weight of 66500. The
                // coefficient then becomes 1500 / 66500 × 10 ≈ 0.2256, with factor ≈ 4.433 and
                // both multipliers -3. A non-numeric MW throws at the Parse call.
                if (SampleType == "OtherProteinEmw")
                {
                    component.ComponentUseExtinction = ExtinctionCoefficientTypes.Emw;
                    double value = double.Parse(MW, System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.InvariantCulture);
                    component.ComponentMolecularWeight = value * 1000.0;
                    component.ComponentMolecWeightMultiplier = -3.0;
                    value = 1;
                    // This parse result is not read afterwards; the coefficient comes from extinctionCoeff.
                    double.TryParse(E1000, System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.InvariantCulture, out value);
                    component.ComponentExtinctionCoeff = extinctionCoeff;
                    component.ComponentExtinctionMultiplier = -3.0;
                    component.ComponentExtinctionCoeff = component.ComponentExtinctionCoeff / component.ComponentMolecularWeight;
                    component.ComponentExtinctionCoeff = component.ComponentExtinctionCoeff * 10.0;
                    component.ComponentExtinctionFactor = 1.0 / component.ComponentExtinctionCoeff;
                }
                else
                {
                    // The factor form stores the chosen value as the coefficient and its
                    // reciprocal as the factor, with multiplier 0. For example, "Bsa" gives
                    // coefficient 6.7 and factor ≈ 0.149.
                    component.ComponentUseExtinction = ExtinctionCoefficientTypes.ComponentFactor;
                    component.ComponentExtinctionCoeff = extinctionCoeff;
                    component.ComponentExtinctionFactor = 1.0 / component.ComponentExtinctionCoeff;
                    component.ComponentExtinctionMultiplier = 0.0;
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
            // Only a null method is short-circuited; exceptions from CreateQuantMethod, Calibrate
            // or Predict pass to the caller.
            IQuantMethodInterface quantMethod = CreateQuantMethod(DataVector);
            if (quantMethod == null)
            {
                return null;
            }
            quantMethod.Calibrate();
            quantMethod.Predict(DataVector);
            return quantMethod.QuantResults;
        }
    }
}
