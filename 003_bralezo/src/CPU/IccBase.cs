using System;
using System.Runtime.InteropServices;

namespace bralezo.CPU
{
    /// <summary>
    /// Base clock (BCLK) control: the clock in MHz with its range, and whether a new clock is safe.
    /// The clock library counts in Hz, VAL_MEGA to a MHz.
    /// </summary>
    internal abstract class IccBase
    {
        protected const float VAL_MEGA = 1000000.0f;

        protected IccBase()
        {
            Support = false;
            IsClockDisabled = true;
            ClockCount = 0;
        }

        public bool Support { get; protected set; }
        public bool IsClockDisabled { get; protected set; }
        public Byte ClockCount { get; protected set; }

        public abstract void GetCurrentBaseClock(out float pClockValue, out IXTELIO_ICC_BASE_CLOCK_RANGES pClockRange);
        public abstract void SetCurrentBaseClock(float clockValue, out bool bRebootSystem);
        public abstract bool IsCauseSystemInstability(float clockValue);
        public abstract bool IsRequireIncreaseDdrVoltage(float clockValue);
    }

    /// <summary>
    /// The base clock of Haswell processors. A base clock moved off its default asks for more
    /// memory voltage.
    /// </summary>
    internal class IntelIccHaswell : IntelIcc
    {
        public IntelIccHaswell() : base()
        {
        }

        public IntelIccHaswell(EasySetupTable oEasySetupTable) : this()
        {
        }

        public override bool IsRequireIncreaseDdrVoltage(float clockValue)
        {
            float currentClock;
            IXTELIO_ICC_BASE_CLOCK_RANGES ranges;
            GetCurrentBaseClock(out currentClock, out ranges);
            return Math.Abs(clockValue - ranges.FrequencyDefault) >= ranges.StepSize;
        }
    }

    public enum IXTELIO_ICC_LIB_STATUS
    {
        IXTELIO_ICC_LIB_STATUS_SUCCESS = 0,
        IXTELIO_ICC_LIB_STATUS_INVALID_PARAMETERS = 1,
        IXTELIO_ICC_LIB_STATUS_OUT_OF_RANGE = 2
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct IXTELIO_ICC_LIB_VERSION
    {
        public UInt16 Major;
        public UInt16 Minor;
    }

    public enum GBT_ICC_SSC_MODE
    {
        GBT_ICC_SSC_NONE,
        GBT_ICC_SSC_UP,
        GBT_ICC_SSC_CENTER,
        GBT_ICC_SSC_DOWN
    }
}
