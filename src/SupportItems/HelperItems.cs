using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BasicMathOperations;
using DataVectorBaseItems;
using DataVectorInterfaces;
using DataVectorOperations;
using Pegasus.Common.Contracts.MeasureEngine;
using ParamObj;
using QuantFileFormat;
using QuantInterfaces;
using RobsonUtilities;
using RobsonDefines;
using SpectrumFileFormat;
using UVCollectParameters;
using UVResources;

namespace SupportItems
{
    public class HelperItems
    {
        private static Dictionary<string, FitInfo> _fitTable;

        /// <summary>
        /// Fit names map to a polynomial order and a zero treatment, where 1 forces the fit through
        /// zero. Order 100 marks interpolation; MakeAbsConcPairs and MakeCalibrationCurve treat any
        /// order of 100 or more as interpolation. Keys must already be in makeKey form, meaning
        /// lower case with no spaces or hyphens.
        /// </summary>
        static HelperItems()
        {
            _fitTable = new Dictionary<string, FitInfo>();
            _fitTable.Add("none", new FitInfo(0, 0));
            _fitTable.Add("interpolation", new FitInfo(100, 0));
            _fitTable.Add("linear", new FitInfo(1, 0));
            _fitTable.Add("linearthruzero", new FitInfo(1, 1));
            _fitTable.Add("2ndorderpolynomial", new FitInfo(2, 0));       // keep for backward compatibility.
            _fitTable.Add("secondorderpoly", new FitInfo(2, 0));
            _fitTable.Add("2ndorderpolythroughzero", new FitInfo(2, 1));  // keep for backward compatibility.
            _fitTable.Add("secondorderpolythruzero", new FitInfo(2, 1));
            _fitTable.Add("3rdorderpolynomial", new FitInfo(3, 0));       // keep for backward compatibility.
            _fitTable.Add("thirdorderpoly", new FitInfo(3, 0));
            _fitTable.Add("3rdorderpolythroughzero", new FitInfo(3, 1));  // keep for backward compatibility.
            _fitTable.Add("thirdorderpolythruzero", new FitInfo(3, 1));
        }

        /// <summary>
        /// Writes the pathlength into the Y axis unit text only for absorbance axes with a known
        /// pathlength. Returns false when nothing was changed.
        /// </summary>
        public static bool AddPathlengthToYAxisLabel(IDataVector idv)
        {
            bool rv = false;
            double pathlength = GetEffectivePathlength(idv);
            if (pathlength >= 0)//current pathlength found
            {
                string strPath;
                // Pathlengths under 1 keep one decimal so they do not round to 0, for example 0.5
                // gives "0.5". Larger values are whole numbers, for example 10.0 gives "10".
                if (pathlength < 1)
                {
                    strPath = pathlength.ToString("F1");
                }
                else
                {
                    strPath = pathlength.ToString("F0");
                }
                IVectorAxis axis;
                idv.GetAxisByType(DimensionTypes.index_Y_axis,out axis);
                if (axis != null && axis.AxisUnit == (uint)DataVectorUnits.Abs)
                {
                    string str = String.Format(UVResources.Translatable.Strings.IDS_mm_abs_long, strPath);
                    axis.AxisUnitTextLong = str;
                    str = String.Format(UVResources.Translatable.Strings.IDS_mm_abs_short, strPath);
                    axis.AxisUnitTextShort = str;
                    rv = true;
                }
            }

            return rv;
        }

        /// <summary>
        /// Returns -1 when there is no collect status or the value is not a double. Callers test
        /// for a result of 0 or more.
        /// </summary>
        public static double GetEffectivePathlength(IDataVector DataVector)
        {
            IParamObjectList DataVectorWithParms = DataVector as IParamObjectList;
            double currentPathlength = -1;  // initial invalid value
            if (DataVectorWithParms != null)
            {
                ParamObject collectStatus = DataVectorWithParms.GetParamObjectByName("UVCollectParameters.UVCollectStatus") as UVCollectStatus;
                if (collectStatus != null)
                {
                    object value = collectStatus.GetByName("EffectivePathlength");
                    if (value is double)
                        currentPathlength = (double)value;
                }
            }
            return currentPathlength;
        }

        /// <summary>
        /// The data vector must implement IParamObjectList, or the cast throws. A missing manager
        /// or status is silently ignored.
        /// </summary>
        public static void SetMeasurementType(IDataVector idv, string type)
        {
            if (idv != null)
            {
                IParamObjectManager idvManager = null;
                ((IParamObjectList)idv).GetParamManager(ref idvManager);
                SetMeasurementType(idvManager, type);
            }
        }
        public static void SetMeasurementType(IParamObjectManager ParamObjectManager, string type)
        {
            if (ParamObjectManager != null)
            {
                ParamObject collectionParamObject = ParamObjectManager.GetParamObjectByName("UVCollectParameters.UVCollectStatus") as ParamObject;
                UVCollectStatus CollectStatus = null;
                if (collectionParamObject != null)
                {
                    CollectStatus = collectionParamObject as UVCollectStatus;
                }
                SetMeasurementType(CollectStatus, type);
            }
        }
        public static void SetMeasurementType(UVCollectStatus CollectStatus, string type)
        {
            if (CollectStatus != null)
            {
                CollectStatus.MeasurementType = type;
            }
        }

