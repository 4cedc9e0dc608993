// Stand-in for the maker's DataVectorInterfaces library (spectra as data vectors with axes),
// written from this code's calls.
using System;
using System.Collections.Generic;

namespace DataVectorInterfaces
{
    public enum DimensionTypes
    {
        X_axis,
        Y_axis,
        Y,
        index_X_axis,
        index_Y_axis
    }

    public enum AxisTypes
    {
        Arbitrary,
        Custom
    }

    public interface IVectorAxis
    {
        /// <summary>True when the data are NumElements evenly spaced values from First to Last.</summary>
        bool ImplicitData { get; set; }

        double First { get; set; }

        double Last { get; set; }

        int NumElements { get; set; }

        uint AxisUnit { get; set; }

        string AxisUnitTextLong { get; set; }

        string AxisUnitTextShort { get; set; }

        string AxisShortTitle { get; set; }

        string AxisLongTitle { get; set; }

        double MinValue { get; }

        double MaxValue { get; }

        void SetData(double[] data);

        void SetDataCopy(double[] data);

        void GetData(ref double[] data);
    }

    public interface IDataVector
    {
        /// <summary>Spectra fitted to this one, keyed by their support-vector number.</summary>
        Dictionary<int, IDataVector> SupportDataVectors { get; }

        string Title { get; set; }

        DateTime Time { get; set; }

        void StartObjectChange();

        void EndObjectChange();

        /// <summary>X_axis and index_X_axis give the X axis; Y_axis, Y and index_Y_axis the Y axis.</summary>
        void GetAxisByType(DimensionTypes type, out IVectorAxis axis);

        void CloneTo(ref IDataVector target);
    }
}
