/*
 * Handles per-core turbo ratio limits for another processor family. It combines the turbo ratio
 * limit register with a 32-bit value at a fixed memory address, which is mapped, accessed through
 * a pointer and unmapped on each use. The low byte of that mapped value decides the reading mode:
 * 0xFF yields one entry per nonzero turbo limit byte, and anything else yields a single Real Time
 * Ratio entry. EnableSavingMode writes that same value, 8 or 0xFF, which switches what a later
 * read reports. SetRatio always reports no reboot and delegates to the base write routines.
 */
namespace bralezo.CPU{
    using bralezo.DataStructure;
    using System;
    using System.Collections.Generic;

    internal class IntelCpuRatioSandyBridgeE : IntelCpuRatio
    {
        public IntelCpuRatioSandyBridgeE() { }
        public IntelCpuRatioSandyBridgeE(EasySetupTable oEasySetupTableManager) : base(oEasySetupTableManager){ }

        /// <summary>
        /// bRebootSystem is set to false before the list write, so it is false whenever the call
        /// returns normally.
        /// </summary>
        public override void SetRatio(ref List<SaveTunningConfigData> pSaveTunningConfigData, out bool bRebootSystem)
        {
            bRebootSystem = false;
            try
            {
                UpdateTurboRatioLimitMsr(ref pSaveTunningConfigData);            
            }
            catch (Exception) { 
                throw; 
            }
        }

        /// <summary>
        /// Single-ratio write across threadcount logical processors; it reports no reboot.
        /// </summary>
        public override void SetRatio(uint ratioValue, int threadcount, out bool bRebootSystem)
        {
            bRebootSystem = false;
            try
            {
                UpdateTurboRatioLimitMsr(ratioValue, threadcount);
            }
            catch (Exception) { 
                throw; 
            }        
        }

        public override void GetRatio(ref List<TunningConfigData> pTunningConfigDatas)
        {
        }

