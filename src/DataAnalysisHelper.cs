/*
 * Converts quant analysis data between the forms the engine passes around. Result objects become
 * an XML string or a name-to-value dictionary, a quant method file is read into a method object
 * plus its parameters, paired X/Y arrays are wrapped in a data vector, and a sample type name is
 * mapped to an analysis type. The methods share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ParamObj;
using ParamProperties;
using RobsonDefines;
using Quant;
using QuantInterfaces;
using DataVectorBaseItems;
using DataVectorInterfaces;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    public static class DataAnalysisHelper
    {
        /// <summary>
        /// Delegates to the ParamObject overload, so spectrum results get the same DOCUMENT/OBJECTS
        /// wrapper.
        /// </summary>
        public static string SerializeToString(SpectrumResults results)
        {
            return SerializeToString((ParamObject)results);
        }


        /// <summary>
        /// Returns an empty string for null. Otherwise returns XML shaped as DOCUMENT, then
        /// OBJECTS, then the element the object writes for itself.
        /// </summary>
        public static string SerializeToString(ParamObject result)
        {
            if (result == null)
            {
                return string.Empty;
            }
            XmlDocument xmldoc = new XmlDocument();
            XmlElement doc = xmldoc.CreateElement("DOCUMENT");
            xmldoc.AppendChild(doc);
            XmlElement objs = xmldoc.CreateElement("OBJECTS");
            doc.AppendChild(objs);
            // SaveObject gets this same XmlDocument so the element it builds is owned by it,
            // because AppendChild rejects nodes owned by another document.
            XmlElement element = result.SaveObject(xmldoc);
            objs.AppendChild(element);
            return xmldoc.OuterXml;
        }
        /// <summary>
        /// Copies every pair and widens the values to object. A null dictionary throws when it is
        /// enumerated.
        /// </summary>
        public static Dictionary<string, object> GetQuantResultDictionary(Dictionary<string, string> quantResults)
        {
            Dictionary<string, object> results = new Dictionary<string, object>();
            foreach (KeyValuePair<string, string> item in quantResults)
            {
                results.Add(item.Key, item.Value);
            }
            return results;
        }


        public static Dictionary<string, object> GetQuantResultDictionary(SpectrumResults quantResults)
        {
            var results = new Dictionary<string, object>();
            if (quantResults == null)
            {
                return results;
            }
            // Walks two levels below the spectrum results, and every second-level item must be a
            // QuantResultElement or the cast throws. When several elements share a ResultType,
            // only the first one met is kept.
            foreach (IReportable i in quantResults.SubComponents)
            {
                foreach (IReportable j in i.SubComponents)
                {
                    QuantResultElement q = (QuantResultElement)j;
                    if (!results.ContainsKey(q.ResultType.ToString()))
                    {
                        results.Add(q.ResultType.ToString(), q.Value);
                    }
                }
            }
            return results;
        }


        /// <summary>
        /// Errors from reading the file come back through the out list and are not checked here, so
        /// callers must inspect it before using the parameters.
        /// </summary>
        public static IQuantMethodInterface LoadQuantFile(string strQuantFilePath, out IQuantParameters iQuantParams, out List<string> errors)
        {
            TQAnalystMethod quantMethod = new TQAnalystMethod();
            iQuantParams = quantMethod.ReadTQMethod(strQuantFilePath, out errors);
            return quantMethod;
        }


        public static IDataVector CreateRegularDataVector(string strTitle, double[] arrDataX, double[] arrDataY, double xStart, double xEnd,
             AxisTypes xAxisType, AxisTypes yDataType
        )
        {
            IDataVector pDataAltX = new GeneralXYPairDataVector();
            // All axis and title changes sit between StartObjectChange and EndObjectChange. The X
            // axis holds explicit data, takes First and Last from xStart and xEnd, and takes its
            // element count from arrDataX.
            pDataAltX.StartObjectChange();
            IVectorAxis pVectorAxisX;
            pDataAltX.GetAxisByType(DimensionTypes.X_axis, out pVectorAxisX);
            pVectorAxisX.ImplicitData = false;
            pVectorAxisX.First = xStart;
            pVectorAxisX.Last = xEnd;
            pVectorAxisX.NumElements = arrDataX.Length;
            pVectorAxisX.AxisUnit = 3;
            pVectorAxisX.SetData(arrDataX);
            pDataAltX.Title = strTitle;
            pDataAltX.Time = DateTime.Now;
            IVectorAxis pVectorAxisY;
            pDataAltX.GetAxisByType(DimensionTypes.Y_axis, out pVectorAxisY);
            pVectorAxisY.ImplicitData = false;
            pVectorAxisY.AxisUnitTextLong = "10 mm Absorbance";
            pVectorAxisY.SetData(arrDataY);
            pDataAltX.EndObjectChange();
            return pDataAltX;
        }




        /// <summary>
        /// Matches only the exact, case-sensitive names below. Any other value, null included,
        /// gives CustomQuant.
        /// </summary>
        public static AnalysisTypeEnum GetAnalysisTypeEnum(string sampleType)
        {
            var analysisType = AnalysisTypeEnum.CustomQuant;

            switch (sampleType)
            {
                case "ProteinBCA":
                    analysisType = AnalysisTypeEnum.ProteinBCA;
                    break;
                case "ProteinBradford":
                    analysisType = AnalysisTypeEnum.ProteinBradford;
                    break;
                case "ProteinLowry":
                    analysisType = AnalysisTypeEnum.ProteinLowry;
                    break;
                case "ProteinPierce":
                    analysisType = AnalysisTypeEnum.ProteinPierce;
                    break;
            }
            return analysisType;
        }
    }
}