        //******************************************************************
        // PUBLIC MEMBER FUNCTIONS
        //******************************************************************

        //--------------------------------------------------------------------------
        //! \brief        use the specified unit name to define the component's available unit parameters
        //! \param[in]    component (QuantComponent)
        //! \param[in]    QuantOptions (QuantOptionsParamObject)
        //! \param[in]    UnitName (string) 
        //--------------------------------------------------------------------------
        public static void ChangeComponentUnits(QuantComponent component, QuantInterfaces.QuantOptionsParamObject QuantOptions, string UnitName)
        {
            ListWithEvents<QuantOptionsUnitParamObject> unitList = null;
            QuantOptionsUnitParamObject unit = null;

            if ((component != null) && (QuantOptions != null))
            {
                // Get the quant unit list which defines the possible values for Predicted units for a component
                unitList = QuantOptions.GetByName("UnitList") as ListWithEvents<QuantOptionsUnitParamObject>;
                // get the item in the unit list that matches the unit name
                if (unitList != null)
                {
                    unit = GetQuantOptionUnit(UnitName, unitList);
                }

                // if the unit is found, set the component parameters 
                if ((component != null) && (unit != null))
                {
                    // since the unit group is the same, keep the multiplier and adjust decimals accordingly.
                    if ((component.ComponentUnitPredictionGroup == unit.UnitGroup)
                        && (component.ComponentUnitPredictionMultiplier != unit.LogMultiplier))
                    {
                        // Keeps the displayed precision when the scale changes within one unit
                        // group. For example, moving from a multiplier of 0 to -3 adds 3 decimals.
                        int incr = (int)(component.ComponentUnitPredictionMultiplier - unit.LogMultiplier);

                        component.ComponentDecimals = component.ComponentDecimals + incr;
                    }

                    // must set unit group before unit name, because set unit name may use unit group (SetValue)
                    component.ComponentUnitPredictionGroup = unit.UnitGroup;
                    component.ComponentUnitPrediction = unit.InternalName;
                    component.ComponentUnitPredictionMultiplier = unit.LogMultiplier;
                }
            }
        }

        //--------------------------------------------------------------------------
        //! \brief        Find the quant options parameter that corresponds to a given unit name
        //! \param[in]    Units (string)
        //! \param[in]    OptionsUnitList (ListWithEvents<QuantOptionsUnitParamObject>)
        //! \return       Found Option (QuantOptionsUnitParamObject)
        //--------------------------------------------------------------------------
        public static QuantOptionsUnitParamObject GetQuantOptionUnit(string Units, ListWithEvents<QuantOptionsUnitParamObject> OptionsUnitList)
        {
            QuantOptionsUnitParamObject quantOptionUnit = null;

            // search for a named unit from the list of options and return its object
            foreach (QuantOptionsUnitParamObject unit in OptionsUnitList)
            {
                if (unit.DisplayName == Units)
                {
                    return unit;
                }
            }
            // not found, so returns null
            return quantOptionUnit;
        }

        public static void GetInstrumentMinMaxWavelength(out double minWL, out double maxWL)
        {
            minWL = 220.0;
            maxWL = 850.0;
        }

        /// <summary>
        /// Normalizes free-form fit names so that, for example, "Linear Thru-Zero" and
        /// "linearthruzero" match. Null or empty input gives an empty key, which is not in the fit
        /// table.
        /// </summary>
        private static string makeKey(string freeformKey)
        {
            string retVal = string.Empty;
            // remove any space or hyphens
            // make lower case
            if (string.IsNullOrEmpty(freeformKey))
            {
                return retVal;
            }

            freeformKey = freeformKey.Replace(" ", string.Empty);
            freeformKey = freeformKey.Replace("-", string.Empty);

            retVal = freeformKey.ToLowerInvariant();

            return retVal;
        }

        /// <summary>
        /// Unknown names return false, and both outputs are left at 0.
        /// </summary>
        public static bool GetFitInfoFromString(string fitname, out int polyOrder, out int zeroTreatment)
        {
            bool retVal = false;
            polyOrder = 0;
            zeroTreatment = 0;

            string key = makeKey(fitname);
            FitInfo value = null;
            _fitTable.TryGetValue(key, out value);

            if (value != null)
            {
                retVal = true;

                polyOrder = value.polyOrder;
                zeroTreatment = value.zeroTreatment;
            }

            return retVal;
        }