        /// <summary>
        /// Example for the per-core mode: a limit register ending in ...0023242526 gives entries
        /// 38, 37, 36 and 35. Byte 4 is zero, so the loop stops with four entries. Entries are
        /// appended without clearing the list.
        /// </summary>
        protected override void RetrieveTurboRatioLimitMsr(ref List<TunningConfigData> pTunningConfigDatas)
        {
            ulong uiOCResult = 0;

            int uiCoreId = 0;
            int iOCValue = 0;
            int iOCRatioMask = 0;
            int iShift = 0;

            ulong ulMapBase = 0;
            uint iRatioMode = 0;
            uint uiRatio = 0;

            unsafe
            {
                uint* pVirtualAddress = null;
                try
                {
                    Interop.gbtlib.NativeYccMethods.ReadMSR(MSR_TURBO_RATIO_LIMIT, out uiOCResult);

                    // If mapping returns 0, iRatioMode stays 0, so the read falls through to the
                    // single-entry branch and reports a ratio of 0.
                    ulMapBase = Interop.gbtlib.NativeYccMethods.MapMemEx(0xFED15990, 1);

                    if (ulMapBase > 0)
                    {
                        pVirtualAddress = (uint*)ulMapBase;
                        uiRatio = (uint)(*pVirtualAddress);

                        // Only the low byte of the mapped 32-bit value is kept.
                        iRatioMode = uiRatio & 0xFF;
                        
                        // The mapping is released before any entry is built, and pVirtualAddress
                        // is not dereferenced again.
                        Interop.gbtlib.NativeYccMethods.UnMapMemEx(ulMapBase);                        
                    }

                    if (iRatioMode == 0xFF)
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            uiCoreId = 0;
                            iOCValue = 0;
                            iOCRatioMask = 0xFF;
                            iShift = 8 * i;

                            // Both branches compute byte i of the limit register, since the shift
                            // is 8 * i either way.
                            if (i > 0)
                            {//merge from old design
                                uiCoreId = 8 * i;
                                iOCValue = (int)(uiOCResult >> uiCoreId) & iOCRatioMask;
                            }
                            else
                            {
                                iOCValue = (int)((uiOCResult >> iShift) & (ulong)iOCRatioMask);
                            }

                            // The loop stops at the first zero byte, so higher bytes are ignored
                            // even if nonzero, and at most eight entries are added.
                            if (iOCValue == 0)
                            {
                                break;
                            }

                            TunningConfigData oTunnigConfigData = new TunningConfigData();

                            // The range is 8 to 64 in steps of 1. Default and current both take
                            // the register byte, so this family has no separate default source.
                            oTunnigConfigData.ValueRanges.Add(
                                new TunningValueRange()
                                {
                                    BaseValue = 8,
                                    Increment = 1,
                                    MaximumValue = 64,
                                    Precision = 1
                                }
                            );

                            // Ids start at 3 and titles at "1 Active Core", matching the per-core
                            // numbering of the other family.
                            oTunnigConfigData.ApplicationId = (i + 3);
                            oTunnigConfigData.Title = string.Format("{0} Active Core", i + 1);
                            oTunnigConfigData.DefaultValue = (uint)iOCValue;
                            oTunnigConfigData.CurrentValue = (uint)iOCValue;
                            oTunnigConfigData.IsEditable = true;

                            pTunningConfigDatas.Add(oTunnigConfigData);
                        }
                    }
                    else
                    {
                        // Any low byte other than 0xFF, including 0 from a failed mapping, becomes
                        // this single entry's value.
                        TunningConfigData oTunnigConfigData = new TunningConfigData();

                        oTunnigConfigData.ValueRanges.Add(
                            new TunningValueRange()
                            {
                                BaseValue = 8,
                                Increment = 1,
                                MaximumValue = 64,
                                Precision = 1
                            }
                        );

                        // Id 2 sets this entry apart from the per-core ids, which start at 3. The
                        // format string has no placeholder, so the title is the literal text.
                        oTunnigConfigData.ApplicationId = 2;
                        oTunnigConfigData.Title = string.Format("Real Time Ratio", 0);
                        oTunnigConfigData.DefaultValue = iRatioMode;
                        oTunnigConfigData.CurrentValue = iRatioMode;
                        oTunnigConfigData.IsEditable = true;

                        pTunningConfigDatas.Add(oTunnigConfigData);
                    }
                }
                catch (Exception) { 
                    throw; 
                }

            }
        }

        /// <summary>
        /// iMode above zero writes 8 to the mapped word and anything else writes 0xFF, replacing
        /// the whole 32-bit value. The next read then reports either a single entry of 8 or the
        /// per-core entries.
        /// </summary>
        protected override void EnableSavingMode(int iMode, int threadcount)
        {
            ulong uiOCResult = 0;
            ulong ulMapBase = 0;

            unsafe
            {
                uint* pVirtualAddress = null;

                try
                {
                    Interop.gbtlib.NativeYccMethods.ReadMSR(MSR_TURBO_RATIO_LIMIT, out uiOCResult);

                    ulMapBase = Interop.gbtlib.NativeYccMethods.MapMemEx(0xFED15990, 1);
                    // Returns without writing or throwing when mapping fails.
                    if (ulMapBase == 0)
                    {
                        return;
                    }
                    pVirtualAddress = (uint*)ulMapBase;

                    if (iMode > 0)
                    {
                        *pVirtualAddress = 8u; //only apply time bit 3
                    }
                    else
                    {
                        *pVirtualAddress = 0xFFu;
                    }

                    Interop.gbtlib.NativeYccMethods.UnMapMemEx(ulMapBase);
                }
                catch (Exception) { 
                    throw;                     
                }
            }
        }

        /// <summary>
        /// Same decoding as the other family: the low 7 bits of the ring ratio limit register, so
        /// 0xA3 gives 35.
        /// </summary>
        protected void RetrieveUncorRatioMsr(ref uint UncoreRatio)
        {
            ulong ulOCResult = 0;

            try
            {
                Interop.gbtlib.NativeYccMethods.ReadMSR(MSR_RING_RATIO_LIMIT, out ulOCResult);

                UncoreRatio = (uint)(ulOCResult & 0x7FUL);
            }
            catch (Exception) { 
                throw; 
            }
        }
    }
}
