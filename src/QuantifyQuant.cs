/*
 * Wraps quantification methods so a spectrum is predicted with its measured pathlength. Both
 * Quantify methods copy EffectivePathlength from the data vector's UVCollectStatus parameter
 * object into the method's default and current pathlength, then call Predict and return the
 * method's QuantResults. The chemometric variant needs a method passed in and returns null without
 * one. The custom variant builds a method from MethodInfo through
 * QuantParametersSetup.SetupCustomQuant when none is given, and first calibrates it if its
 * parameters say it is uncalibrated. QuantifyCustomQuantWithStandards builds the same custom
 * method for work with standards, keeping it in an inherited field and taking the
 * calibration-curve y-axis label from the equation units.
 */
using ParamObj;
using QuantInterfaces;
using RobsonDefines;
using DataVectorInterfaces;
using DataStorage.SharedObjects;
using System.Collections.Generic;
using RobsonUtilities;
using QuantFileFormat;
using UVCollectParameters;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    public class QuantifyChemometricQuant : ParamObject
    {
        private ChemometricMethodParametersInfo _MethodInfo;

        public ChemometricMethodParametersInfo MethodInfo
        {
            get
            {
                return _MethodInfo;
            }
            set
            {
                _MethodInfo = value;
            }
        }

        /// <summary>
        /// errorList is set to a new list before any return, so callers get an empty list, not
        /// null, even when no method is given.
        /// </summary>
        public IReportable Quantify(IDataVector dataVector, out List<string> errorList, QuantInterfaces.IQuantMethodInterface qntMethod = null)
        {
            IReportable result = null;
            QuantInterfaces.IQuantMethodInterface qntMethodLocal = qntMethod;
            errorList = new List<string>();

            if (qntMethodLocal == null)
            {
                return null;
            }

            // The as-cast gives null for any other parameter type; the pathlength update is then
            // skipped and Predict runs with the method's existing parameters.
            UVQuantParamObject qntParams = qntMethodLocal.QuantParameters as UVQuantParamObject;

            if (qntParams != null)
            {
                IParamObjectList paramListDataVector = dataVector as IParamObjectList;
                if (paramListDataVector != null)
                {
                    // The status is looked up by its full type name. If the vector carries no
                    // parameter list or no such status, the method keeps its stored pathlength.
                    UVCollectStatus status = paramListDataVector.GetParamObjectByName("UVCollectParameters.UVCollectStatus") as UVCollectStatus;
                    if (status != null)
                    {
                        // Default and current are both overwritten, so a measured effective
                        // pathlength of 1.0 replaces whatever values the method held for both.
                        qntParams.QuantPathlength.DefaultPathlength = status.EffectivePathlength;
                        qntParams.QuantPathlength.CurrentPathlength = status.EffectivePathlength;
                    }
                }
            }

            // Assigned back even though it may be the same object, so the method sees the updated
            // pathlength before Predict. If the cast failed, the method keeps its own parameters.
            if (qntParams != null)
                qntMethodLocal.QuantParameters = qntParams;
            // Predict appends its messages to errorList through ref, and the result is read from
            // QuantResults only after Predict has run.
            qntMethodLocal.Predict(qntMethodLocal.QuantParameters, dataVector, true, ref errorList);
            result = qntMethodLocal.QuantResults;

            return result;
        }
    }

    public class QuantifyCustomQuant : ParamObject
    {
        private CustomMethodParametersInfo _MethodInfo;

        public CustomMethodParametersInfo MethodInfo
        {
            get
            {
                return _MethodInfo;
            }
            set
            {
                _MethodInfo = value;
            }
        }

        /// <summary>
        /// Builds a fresh method from the stored MethodInfo on each call. The overload below
        /// ignores the stored info and uses the one passed in.
        /// </summary>
        public IQuantMethodInterface CreateQuantMethod()
        {
            return QuantParametersSetup.SetupCustomQuant(MethodInfo);
        }

        public QuantInterfaces.IQuantMethodInterface CreateQuantMethod(DataStorage.SharedObjects.CustomMethodParametersInfo paramInfo)
        {
            return QuantParametersSetup.SetupCustomQuant(paramInfo);
        }

        public IReportable Quantify(IDataVector dataVector, out List<string> errorList, QuantInterfaces.IQuantMethodInterface qntMethod = null)
        {
            IReportable result = null;
            QuantInterfaces.IQuantMethodInterface qntMethodLocal = qntMethod;
            errorList = new List<string>();

            // The test is on the argument, so a method passed in is used as-is and never rebuilt.
            // Null is returned only if creation also gives null.
            if (qntMethod == null)
            {
                qntMethodLocal = CreateQuantMethod();
            }

            if (qntMethodLocal != null)
            {
                UVQuantParamObject qntParams = qntMethodLocal.QuantParameters as UVQuantParamObject;

                if (qntParams != null)
                {
                    IParamObjectList paramListDataVector = dataVector as IParamObjectList;
                    if (paramListDataVector != null)
                    {
                        UVCollectStatus status = paramListDataVector.GetParamObjectByName("UVCollectParameters.UVCollectStatus") as UVCollectStatus;
                        if (status != null)
                        {
                            qntParams.QuantPathlength.DefaultPathlength = status.EffectivePathlength;
                            qntParams.QuantPathlength.CurrentPathlength = status.EffectivePathlength;
                        }
                    }
                }

                if (qntParams != null)
                    qntMethodLocal.QuantParameters = qntParams;
                // Calibrate if method not calibrated
                if (qntParams != null && !qntParams.QuantGeneral.MethodCalibrated)
                {
                    // Calibration must happen before Predict. Parameters of another type keep
                    // the method's own calibration.
                    qntMethodLocal.Calibrate();// error details ignored, predict will evaluate manual standardization result
                }

                // Predict sees the pathlength update and any calibration done above, because both
                // change the same parameter object first.
                qntMethodLocal.Predict(qntMethodLocal.QuantParameters, dataVector, true, ref errorList);
                result = qntMethodLocal.QuantResults;
            }

            return result;
        }

    }


    // USE THIS CLASS WITH FITS AND CALIBRATION CURVES.
    public class QuantifyCustomQuantWithStandards : QuantifyWithStandards
    {
        /// <summary>
        /// CreateQuantMethod dereferences this without a null check, so it has to be set, normally
        /// by the constructor, before that call.
        /// </summary>
        public CustomMethodParametersInfo MethodInfo { get; set; } = null;

        /// <summary>
        /// Resets the inherited analysis wavelength, its name, the component name and the display
        /// range to zero or empty, so these carry no values into a custom method.
        /// </summary>
        public QuantifyCustomQuantWithStandards(string standardGroupId, CustomMethodParametersInfo methodInfo) : base(standardGroupId)
        {
            _analysisWL = 0;
            _analysisWLName = "";
            _componentName = "";
            _displayStart = 0;
            _displayEnd = 0;
            MethodInfo = methodInfo;
        }

        /// <summary>
        /// Keeps the method in the inherited _quantMethod field as well as returning it. The y-axis
        /// label changes only when an equation with non-empty units exists; otherwise it keeps its
        /// previous value.
        /// </summary>
        public override IQuantMethodInterface CreateQuantMethod()
        {
            _quantMethod = QuantParametersSetup.SetupCustomQuant(MethodInfo);

            if (MethodInfo.AnalysisEquation != null && !string.IsNullOrEmpty(MethodInfo.AnalysisEquation.Units))
                _calcurveYAxisLabel = MethodInfo.AnalysisEquation.Units;

            return _quantMethod;
        }
    }
}
