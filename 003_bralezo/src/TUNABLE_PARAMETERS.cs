namespace bralezo
{
    /// <summary>
    /// Application ids of the setup items the system information reads: the memory ratio and the
    /// base clock (MHz x 100).
    /// </summary>
    public static class TUNABLE_PARAMETERS
    {
        public const int TUNABLE_Memory_Multiplier = 9;
        public const int TUNABLE_Memory_Speed = 1;
    }
}
