/*
 * Wraps a native Intel clock-control library behind the IccBase contract. The constructor creates
 * a native manager handle and queries it with GetInfo. Only when that succeeds does it mark the
 * object supported, allow clock changes and record the clock count. Get and set calls pass that
 * handle to native functions and convert between the library's unsigned integer frequencies and
 * float values by scaling with VAL_MEGA and rounding to two decimals. Dispose or the finalizer
 * releases the handle once and zeroes it.
 */
using System;
using System.Runtime.InteropServices;

namespace bralezo.CPU
{
    // clsss IntelIcc inheirts IccBase
    // this class is specific for Intel
    internal class IntelIcc : IccBase, IDisposable
    {
        private const float VAL_DEFFERENTIAL = 0.24f;

        // structure contains the version of library
        protected IXTELIO_ICC_LIB_VERSION m_libVersion;

        /// <summary>
        /// Native handle from CreateInstance, passed to every native call below; Dispose resets it
        /// to zero so the handle is released at most once.
        /// </summary>
        protected IntPtr m_iccProxyClockMgr = IntPtr.Zero;

        #region Intel CPU-specific methods

        // get pointer of ICC Clock Manager
        [DllImport("IntelIccLib.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr CreateInstance();

        // dispose pinter
        [DllImport("IntelIccLib.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DisposeInstance(IntPtr pInstance);

        // wrapps Intel ICCManager's IsSupportOCTech method
        [DllImport("IntelIccLib.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern bool IsSupport(IntPtr pInstance);

        // wrapps Intel ICCManager's GetInfo method
        [DllImport("IntelIccLib.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IXTELIO_ICC_LIB_STATUS GetInfo(IntPtr pInstance,
            out IXTELIO_ICC_LIB_VERSION version,
            out Byte clockCount);

        // wrapps Intel ICCManager's GetBclkFrequency method
        [DllImport("IntelIccLib.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IXTELIO_ICC_LIB_STATUS GetBclkFrequency(IntPtr pInstance,
            out uint baseClockFrequency);

        // wrapps Intel ICCManager's SetBclkFrequency method
        [DllImport("IntelIccLib.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IXTELIO_ICC_LIB_STATUS SetBclkFrequency(IntPtr pInstance,
            uint baseClockFrequency);

        // wrapps Intel ICCManager's GetBclkClockRange method
        [DllImport("IntelIccLib.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IXTELIO_ICC_LIB_STATUS GetBclkClockRange(IntPtr pInstance,
            out IXTELIO_ICC_CLOCK_RANGES clockRange);

        // wrapps Intel ICCManager's GetBclkDefaultBootSettings method
        [DllImport("IntelIccLib.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IXTELIO_ICC_LIB_STATUS GetBclkDefaultBootSettings(IntPtr pInstance,
            out IXTELIO_ICC_CLOCK_SETTINGS pClockSettings);

        #endregion

        /// <summary>
        /// Any exception from the native calls, such as a failure to load the library, is rethrown
        /// unchanged to the caller.
        /// </summary>
        public IntelIcc() : base()
        {
            Byte clockCount = 0;
            IXTELIO_ICC_LIB_STATUS iccLibraryStatus = IXTELIO_ICC_LIB_STATUS.IXTELIO_ICC_LIB_STATUS_SUCCESS;

            try
            {
                m_iccProxyClockMgr = CreateInstance();
                iccLibraryStatus = GetInfo(m_iccProxyClockMgr, out m_libVersion, out clockCount);

                // On a non-success status the constructor returns early, leaving Support,
                // IsClockDisabled and ClockCount as the base constructor set them, while the
                // handle stays allocated until Dispose.
                if (iccLibraryStatus != IXTELIO_ICC_LIB_STATUS.IXTELIO_ICC_LIB_STATUS_SUCCESS)
                {
                    return;
                }

                // These three values are set only after GetInfo succeeds, so Support being true
                // implies a working handle for the later get and set calls.
                Support = true;
                IsClockDisabled = false;
                ClockCount = clockCount;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            // Passing true lets Dispose(bool) suppress the finalizer, so the handle is not
            // released a second time by the finalizer.
            Dispose(true);
        }

        /// <summary>
        /// Shared by Dispose and the finalizer; the zero check makes repeated calls harmless
        /// because the handle is cleared right after release.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (m_iccProxyClockMgr != IntPtr.Zero)
            {
                DisposeInstance(m_iccProxyClockMgr);
                m_iccProxyClockMgr = IntPtr.Zero;
            }

            if (bDisposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        ~IntelIcc()
        {
            // Passing false skips GC.SuppressFinalize, which has no purpose once finalization is
            // already running.
            Dispose(false);
        }

        #endregion

        #region implements abstract method of IccBase

        public override void GetCurrentBaseClock(out float pClockValue, out IXTELIO_ICC_BASE_CLOCK_RANGES pClockRange)
        {
            // Support is false when the constructor's GetInfo did not succeed, so no native
            // frequency query is attempted.
            if (Support == false)
            {
                throw new NotSupportedException();
            }

            try
            {
                RetrieveCurrentBaseClock(out pClockValue, out pClockRange);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void SetCurrentBaseClock(float clockValue, out bool bRebootSystem)
        {
            // This implementation never asks for a reboot; the flag is set before any early return
            // or exception.
            bRebootSystem = false;

            if (Support == false)
            {
                throw new NotSupportedException();
            }

            // A disabled clock makes the call return quietly without touching the hardware or
            // reporting an error.
            if (IsClockDisabled)
            {
                return;
            }

            try
            {
                UpdateCurrentBaseClock(clockValue);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override bool IsCauseSystemInstability(float clockValue)
        {
            // Always false for any value, so callers never get an instability warning from this
            // class.
            return false;
        }

        public override bool IsRequireIncreaseDdrVoltage(float clockValue)
        {
            // Always false for any value, so no DDR voltage increase is ever requested.
            return false;
        }

        #endregion

        #region protected methods for Intel's ICC controls

        protected virtual void UpdateCurrentBaseClock(float clockValue)
        {
            IXTELIO_ICC_LIB_STATUS iccLibraryStatus = IXTELIO_ICC_LIB_STATUS.IXTELIO_ICC_LIB_STATUS_SUCCESS;
            uint megaHz = 0;

            // A zero clock is rejected before any native call; other values, including negative
            // ones, go on to the conversion below.
            if (clockValue == 0)
            {
                throw new ArgumentException();
            }

            try
            {
                // Convert.ToUInt32 rounds the scaled float to the nearest integer and throws
                // OverflowException if the result is negative or exceeds uint range.
                megaHz = Convert.ToUInt32(clockValue * VAL_MEGA);
                iccLibraryStatus = SetBclkFrequency(m_iccProxyClockMgr, megaHz);

                if (iccLibraryStatus != IXTELIO_ICC_LIB_STATUS.IXTELIO_ICC_LIB_STATUS_SUCCESS)
                {
                    // The status enum's name becomes the exception message, so callers see which
                    // library status caused the failure.
                    throw new InvalidOperationException(iccLibraryStatus.ToString());
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        // retrieve the current base clock and ranges
        protected virtual void RetrieveCurrentBaseClock(out float pClockValue, out IXTELIO_ICC_BASE_CLOCK_RANGES pClockRange)
        {
            IXTELIO_ICC_LIB_STATUS iccLibraryStatus = IXTELIO_ICC_LIB_STATUS.IXTELIO_ICC_LIB_STATUS_SUCCESS;
            IXTELIO_ICC_CLOCK_RANGES iccClockRanges;
            uint megaHz = 0;
            float temp = 0.0f;

            // The outputs are zeroed first, so any range field the library reports as zero below
            // stays at 0.0 instead of being left unset.
            pClockValue = 0.0f;
            pClockRange.FrequencyDefault = 0.0f;
            pClockRange.FrequencyMax = 0.0f;
            pClockRange.FrequencyMin = 0.0f;
            pClockRange.Precision = 0;
            pClockRange.StepSize = 0.0f;

            try
            {
                // ClockCount is refreshed when it is still zero; the status of this GetInfo call
                // is ignored and the count is stored whatever it returns.
                if (ClockCount == 0)
                {
                    Byte clockCount = 0;
                    GetInfo(m_iccProxyClockMgr, out m_libVersion, out clockCount);
                    ClockCount = clockCount;
                }

                IXTELIO_ICC_CLOCK_SETTINGS iccClockSettings;
                // Each of the three native reads must succeed in turn; the first failure throws
                // InvalidOperationException and the later reads are skipped.
                iccLibraryStatus = GetBclkDefaultBootSettings(m_iccProxyClockMgr, out iccClockSettings);
                if (iccLibraryStatus != IXTELIO_ICC_LIB_STATUS.IXTELIO_ICC_LIB_STATUS_SUCCESS)
                {
                    throw new InvalidOperationException(iccLibraryStatus.ToString());
                }

                iccLibraryStatus = GetBclkFrequency(m_iccProxyClockMgr, out megaHz);
                if (iccLibraryStatus != IXTELIO_ICC_LIB_STATUS.IXTELIO_ICC_LIB_STATUS_SUCCESS)
                {
                    throw new InvalidOperationException(iccLibraryStatus.ToString());
                }
                // The raw value is divided by VAL_MEGA and rounded to two decimals away from zero;
                // for example, a quotient of 100.125 becomes 100.13.
                temp = ((float)megaHz / VAL_MEGA);
                pClockValue = (float)Math.Round((double)temp, 2, MidpointRounding.AwayFromZero);          // All/current clock frequency for a CPU

                iccLibraryStatus = GetBclkClockRange(m_iccProxyClockMgr, out iccClockRanges);
                if (iccLibraryStatus != IXTELIO_ICC_LIB_STATUS.IXTELIO_ICC_LIB_STATUS_SUCCESS)
                {
                    throw new InvalidOperationException(iccLibraryStatus.ToString());
                }
                // Max, min and default are each converted only when positive; a zero from the
                // library leaves the matching field at 0.0.
                if (iccClockRanges.FrequencyMax > 0)
                {
                    pClockRange.FrequencyMax = (float)Math.Round((double)(((float)iccClockRanges.FrequencyMax) / VAL_MEGA),
                        2, MidpointRounding.AwayFromZero);          // All max clock frequency for a CPU
                }
                if (iccClockRanges.FrequencyMin > 0)
                {
                    pClockRange.FrequencyMin = (float)Math.Round((double)(((float)iccClockRanges.FrequencyMin) / VAL_MEGA),
                        2, MidpointRounding.AwayFromZero);          // All min clock frequency for a CPU
                }

                if (iccClockSettings.Frequency > 0)
                {
                    pClockRange.FrequencyDefault = (float)Math.Round((double)(((float)iccClockSettings.Frequency) / VAL_MEGA),
                        2, MidpointRounding.AwayFromZero);          // All default clock frequency for a CPU
                }
                // These fixed values match the two-decimal rounding above, so a step of 0.01 is
                // the smallest change the reported values can show.
                pClockRange.Precision = 2;                      // CPU base clock is BCLK/MHz, which depthpoint is 2
                pClockRange.StepSize = 0.01f;                   // step size for modifying the value of a CPU base clock
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion
    }
}
