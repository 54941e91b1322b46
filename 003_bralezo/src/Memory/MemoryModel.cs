/*
 * Data shapes for memory timing settings. Each entry names a channel and register, its current
 * value, whether it may be edited, and a list of allowed ranges given by base, step, maximum and
 * precision.
 */
using System;
using System.Collections.Generic;

namespace bralezo.Memory
{
    public class MemoryTimingValueRange
    {
        public Int32 Precision
        {
            get;
            set;
        }

        public Int32 BaseValue
        {
            get;
            set;
        }

        public Int32 Increment
        {
            get;
            set;
        }

        public Int32 MaximumValue
        {
            get;
            set;
        }
    }

    public class MemoryTimingConfigData
    {
        /// <summary>
        /// A new entry starts with an empty range list rather than null, a value of 0 and editing
        /// off, so ranges can be added directly.
        /// </summary>
        public MemoryTimingConfigData()
        {
            ValueRanges = new List<MemoryTimingValueRange>();
            CurrentValue = 0;
            IsEditable = false;
        }

        public MemoryChannel Channel { get; set; }
        public MemoryRegister Register { get; set; }
        public String Hint { get; set; }
        public List<MemoryTimingValueRange> ValueRanges { get; set; }
        public Int32 CurrentValue { get; set; }
        public Boolean IsEditable { get; set; }
    }
}
