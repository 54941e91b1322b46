/*
 * Plain data holders for tuning settings: TunningValueRange describes a stepped run of values from
 * BaseValue to MaximumValue with a Precision, TunningConfigData describes one setting with its
 * ranges, current, default and active values and display flags, and SaveTunningConfigData keeps
 * only the id, type, current value and editability.
 */
using System.Collections.Generic;

namespace bralezo.DataStructure
{
    public class TunningValueRange
    {
        public uint Precision { get; set; }
        public uint BaseValue { get; set; }
        public uint Increment { get; set; }
        public uint MaximumValue { get; set; }

        public TunningValueRange() { }
    }

    public class TunningConfigData
    {
        /// <summary>
        /// ValueRanges starts as an empty list so ranges can be added directly; IsEditable defaults
        /// to true, and Title, Hint, Unit and SpecialString stay null until set.
        /// </summary>
        public TunningConfigData()
        {
            this.ApplicationId = 0;
            this.Type = TunningConfigDataType.None;
            this.ValueRanges = new List<TunningValueRange>();
            this.CurrentValue = 0;
            this.DefaultValue = 0;
            this.ActiveValue = 0;
            this.IsEditable = true;
            //Extend
            this.IsUsingFormula = false;
            this.IsSpecialIndexBase33MHZ = false;
            this.IsAutoOption = false;
            this.IsSignSymbol = false;
        }

        public string Title { get; set; }

        public string Hint { get; set; }

        public int ApplicationId { get; set; }

        public TunningConfigDataType Type { get; set; }

        public List<TunningValueRange> ValueRanges { get; set; }

        public uint CurrentValue { get; set; }

        public uint DefaultValue { get; set; }

        public uint ActiveValue { get; set; }

        public string Unit { get; set; }

        public string SpecialString { get; set; }

        public bool IsEditable { get; set; }

        public bool IsUsingFormula { get; set; }

        public bool IsSpecialIndexBase33MHZ { get; set; }

        public bool IsAutoOption { get; set; }

        public bool IsSignSymbol { get; set; }
    }

    public class SaveTunningConfigData
    {
        /// <summary>
        /// Defaults match TunningConfigData's: id 0, type None, value 0, editable.
        /// </summary>
        public SaveTunningConfigData()
        {
            this.ApplicationId = 0;
            this.Type = TunningConfigDataType.None;
            this.CurrentValue = 0;
            this.IsEditable = true;
        }

        public int ApplicationId { get; set; }

        public TunningConfigDataType Type { get; set; }

        public uint CurrentValue { get; set; }

        public bool IsEditable { get; set; }
    }
}
