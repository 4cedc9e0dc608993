// Stand-in for the maker's QuantInterfaces library (quantification methods, their options and
// reports), written from this code's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using DataVectorInterfaces;
using ParamObj;

namespace QuantInterfaces
{
    /// <summary>The parameters of a quant method.</summary>
    public interface IQuantParameters
    {
    }

    public interface IQuantMethodInterface
    {
        IQuantParameters QuantParameters { get; set; }

        /// <summary>The report of the last successful Predict, else null.</summary>
        IReportable QuantResults { get; }

        bool Calibrate();

        bool Predict(IDataVector dv);

        bool Predict(IDataVector dv, ref List<string> errors);

        /// <summary>Predicts with the given parameters; errors (created when null) gets the reasons of a failure.</summary>
        bool Predict(IQuantParameters parameters, IDataVector dv, bool newPrediction, ref List<string> errors);

        void UpdateRegionUsedForFactorMethod();
    }

    /// <summary>Marks a plug-in's quant method class with the method type it provides.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class QuantMethodTypeAttribute : Attribute
    {
        public QuantMethodTypeAttribute(int methodType)
        {
            MethodType = methodType;
        }

        public int MethodType { get; }
    }

    public static class IQuantMethodFactory
    {
        private static readonly Dictionary<int, Type> _methods = new Dictionary<int, Type>();

        /// <summary>A new method of the type that a loaded plug-in provides, else null.</summary>
        public static IQuantMethodInterface CreateMethod(int methodType)
        {
            return _methods.TryGetValue(methodType, out Type type) ? (IQuantMethodInterface)Activator.CreateInstance(type) : null;
        }

        internal static void Register(int methodType, Type type)
        {
            _methods[methodType] = type;
        }
    }

    public enum CompositeTypeEnum
    {
        User
    }

    public class QuantOptionsParamObject : ParamObject
    {
        public ListWithEvents<QuantOptionsUnitParamObject> UnitList { get; } = new ListWithEvents<QuantOptionsUnitParamObject>();

        public ListWithEvents<QuantOptionsComponentParamObject> ComponentList { get; } = new ListWithEvents<QuantOptionsComponentParamObject>();
    }

    /// <summary>A concentration unit; LogMultiplier is its power-of-ten offset within UnitGroup.</summary>
    public class QuantOptionsUnitParamObject : ParamObject
    {
        public QuantOptionsUnitParamObject(bool enabled, string displayName, string internalName, string unitGroup, int logMultiplier)
        {
            DisplayName = displayName;
            InternalName = internalName;
            UnitGroup = unitGroup;
            LogMultiplier = logMultiplier;
        }

        public string DisplayName { get; }

        public string InternalName { get; }

        public string UnitGroup { get; }

        public int LogMultiplier { get; }
    }

    public class QuantOptionsComponentParamObject : ParamObject
    {
        public string Name { get; set; }
    }

    /// <summary>A report or a group of it: SubComponents are the Items.</summary>
    public class SpectrumResults : ParamObject, IReportable
    {
        public string Name { get; set; }

        public List<IReportable> Items { get; } = new List<IReportable>();

        public IEnumerable SubComponents => Items;
    }
}
