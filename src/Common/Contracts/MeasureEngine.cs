using System;

namespace Pegasus.Common.Contracts.MeasureEngine
{
    /// <summary>A measurement: its blob is UTF-8 JSON of a string-keyed object.</summary>
    public class MeasurementTO
    {
        public Guid Id { get; set; }

        public Guid ExperimentId { get; set; }

        public byte[] Blob { get; set; }
    }
}
