// Stand-in for the maker's UVCollectParameters library, written from this code's calls:
// the collect status that a measured spectrum carries.
using ParamObj;

namespace UVCollectParameters
{
    public class UVCollectStatus : ParamObject
    {
        /// <summary>Effective pathlength of the measurement in mm.</summary>
        public double EffectivePathlength { get; set; }

        public string MeasurementType { get; set; }
    }
}
