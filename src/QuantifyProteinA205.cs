using DataVectorInterfaces;
using ParamObj;
using QuantFileFormat;
using QuantInterfaces;
using RobsonDefines;
using SupportItems;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    /// <summary>
    /// Quantify Protein A205 class.
    /// </summary>
    /// <seealso cref="ParamObj.ParamObject" />
    public class QuantifyProteinA205 : ParamObject
    {
        /// <summary>
        /// Gets or sets the type of the sample.
        /// </summary>
        /// <value>The type of the sample.</value>
        public string SampleType { get; set; }

        /// <summary>
        /// Gets or sets the extinction coefficient.
        /// </summary>
        public string ExtCoef { get; set; }


        public IQuantMethodInterface CreateQuantMethod(IDataVector idv)
        {
            IQuantMethodInterface quantMethod = null;
            float extinctionCoeff;
            // ExtCoef is parsed with the invariant culture so that a decimal point is read the
            // same on every locale. Text that cannot be parsed, including null, falls back to 31.
            if (!float.TryParse(ExtCoef, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out extinctionCoeff))
            {
                extinctionCoeff = 31.0f;
            }
            var uvQuantParameters = QuantParametersSetup.SetupQuantParametersForProteinA205(SampleType, extinctionCoeff) as UVQuantParamObject;
            if (uvQuantParameters != null)
            {
                var pathlength = HelperItems.GetEffectivePathlength(idv);
                // A negative path length is treated as unavailable, and the setup's default path
                // length is kept.
                if (pathlength >= 0.0)
                {
                    uvQuantParameters.QuantPathlength.DefaultPathlength = pathlength;
                    uvQuantParameters.QuantPathlength.CurrentPathlength = pathlength;
                }
                quantMethod = IQuantMethodFactory.CreateMethod(uvQuantParameters.MethodType);
                if (quantMethod != null)
                {
                    quantMethod.QuantParameters = uvQuantParameters;
                }
            }
            // Null is returned when the setup does not yield UV parameters or the factory has no
            // method for the type.
            return quantMethod;
        }


        /// <summary>
        /// Quantifies the specified data vector.
        /// </summary>
        /// <param name="DataVector">The data vector.</param>
        /// <returns></returns>
        public IReportable Quantify(IDataVector DataVector)
        {
            IQuantMethodInterface quantMethod = CreateQuantMethod(DataVector);
            // No method means no report.
            if (quantMethod == null)
            {
                return null;
            }
            quantMethod.Calibrate();
            quantMethod.Predict(DataVector);
            return quantMethod.QuantResults;
        }

        public QuantifyProteinA205()
        {

        }
    }
}
