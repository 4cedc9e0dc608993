/*
 * Configures standards-based quantification for ProteinLowry: analysis at 650 labelled A650, with
 * a display range of 400 to 750.
 */
using ParamObj;
using QuantInterfaces;
using Pegasus.Common.Contracts.AnalysisEngine;
using DataVectorInterfaces;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    public class QuantifyProteinLowry : QuantifyWithStandards
    {
        public QuantifyProteinLowry(string standardGroupId) : base(standardGroupId)
        {
            _analysisWL = 650;
            _analysisWLName = "A650";
            _componentName = "ProteinLowry";
            _displayStart = 400;
            _displayEnd = 750;
        }
    }
}
