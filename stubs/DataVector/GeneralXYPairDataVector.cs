// Stand-in for the maker's DataVectorBaseItems library, written from this code's calls:
// a spectrum of X/Y pairs that may carry its collect status.
using System;
using System.Collections.Generic;
using System.Linq;
using DataVectorInterfaces;
using ParamObj;
using UVCollectParameters;

namespace DataVectorBaseItems
{
    public class GeneralXYPairDataVector : IDataVector, IParamObjectList, IParamObjectManager
    {
        private VectorAxis _x = new VectorAxis();
        private VectorAxis _y = new VectorAxis();

        public Dictionary<int, IDataVector> SupportDataVectors { get; } = new Dictionary<int, IDataVector>();

        public string Title { get; set; }

        public DateTime Time { get; set; }

        /// <summary>The collect status of the measurement, null when the spectrum has none.</summary>
        public UVCollectStatus CollectStatus { get; set; }

        public void StartObjectChange()
        {
        }

        public void EndObjectChange()
        {
        }

        public void GetAxisByType(DimensionTypes type, out IVectorAxis axis)
        {
            axis = type == DimensionTypes.X_axis || type == DimensionTypes.index_X_axis ? _x : _y;
        }

        public void CloneTo(ref IDataVector target)
        {
            var clone = (GeneralXYPairDataVector)Activator.CreateInstance(GetType());
            clone.Title = Title;
            clone.Time = Time;
            clone._x = _x.Clone();
            clone._y = _y.Clone();
            if (CollectStatus != null)
            {
                clone.CollectStatus = new UVCollectStatus { EffectivePathlength = CollectStatus.EffectivePathlength, MeasurementType = CollectStatus.MeasurementType };
            }
            foreach (var support in SupportDataVectors)
            {
                clone.SupportDataVectors.Add(support.Key, support.Value);
            }
            target = clone;
        }

        public object GetParamObjectByName(string name)
        {
            return CollectStatus != null && name == typeof(UVCollectStatus).FullName ? CollectStatus : null;
        }

        public void GetParamManager(ref IParamObjectManager manager)
        {
            manager = this;
        }

        private class VectorAxis : IVectorAxis
        {
            private double[] _data = new double[0];

            public bool ImplicitData { get; set; }

            public double First { get; set; }

            public double Last { get; set; }

            public int NumElements { get; set; }

            public uint AxisUnit { get; set; }

            public string AxisUnitTextLong { get; set; }

            public string AxisUnitTextShort { get; set; }

            public string AxisShortTitle { get; set; }

            public string AxisLongTitle { get; set; }

            public double MinValue => Values().DefaultIfEmpty().Min();

            public double MaxValue => Values().DefaultIfEmpty().Max();

            public void SetData(double[] data)
            {
                _data = data ?? new double[0];
                NumElements = _data.Length;
                ImplicitData = false;
            }

            public void SetDataCopy(double[] data)
            {
                SetData(data == null ? null : (double[])data.Clone());
            }

            public void GetData(ref double[] data)
            {
                data = Values();
            }

            private double[] Values()
            {
                if (!ImplicitData)
                {
                    return (double[])_data.Clone();
                }
                var values = new double[NumElements];
                for (int i = 0; i < NumElements; i++)
                {
                    values[i] = NumElements == 1 ? First : First + (Last - First) * i / (NumElements - 1);
                }
                return values;
            }

            public VectorAxis Clone()
            {
                var clone = (VectorAxis)MemberwiseClone();
                clone._data = (double[])_data.Clone();
                return clone;
            }
        }
    }
}
