namespace bralezo.Graphic
{
    /// <summary>
    /// Clock range of an integrated graphics core, as ratios (multiples of 50 MHz).
    /// </summary>
    public struct IXTELIO_GPU_CLOCK_RANGES
    {
        public uint FrequencyMax;
        public uint FrequencyMin;
        public uint FrequencyDefault;
        public uint StepSize;
    }
}
