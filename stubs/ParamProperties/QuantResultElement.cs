// Stand-in for the maker's ParamProperties library, written from this code's calls: one result of a
// quantification report.
using System.Collections;
using ParamObj;

namespace ParamProperties
{
    public class QuantResultElement : ParamObject, IReportable
    {
        /// <summary>The result key, e.g. "Nucleic Acid" or "260/280".</summary>
        public string ResultType { get; set; }

        public object Value { get; set; }

        public IEnumerable SubComponents => null;
    }
}
