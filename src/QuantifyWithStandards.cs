/*
 * Wraps a Beer's-law standard-curve quant method. It builds the method and its parameter object,
 * keeps caller-tagged standards, copies them into the method's standard lists, calibrates, and
 * predicts unknowns. CreateQuantMethod must run first: AddStandard, UpdateStandard,
 * DeleteStandards and Quantify return false or null until _quantMethod is set, and the calibration
 * and curve members expect it to exist. Creating the method, or adding, updating or deleting
 * standards, clears _isCalibrated, and GetCalibrationCurve returns null until Calibrate or
 * AddUserDefinedStandards succeeds. GetCalibrationInfo gathers the fit results into a string
 * dictionary, and MakeQuantHandler picks a subclass by assay name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DataVectorInterfaces;
using ParamObj;
using QuantInterfaces;
using QuantFileFormat;
using DataStorage.SharedObjects;

using Pegasus.Common.Utilities;

using UVResources.Translatable;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    using HelperItems = SupportItems.HelperItems;

    /// <summary>
    /// The protected fields hold the BCA defaults: component "ProteinBCA", read at 562 under the
    /// name "A562", with a 450 to 750 display window. Because they are protected, the subclasses
    /// built in MakeQuantHandler can replace them.
    /// </summary>
    public class QuantifyWithStandards
    :
    ParamObject
    {
        public string SampleType { get; set; }
        
        public string E1000 { get; set; }

        public string MW { get; set; }

        public string ExtCoef { get; set; }

        /// <summary>
        /// When non-null, GetCalibrationCurve writes this into both the short and long Y-axis
        /// titles of the curve. While it stays null, the curve keeps the titles it was made with.
        /// </summary>
        protected string _calcurveYAxisLabel;
        [AccessOnly]
        public string standardgroupid { get { return _standardGroupId; } }
        [AccessOnly]
        public double analysisWL { get { return this._analysisWL; } }
        [AccessOnly]
        public string analysisWLName { get { return this._analysisWLName; } }
        [AccessOnly]
        public string componentName { get { return this._componentName; } }
        [AccessOnly]
        public double displayStart { get { return this._displayStart; } }
        [AccessOnly]
        public double displayEnd { get { return this._displayEnd; } }
        /// <summary>
        /// Set from the parsed fit type and passed to the curve and pair helpers. A value of 100 or
        /// more also makes rebuildMethodStandardLists refill PredefinedStandardList.
        /// </summary>
        [AccessOnly]
        public int polyOrder { get; set; }
        /// <summary>
        /// Parsed together with polyOrder from the same fit-type string, and passed to
        /// MakeCalibrationCurve.
        /// </summary>
        [AccessOnly]
        public int zeroTreatment { get; set; }
        [AccessOnly]
        public bool isCalibrated { get { return _isCalibrated; } }
        private bool _isCalibrated;
        protected double _analysisWL = 562;
        protected string _analysisWLName = "A562";
        protected string _componentName = "ProteinBCA";
        protected string _standardGroupId = string.Empty;
        protected double _displayStart = 450;
        protected double _displayEnd = 750;

        public QuantifyWithStandards(string standardGroupId)
        {
            _standardGroupId = standardGroupId;
        }

        protected IQuantMethodInterface _quantMethod;

        /// <summary>
        /// Each call builds a fresh method and replaces _quantMethod. _standards is not cleared, so
        /// standards added earlier are copied into the new method at the next Calibrate.
        /// </summary>
        public virtual IQuantMethodInterface CreateQuantMethod()
        {

            IQuantMethodInterface quantMethod = null;


            // all quant methods use UV_BEER, so this should be the same for all of them.
            // this gets a new Beers-Law style quant method interface
            quantMethod = QuantInterfaces.IQuantMethodFactory.CreateMethod((int)MethodTypeEnum.Standard);

            UVQuantParamObject quantParam =  new UVQuantParamObject();

            if (quantParam != null)
            {
                quantParam.QuantGeneral.MethodType = (int)MethodTypeEnum.Standard;

                quantParam.QuantGeneral.DisplayStartLocation = displayStart;
                quantParam.QuantGeneral.DisplayEndLocation = displayEnd;
                quantParam.QuantGeneral.CheckMonotone = false;

                // After clearing, exactly one component and one measurement are added below. Later
                // code reads ComponentList[0] as the analyte.
                quantParam.QuantComponents.ComponentList.Clear();
                quantParam.QuantMeasurements.MeasurementList.Clear();
                quantParam.QuantComposites.CompositeList.Clear();

                quantParam.QuantGeneral.CustomMethod = 0;
                // this should always be non-zero or we'd have seriously problems
                QuantPathlengthInfo qpInfo = new QuantPathlengthInfo();
                // The pathlength starts fixed at 1.0. CurrentPathlength is then overwritten from
                // each data vector in AddStandard, UpdateStandard and Quantify.
                qpInfo.PathlengthType = PathlengthTypes.PATHLENGTH_TYPE_FIXED;
                qpInfo.DefaultPathlength = 1.0D;
                qpInfo.CurrentPathlength = 1.0D;
                quantParam.QuantPathlength = qpInfo;


                // Concentration units come from the mg/mL string resource, and the component is
                // read at analysisWL.
                QuantComponent analyte = QuantParametersSetup.CreateColorimetricComponent(componentName, Strings.IDS_MilGramsPerML, 0, analysisWL);
                quantParam.QuantComponents.ComponentList.Add(analyte);
                // The region starts and ends at analysisWL, so with the defaults it spans 562 to
                // 562, a single point.
                QuantRegion quantRegion = QuantParametersSetup.CreateIntRegion(analysisWL, analysisWL, new int[] { 1 });

                quantRegion.RegUsePctMeasCorrect = false;

                quantParam.QuantRegions.RegionList.Add(quantRegion);

                // The measurement's name is analysisWLName, which is "A562" by default.
                QuantMeasurement meas = QuantParametersSetup.CreateWavelengthMeasurement(analysisWL, analysisWLName);
                quantParam.QuantMeasurements.MeasurementList.Add(meas);

                // 1 is what the earlier uv quant methods used, and the tests are designed to pass with 1 as well.
                quantParam.QuantStandards.CombineReplicateStds = 1;

                quantMethod.QuantParameters = quantParam;
            }

            _isCalibrated = false;
            _quantMethod = quantMethod;
            return quantMethod;
        }

        /// <summary>
        /// Does no work and always reports success.
        /// </summary>
        public bool LoadStandards()
        {
            // the quant engine does this when it builds the quant method from the dto object.
            return true;
        }

        /// <summary>
        /// Cleared at the start of every Quantify and filled with the method's error list only when
        /// Predict fails.
        /// </summary>
        public List<string> Errors { get; set; }

        /// <summary>
        /// Reports 0 before any standard has been added, rather than failing on the null list.
        /// </summary>
        public int StandardsCount
        {
            get
            {
                if (null == _standards)
                {
                    return 0;
                }

                return _standards.Count;
            }
        }

        /// <summary>
        /// Pairs a standard with the caller's id so DeleteStandards and ChangeQuantConcentrations
        /// can find it. Ids are not checked for uniqueness.
        /// </summary>
        protected class StandardWithID
        {
            public StandardWithID(QuantStandard q, string ID)
            {
                qs = q;
                id = ID;
            }

            public QuantStandard qs;
            public string id;

        }

        /// <summary>
        /// Kept in insertion order, which UpdateStandard relies on for its index.
        /// rebuildMethodStandardLists copies these QuantStandard objects into the method by
        /// reference.
        /// </summary>
        List<StandardWithID> _standards;

        /// <summary>
        /// Each standard holds one data vector, one concentration and the vector's effective
        /// pathlength. The method's own standard list is untouched until Calibrate rebuilds it.
        /// </summary>
        public bool AddStandard(IDataVector idv, double conc, string id)
        {
            if (null == _quantMethod)
            {
                return false;
            }

            if (null == _standards)
            {
                _standards = new List<StandardWithID>();
            }

            QuantStandard qsStandard = new QuantStandard();
            qsStandard.StandardPathlength = HelperItems.GetEffectivePathlength(idv);
            qsStandard.StandardData.Add(idv);
            qsStandard.StandardName = idv.Title;
            qsStandard.StandardConcentrations.Add(conc);

            StandardWithID s = new StandardWithID(qsStandard, id);
            // this matches apples to apples
            _standards.Add(s);

            (_quantMethod.QuantParameters as UVQuantParamObject).QuantPathlength.CurrentPathlength = HelperItems.GetEffectivePathlength(idv);

            // Tags the source vector as a standard through the Standard string resource.
            HelperItems.SetMeasurementType(idv, Strings.IDS_Standard);

            _isCalibrated = false;
            return true;
        }

        /// <summary>
        /// Swaps the entry at standardIndex in place so the order of the other standards is kept.
        /// The index must lie between 0 and Count - 1, or RemoveAt throws
        /// ArgumentOutOfRangeException; on an empty list every index throws.
        /// </summary>
        public bool UpdateStandard(IDataVector idv, double conc, string id, int standardIndex)
        {
            if (null == _quantMethod)
            {
                return false;
            }

            if (null == _standards)
            {
                _standards = new List<StandardWithID>();
            }

            QuantStandard qsStandard = new QuantStandard();
            qsStandard.StandardPathlength = HelperItems.GetEffectivePathlength(idv);
            qsStandard.StandardData.Add(idv);
            qsStandard.StandardName = idv.Title;
            qsStandard.StandardConcentrations.Add(conc);

            StandardWithID s = new StandardWithID(qsStandard, id);

            // remove the spot-holder.
            _standards.RemoveAt(standardIndex);
            _standards.Insert(standardIndex, s);

            (_quantMethod.QuantParameters as UVQuantParamObject).QuantPathlength.CurrentPathlength = HelperItems.GetEffectivePathlength(idv);

            HelperItems.SetMeasurementType(idv, Strings.IDS_Standard);
            _isCalibrated = false;
            return true;
        }

        /// <summary>
        /// A null id removes every standard; otherwise only the entries whose id matches are
        /// removed. Returns true even when nothing matched.
        /// </summary>
        public bool DeleteStandards(string id)
        {
            if (null == _quantMethod)
            {
                return false;
            }

            if (null == _standards)
            {
                return false;
            }

            // The loop walks backwards so RemoveAt never shifts an entry that is still to be
            // visited. Example: ids [a, b, a] with id "a": i=2 is removed, i=1 is kept, i=0 is
            // removed, leaving [b].
            for (int i = _standards.Count - 1; i >= 0; i--)
            {
                StandardWithID s = _standards[i];

                if (null != id && s.id != id)
                {
                    continue;
                }

                _standards.RemoveAt(i);
            }

            _isCalibrated = false;
            return true;

        }

        /// <summary>
        /// Returns null when there is no method or no parameters, and also when Predict fails; in
        /// that case Errors holds the reasons.
        /// </summary>
        public IReportable Quantify(IDataVector DataVector)
        {
            if (null == _quantMethod || null == _quantMethod.QuantParameters)
            {
                return null;
            }

            IReportable results = null;


            List<string> errors = null;

            // Clearing Errors first keeps errors from an earlier call from surviving a successful
            // prediction.
            Errors = null;

            (_quantMethod.QuantParameters as UVQuantParamObject).QuantPathlength.CurrentPathlength = HelperItems.GetEffectivePathlength(DataVector);

            // The current pathlength is set from the sample just before this call, so the
            // prediction uses the sample's pathlength rather than the last standard's.
            if (_quantMethod.Predict(DataVector, ref errors))
            {
                results = _quantMethod.QuantResults;
            }
            else
            {
                Errors = errors;
            }

            return results;
        }

        /// <summary>
        /// Clears the method's StandardList and refills it with the same QuantStandard objects held
        /// in _standards. Edits made by ChangeQuantConcentrations therefore reach the method.
        /// PredefinedStandardList is touched only when polyOrder is 100 or more; it is cleared and
        /// refilled with clones.
        /// </summary>
        protected void rebuildMethodStandardLists()
        {
            UVQuantParamObject qp = (_quantMethod.QuantParameters as UVQuantParamObject);

            ListWithEvents<QuantStandard> statStandardList = null;

            if (polyOrder >= 100)    // Force using user defined standards instead of standards_std
            {
                statStandardList = qp.QuantStandards.PredefinedStandardList;
                statStandardList.Clear();
            }

            if (null == _standards)
            {
                _standards = new List<StandardWithID>();
            }

            qp.QuantStandards.StandardList.Clear();
            foreach (StandardWithID s in _standards)
            {
                qp.QuantStandards.StandardList.Add(s.qs);

                if (null != statStandardList)
                {
                    QuantStandard newStandard = (QuantStandard)s.qs.Clone();
                    statStandardList.Add(newStandard);
                }
            }
        }

        // just replace the generation of the Quant standards and that's all.
        public bool AddUserDefinedStandards(double[] abs, double[] conc, string fittype)
        {
            // Needs two non-empty arrays of equal length, paired by index. For example, abs {0.1,
            // 0.5} with conc {0.2, 1.0} builds two standards. _standards is bypassed, so a later
            // Calibrate() rebuild replaces the StandardList filled here.
            if (null == abs || null == conc || abs.Length != conc.Length || abs.Length == 0)
                return false;

            UVQuantParamObject qp = (_quantMethod.QuantParameters as UVQuantParamObject);

            ListWithEvents<QuantStandard> statStandardList = qp.QuantStandards.PredefinedStandardList;
            statStandardList.Clear();

            qp.QuantStandards.StandardList.Clear();

            for (int i = 0; i < abs.Length; i++)
            {
                QuantStandard newStandard = new QuantStandard();

                // every standard, the first included, gets its entry in the list of concentrations.
                newStandard.StandardConcentrations.Add(conc[i]);

                // but we bloody well do need to add the absorbance to the list, zero absorbance isn't an error.
                // all of these lists are linked to each other, in order.
                newStandard.StandardBeersYValue.Add(abs[i]);
                // Each standard counts as a single replicate, matching its one Y value.
                newStandard.StandardBeersReplicateCount.Add(1);
                // add it to the standards used to create the calibration curve for QuantOperations (which will be used later on when it 
                // does its predictions)
                statStandardList.Add(newStandard);

                // make a duplicate of the standard (necessary because we can't have the same standard object in two different places
                // at the same time) and add it to the other list used to store data about the processed standards.
                QuantStandard newStandard2 = new QuantStandard();
                newStandard2.StandardConcentrations.Add(conc[i]);
                newStandard2.StandardBeersXValue.Add(conc[i]);
                newStandard2.StandardBeersYValue.Add(abs[i]);
                qp.QuantStandards.StandardList.Add(newStandard2);
            }

            qp.QuantStandards.MeasureStandards = false;

            QuantComponent comp = qp.QuantComponents.ComponentList[0];
            int polyOrder = 0, zeroTreatment = 0;

            // If the string does not parse, the previous polyOrder and zeroTreatment stay in
            // force, both here and on the component.
            if (HelperItems.GetFitInfoFromString(fittype, out polyOrder, out zeroTreatment))
            {
                this.zeroTreatment = zeroTreatment;
                this.polyOrder = polyOrder;

                comp.CorrectCompPolyOrder = polyOrder;
                comp.CorrectCompZeroTreatment = zeroTreatment;
            }

            // The result is stored, so GetCalibrationCurve works only after a successful fit.
            _isCalibrated = _quantMethod.Calibrate();

            return _isCalibrated;
        }

        /// <summary>
        /// Parses the fit exactly as AddUserDefinedStandards does, then calibrates from the
        /// standards in _standards.
        /// </summary>
        public bool Calibrate(string fittype)
        {
            QuantComponent comp = (_quantMethod.QuantParameters as UVQuantParamObject).QuantComponents.ComponentList[0];
            int polyOrder = 0, zeroTreatment = 0;

            if (HelperItems.GetFitInfoFromString(fittype, out polyOrder, out zeroTreatment))
            {
                this.zeroTreatment = zeroTreatment;
                this.polyOrder = polyOrder;

                comp.CorrectCompPolyOrder = polyOrder;
                comp.CorrectCompZeroTreatment = zeroTreatment;
            }

            return Calibrate();
        }

        /// <summary>
        /// Rebuilding first makes the fit use the current _standards, including concentrations
        /// edited since the last calibration.
        /// </summary>
        public bool Calibrate()
        {
            rebuildMethodStandardLists();
            _isCalibrated = _quantMethod.Calibrate();
            return _isCalibrated;
        }

        /// <summary>
        /// Returns null until a calibration has succeeded.
        /// </summary>
        public IDataVector GetCalibrationCurve(IDataVector conc_abs_pairs)
        {
            if (!_isCalibrated)
            {
                return null;
            }

            IDataVector calcurve = HelperItems.MakeCalibrationCurve(_quantMethod, conc_abs_pairs, polyOrder, zeroTreatment);

            if (null != calcurve && null != _calcurveYAxisLabel)
            {
                IVectorAxis va;
                calcurve.GetAxisByType(DataVectorInterfaces.DimensionTypes.Y, out va);
                va.AxisShortTitle = _calcurveYAxisLabel;
                va.AxisLongTitle = _calcurveYAxisLabel;
            }

            return calcurve;
        }

        public IDataVector GetAbsConcPairs()
        {
            return HelperItems.MakeAbsConcPairs(_quantMethod, polyOrder);
        }

        /// <summary>
        /// Returns an empty string when there is no method or when the parameters are not a
        /// UVQuantParamObject. Otherwise it formats r² with three decimals in the invariant
        /// culture, so 0.99876 becomes "0.999".
        /// </summary>
        public string GetR2Value()
        {
            if (null == _quantMethod)
            {
                return string.Empty;
            }

            UVQuantParamObject qp = (_quantMethod.QuantParameters as UVQuantParamObject);

            if (null == qp)
            {
                return string.Empty;
            }

            return qp.QuantComponents.ComponentList[0].ComponentSqCorrelationCoeff.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
        }

        private List<double> GetCorrectionPolynomial()
        {
            // The null-conditional chain yields null when there is no method or the parameters
            // have another type. ToList copies the coefficients into a plain list for
            // serialization.
            ListWithEvents<double> correctionPolynomial = (_quantMethod?.QuantParameters as UVQuantParamObject)?.QuantComponents.ComponentList[0].CorrectionPolynomial;

            if (null == correctionPolynomial)
            {
                return null;
            }

            return correctionPolynomial.ToList();
        }

        /// <summary>
        /// The caller's status is recorded as "True" or "False". "absconcpairs" is added only when
        /// the pair vector exists, and "standardcurve" only when status is also true.
        /// </summary>
        public Dictionary<string, string> GetCalibrationInfo(bool status)
        {
            Dictionary<string, string> kvp = new Dictionary<string, string>();
            kvp.Add("QuantMethodState", status.ToString());

            string r2 = GetR2Value();
            kvp.Add("r2value", r2);

            // The list from GetCorrectionPolynomial may be null, and the serializer receives it
            // unchanged.
            string correctionPolynomial = NServiceKit.Text.TypeSerializer.SerializeToString(GetCorrectionPolynomial());
            kvp.Add("CorrectionPolynomial", correctionPolynomial);

            IDataVector conc_abs_pairs = GetAbsConcPairs();
            if (null != conc_abs_pairs)
            {
                string serializedDV = conc_abs_pairs.SerializeDVToString();
                kvp.Add("absconcpairs", serializedDV);

                if (status)
                {
                    // The curve is only requested when status is true; if status is true while no
                    // calibration has succeeded, GetCalibrationCurve returns null and so does its text.
                    string serializedCal = GetCalibrationCurve(conc_abs_pairs)?.SerializeDVToString();
                    kvp.Add("standardcurve", serializedCal);
                }
            }

            return kvp;
        }

        /// <summary>
        /// Each Guid key is turned into its default lowercase, hyphenated text and compared exactly
        /// with the stored ids, so ids kept in another format never match. Unknown keys are
        /// ignored, _isCalibrated is left as it is, and the result is always true.
        /// </summary>
        public bool ChangeQuantConcentrations(Dictionary<Guid, double> concs)
        {
            bool status = true;
            foreach (KeyValuePair<Guid, double> kvp in concs)
            {
                string id = kvp.Key.ToString();
                foreach (StandardWithID s in this._standards)
                {
                    if (s.id == id)
                    {
                        // Replacing the value on the shared QuantStandard means the next rebuild
                        // and calibration use the new concentration.
                        s.qs.StandardConcentrations.Clear();
                        s.qs.StandardConcentrations.Add(kvp.Value);
                    }
                }
            }
            return status;
        }

        /// <summary>
        /// Returns null for any name not listed. methodInfo is used only for "CustomQuant".
        /// </summary>
        public static QuantifyWithStandards MakeQuantHandler(string quantType, string dtoStandardGroupId, CustomMethodParametersInfo methodInfo)
        {
            QuantifyWithStandards qws = null;

            switch (quantType)
            {
                case "ProteinBCA":
                    qws = new QuantifyProteinBCA(dtoStandardGroupId);
                    break;

                case "ProteinLowry":
                    qws = new QuantifyProteinLowry(dtoStandardGroupId);
                    break;

                case "ProteinPierce":
                    qws = new QuantifyProteinPierce(dtoStandardGroupId);
                    break;

                case "ProteinBradford":
                    qws = new QuantifyProteinBradford(dtoStandardGroupId);
                    break;

                case "CustomQuant":
                    qws = new QuantifyCustomQuantWithStandards(dtoStandardGroupId, methodInfo);
                    break;
            }

            return qws;
        }

    }
}
