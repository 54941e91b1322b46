/*
 * Declares plain data shapes for clock control: frequency and spread-spectrum limits, a chosen
 * clock setting, float-based base clock ranges with a step size and precision, and a ratio enum.
 * They hold no logic of their own.
 */
using System;
using System.Net.Sockets;

using bralezo.DataStructure;


namespace bralezo.CPU
{
    public struct IXTELIO_ICC_CLOCK_RANGES
    {
        public UInt32 FrequencyMax;
        public UInt32 FrequencyMin;
        public Byte SscCenterAllowed;
        public Byte SscChangeAllowed;
        public Byte SscDownAllowed;
        public Byte SscHaltAllowed;
        public Byte SscPercentMax;
        public Byte SscUpAllowed;
        public UInt16 UsageMask;
    }

    public struct IXTELIO_ICC_CLOCK_SETTINGS
    {
        public GBT_ICC_DMI_PEG_RATIO DmiPegRatio;
        public UInt32 Frequency;
        public GBT_ICC_SSC_MODE SscMode;
        public Byte SscPercent;
    }

    public struct IXTELIO_ICC_BASE_CLOCK_RANGES
    {
        public float FrequencyMax;
        public float FrequencyMin;
        public float FrequencyDefault;
        public float StepSize;
        public Int32 Precision;
    }

    /// <summary>
    /// Members take the implicit values 0 to 3 in declaration order, so reordering them changes any
    /// stored or compared number.
    /// </summary>
    public enum GBT_ICC_DMI_PEG_RATIO
    {
        GBT_ICC_DMI_PEG_RATIO_5_TO_5,
        GBT_ICC_DMI_PEG_RATIO_5_TO_4,
        GBT_ICC_DMI_PEG_RATIO_5_TO_3,
        GBT_ICC_DMI_PEG_RATIO_5_TO_2,
    }
}
