namespace bralezo.DataStructure
{
    /// <summary>
    /// Group a tuning item belongs to: overclock cores, frequencies, graphics and voltages, and the
    /// power items frequency and phase.
    /// </summary>
    public enum TunningConfigDataType
    {
        None,
        OC_Cores,
        OC_Frequency,
        OC_Graphic,
        OC_Voltage,
        PP_Frequency,
        PP_Phase
    }
}