        // make abs vs conc. for standards view
        // (and to send as curve fit source data, solely in case of interpolation)
        public static IDataVector MakeAbsConcPairs(IQuantMethodInterface iqm, int polyOrder, int componentIndex = 0)
        {
            if (iqm == null)
            {
                return null;
            }

            UVQuantParamObject UVParam = iqm.QuantParameters as UVQuantParamObject;

            if (UVParam == null)
            {
                return null;
            }

            if (UVParam.QuantStandards == null)
            {
                return null;
            }

            IDataVector rv = new UVSpectrum();

            IVectorAxis yAxis = null;
            IVectorAxis xAxis = null;
            double[] xData = null;
            double[] yData = null;

            ListWithEvents<QuantStandard> stdList = UVParam.QuantStandards.StandardList;
            ListWithEvents<QuantStandard> preStdList = UVParam.QuantStandards.PredefinedStandardList;

            bool interp = polyOrder >= 100;
            int i = 0;

            rv.StartObjectChange();
            if (interp)
            {
                // First pass counts the qualifying standards so the arrays are sized exactly
                // before the second pass fills them.
                for (int j = 0; j < preStdList.Count; j++)
                {
                    if (preStdList[j].StandardUsage == StandardUsageTypes.kForCalibration && preStdList[j].StandardBeersReplicateCount[componentIndex] > 0)
                    {
                        i++;
                    }
                }
                xData = new double[i];
                yData = new double[i];
                i = 0;
                for (int j = 0; j < preStdList.Count; j++)
                {
                    if (preStdList[j].StandardUsage == StandardUsageTypes.kForCalibration && preStdList[j].StandardBeersReplicateCount[componentIndex] > 0)
                    {
                        xData[i] = preStdList[j].StandardBeersXValue[componentIndex];
                        yData[i] = preStdList[j].StandardBeersYValue[componentIndex];
                        i++;
                    }
                }
                // sort together as x,y value pairs
                LinearInterpolations lin = new LinearInterpolations();
                lin.SortDataPairs(xData, yData, SortTypes.Paired_XY, SortDirections.Ascending);
            }
            else
            {
                // The arrays are sized to all standards and then cut to the ones used for
                // calibration.
                xData = new double[stdList.Count];
                yData = new double[stdList.Count];
                i = 0;
                for (int j = 0; j < stdList.Count; j++)
                {
                    if (stdList[j].StandardUsage == StandardUsageTypes.kForCalibration)
                    {
                        xData[i] = stdList[j].StandardBeersXValue[componentIndex];
                        yData[i] = stdList[j].StandardBeersYValue[componentIndex];
                        i++;
                    }
                }
                Array.Resize(ref xData, i);
                Array.Resize(ref yData, i);
            }
            rv.GetAxisByType(DimensionTypes.index_X_axis, out xAxis);
            rv.GetAxisByType(DimensionTypes.index_Y_axis, out yAxis);
            // When pathlength varies between standards, X holds path times concentration instead
            // of concentration.
            if (UVParam.QuantPathlength.PathAlwaysTheSame)
            {
                xAxis.AxisUnitTextLong = UVParam.QuantComponents.ComponentList[componentIndex].ComponentUnitStd;
                xAxis.AxisUnitTextShort = UVParam.QuantComponents.ComponentList[componentIndex].ComponentUnitStd;
            }
            else
            {
                xAxis.AxisUnitTextLong = "Path x Conc (mm " + UVParam.QuantComponents.ComponentList[componentIndex].ComponentUnitStd + ")";
                xAxis.AxisUnitTextShort = "Path x Conc";
            }
            yAxis.AxisUnitTextLong = "Absorbance";
            yAxis.AxisUnitTextShort = "Abs";

            xAxis.SetDataCopy(xData);
            yAxis.SetDataCopy(yData);

            // The X display range is set to the data extent, and MakeCalibrationCurve relies on
            // this range.
            xAxis.First = xAxis.MinValue;
            xAxis.Last = xAxis.MaxValue;
            rv.EndObjectChange();

            return rv;
        }


