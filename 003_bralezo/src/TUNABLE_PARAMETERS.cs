namespace bralezo
{
    /// <summary>
    /// Application ids of the setup items the system information reads: the base clock (MHz x
    /// 100), which multiplies the memory ratio, and the memory ratio.
    /// </summary>
    public static class TUNABLE_PARAMETERS
    {
        public const int TUNABLE_Memory_Multiplier = 1;
        public const int TUNABLE_Memory_Speed = 9;
    }
}
