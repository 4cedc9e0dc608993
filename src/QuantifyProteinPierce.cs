/*
 * Configures standards-based quantification for ProteinPierce: analysis at 660 labelled A660, with
 * a display range of 550 to 750.
 */
using ParamObj;
using QuantInterfaces;
using Pegasus.Common.Contracts.AnalysisEngine;
using DataVectorInterfaces;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    public class QuantifyProteinPierce : QuantifyWithStandards
    {
        public QuantifyProteinPierce(string standardGroupId) : base(standardGroupId)
        {
            _analysisWL = 660;
            _analysisWLName = "A660";
            _componentName = "ProteinPierce";
            _displayStart = 550;
            _displayEnd = 750;
        }
    }
}
