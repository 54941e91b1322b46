/*
 * Holds a base clock, a ratio, a default graphics value and, for one through six active cores, a
 * current and a default maximum ratio. All are plain auto-properties that start at zero until set.
 */
namespace bralezo.CPU{
    internal class IntelCpuRatioLimit
    {
        public uint BaseClock { get; set; }
        public uint Ratio { get; set; }
        public uint DefaultGFX { get; set; }
        public uint CurrentMaxRatio1C { get; set; }
        public uint DefaultMaxRatio1C { get; set; }
        public uint CurrentMaxRatio2C { get; set; }
        public uint DefaultMaxRatio2C { get; set; }
        public uint CurrentMaxRatio3C { get; set; }
        public uint DefaultMaxRatio3C { get; set; }
        public uint CurrentMaxRatio4C { get; set; }
        public uint DefaultMaxRatio4C { get; set; }
        public uint CurrentMaxRatio5C { get; set; }
        public uint DefaultMaxRatio5C { get; set; }
        public uint CurrentMaxRatio6C { get; set; }
        public uint DefaultMaxRatio6C { get; set; }
    }
}