        /// <summary>
        /// Returns a curve of 101 points generated from the component's correction polynomial, or
        /// the pairs themselves for interpolation. Returns null on missing input or when curve
        /// generation fails.
        /// </summary>
        public static IDataVector MakeCalibrationCurve(IQuantMethodInterface iqm, IDataVector abs_conc_pairs, int polyOrder, int zeroTreatment, int componentIndex = 0)
        {
            IDataVector rv = null;

            if (iqm == null)
            {
                return rv;
            }

            UVQuantParamObject UVParam = iqm.QuantParameters as UVQuantParamObject;

            if (UVParam == null)
            {
                return rv;
            }

            if (UVParam.QuantStandards == null)
            {
                return rv;
            }

            if (abs_conc_pairs == null)
            {
                return rv;
            }

            IVectorAxis yAxis = null;
            IVectorAxis xAxis = null;
            abs_conc_pairs.GetAxisByType(DimensionTypes.index_X_axis, out xAxis);
            abs_conc_pairs.GetAxisByType(DimensionTypes.index_Y_axis, out yAxis);

            PolynomialCurves pc = new PolynomialCurves();

            bool interp = polyOrder >= 100;

            double maxx = xAxis.MaxValue;               // max x value
            double minx = xAxis.MinValue;               // min x value
            double maxy = yAxis.MaxValue;               // max y value
            double miny = yAxis.MinValue;               // min y value
            double currentXFirst = xAxis.First;
            double currentXLast = xAxis.Last;

            double xrange = maxx - minx;                // range in x axis data
            // Pads each range by 1.5 percent per side. For example, X data from 0 to 2 becomes
            // -0.03 to 2.03.
            double ax = xrange * 0.015;//1.5%
            maxx = maxx + ax;                           // add 1.5% and subtract 1.5%
            minx = minx - ax;                           // to the data's max and min ranges to be ok for display

            double yrange = maxy - miny;                // range in y axis data
            double ay = yrange * 0.015;//1.5%
            // When all Y values are equal, the padding falls back to 1.5 percent of the value. If
            // every value is 0, the padding stays 0.
            if (ay == 0)
            {   // values were 0 so have zero range
                ay = maxy * 0.015;//1.5%
            }
            maxy = maxy + ay;                           // add 1.5% and subtract 1.5%
            miny = miny - ay;                           // to the data's max and min ranges to be ok for display

            // only truncate min value of data if its magnitude is greater than 1
            if (Math.Abs(minx) > 1.0)
                minx = (int)minx;   // just truncate

            double minVisibleCalCurveX = minx;
            double maxVisibleCalCurveX = maxx;
            double miny1 = miny;
            double maxy1 = maxy;

            // Now, add the zero point appropriately, if display range is same sign as data
            if (zeroTreatment != 0)
            {
                // For fits through zero, the range is extended to include the origin when the data
                // lie entirely on one side of it.
                if (minx > 0.0 && maxx > 0.0)
                {   // both x axis data points are positive and zero point is NOT within this range:
                    // add zero point to the range on x axis
                    minx = 0.0;
                    currentXFirst = 0.0;
                    minVisibleCalCurveX = 0.0;
                }
                else if (minx < 0.0 && maxx < 0.0)
                {   // both x axis data points are negative (could happen if inverted cal. curve defined)
                    maxx = 0.0;
                    currentXLast = 0.0;
                    maxVisibleCalCurveX = 0.0;
                } // else zero point is within this range

                // do similarly for y-axis data (values are for example absorbance values)
                if (miny > 0.0 && maxy > 0.0)
                {
                    miny = 0.0;
                    miny1 = 0.0;
                }
                else if (miny < 0.0 && maxy < 0.0)
                {
                    maxy = 0.0;
                    maxy1 = 0.0;
                }
            }

            ListWithEvents<double> correctionPoly = UVParam.QuantComponents.ComponentList[componentIndex].CorrectionPolynomial;

            if (!interp)
            {
                IDataVector calVector1 = null;
                abs_conc_pairs.CloneTo(ref calVector1);

                IVectorAxis calXAxis1 = null;
                IVectorAxis calYAxis1 = null;
                calVector1.GetAxisByType(DimensionTypes.index_X_axis, out calXAxis1);
                calVector1.GetAxisByType(DimensionTypes.index_Y_axis, out calYAxis1);
                if (calXAxis1 != null && calYAxis1 != null)
                {
                    // A zero-width X range cannot be drawn, so the padded visible limits are used
                    // instead.
                    if (xAxis.First == xAxis.Last)
                    {   // no x range defined - fall back to visible min/max values
                        calXAxis1.First = minVisibleCalCurveX;
                        calXAxis1.Last = maxVisibleCalCurveX;
                    }
                    else
                    {
                        calXAxis1.First = currentXFirst;
                        calXAxis1.Last = currentXLast;
                    }
                    calYAxis1.First = miny1;
                    calYAxis1.Last = maxy1;
                }
                // The curve is evaluated over currentXFirst to currentXLast even when the axis
                // fell back to the visible limits above.
                if (pc.GenerateCurve(calVector1, correctionPoly, currentXFirst, currentXLast, 101))
                {
                    rv = calVector1;
                }
            }
            else
            {   // interpolation: use the pairs directly
                rv = abs_conc_pairs;
            }

            return rv;
        }

        private class FitInfo
        {
            public int polyOrder;
            public int zeroTreatment;

            public FitInfo(int p, int z)
            {
                polyOrder = p;
                zeroTreatment = z;
            }
        }
    }
}
