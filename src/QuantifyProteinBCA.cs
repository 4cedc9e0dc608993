/*
 * Configures standards-based quantification for the ProteinBCA component: analysis at 562 labelled
 * A562, with a display range of 450 to 750.
 */
using ParamObj;
using QuantInterfaces;
using Pegasus.Common.Contracts.AnalysisEngine;
using DataVectorInterfaces;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    public class QuantifyProteinBCA : QuantifyWithStandards
    {
        public QuantifyProteinBCA(string standardGroupId) : base(standardGroupId)
        {
            _analysisWL = 562;
            _analysisWLName = "A562";
            _componentName = "ProteinBCA";
            _displayStart = 450;
            _displayEnd = 750;
        }
    }
}
