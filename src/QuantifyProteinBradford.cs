/*
 * Configures standards-based quantification for ProteinBradford: analysis at 595 labelled A595,
 * with a display range of 575 to 750.
 */
using ParamObj;
using QuantInterfaces;
using Pegasus.Common.Contracts.AnalysisEngine;
using DataVectorInterfaces;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    public class QuantifyProteinBradford : QuantifyWithStandards
    {
        public QuantifyProteinBradford(string standardGroupId) : base(standardGroupId)
        {
            _analysisWL = 595;
            _analysisWLName = "A595";
            _componentName = "ProteinBradford";
            _displayStart = 575;
            _displayEnd = 750;
        }
    }
}
