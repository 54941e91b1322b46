/*
 * A plain settable record for one tunable value: its range, step, current and default values,
 * unit, and a RequireFormula flag that marks entries whose options are raw indices.
 */
using System;

namespace bralezo
{
    public class TuningParameter
    {
        public Int32 ApplicationID { get; set; }
        public String Title { get; set; }
        public bool RequireFormula { get; set; }
        public Single Maximum { get; set; }
        public Single Minimum { get; set; }
        public Single Step { get; set; }
        public Single CurrentValue { get; set; }
        public Single DefaultValue { get; set; }
        public String Unit { get; set; }

        public TuningParameter() { }
    }
}
