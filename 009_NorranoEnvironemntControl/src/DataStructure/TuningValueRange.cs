namespace Norrano.EnvironemntControl.DataStructure
{
    /// <summary>
    /// Describes a tunable integer range in scaled units. A Precision of 100 means a stored 250
    /// stands for 2.50.
    /// </summary>
    public class TuningValueRange
    {
        /// <summary>
        /// 最大精確度的單位是多少
        /// 10 = 0.1
        /// 100 = 0.01
        /// 1000 = 0.001
        /// </summary>
        public uint Precision { get; set; }

        /// <summary>
        /// 數值的最小基準值(Base 數值)
        /// </summary>
        public uint BaseValue { get; set; }

        /// <summary>
        /// 數值增加幅度(精確度)
        /// </summary>
        public uint Increment { get; set; }

        /// <summary>
        /// 數值的最大基準值
        /// </summary>
        public uint MaximumValue { get; set; }
    }
}
