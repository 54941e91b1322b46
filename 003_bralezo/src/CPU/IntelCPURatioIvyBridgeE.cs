/*
 * Reads and writes per-active-core turbo ratio limits and the performance control ratio on one
 * processor family through model-specific registers. GetRatio fills a list with eight entries
 * decoded byte by byte from the turbo ratio limit register. It takes their defaults from a
 * companion semaphore register, then hands the list to UpdateDefaultValue along with data from the
 * easy setup manager. The SetRatio overloads always report no reboot and delegate to write
 * routines. The list-based routine shown here pushes entry 0 into the performance control register
 * of each logical processor, pinning the process to that processor before each write.
 * EnableSavingMode uses the same pin-and-write loop with either a fixed field value or the
 * one-active-core turbo limit.
 */
namespace bralezo.CPU{
    using bralezo.DataStructure;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    internal class IntelCpuRatioIvyBridgeE : IntelCpuRatio
    {
        public IntelCpuRatioIvyBridgeE() { }
        public IntelCpuRatioIvyBridgeE(EasySetupTable oEasySetupTableManager) : base(oEasySetupTableManager) { }

        /// <summary>
        /// bRebootSystem is set to false before the write, so it is false whenever the call returns
        /// normally; any exception from the write reaches the caller.
        /// </summary>
        public override void SetRatio(ref List<SaveTunningConfigData> pSaveTunningConfigDatas, out bool bRebootSystem)
        {
            bRebootSystem = false;
            try
            {
                UpdateTurboRatioLimitMsr(ref pSaveTunningConfigDatas);
            }
            catch (Exception) { 
                throw; 
            }
        }

        /// <summary>
        /// Single-ratio variant: passes the ratio and the number of logical processors to program,
        /// and likewise never requests a reboot.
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

        /// <summary>
        /// The MSR step appends its entries, so a list that already holds items keeps them ahead of
        /// the new ones.
        /// </summary>
        public override void GetRatio(ref List<TunningConfigData> pTunningConfigDatas)
        {
            try
            {
                RetrieveTurboRatioLimit(ref pTunningConfigDatas);
            }
            catch (Exception) { 
                throw; 
            }
        }

        /// <summary>
        /// Byte i (bits 8i to 8i+7) of the turbo ratio limit register becomes entry i's current
        /// value, and byte i of the semaphore register becomes its default. Example: a limit
        /// register ending in ...2C2D gives entry 0 a current value of 45 and entry 1 a current
        /// value of 44. All eight bytes are read, zeros included, and the list is not cleared
        /// first.
        /// </summary>
        protected override void RetrieveTurboRatioLimitMsr(ref List<TunningConfigData> pTunningConfigDatas)
        {
            ulong uiRatioValue = 0;
            ulong uiRatioBackup = 0;

            int iRatio = 0;
            int iRatioBackup = 0;
            int iRatioShift = 0;

            try
            {
                // Both registers are read once before the loop, so all eight entries come from one
                // snapshot of each.
                Interop.gbtlib.NativeYccMethods.ReadMSR(MSR_TURBO_RATIO_LIMIT, out uiRatioValue);
                Interop.gbtlib.NativeYccMethods.ReadMSR(MSR_SEMAPHORE_TURBO_RATIO_LIMIT, out uiRatioBackup);

                for (int i = 0; i < 8; i++)
                {
                    TunningConfigData oTunnigConfigData = new TunningConfigData();

                    iRatioShift = 8 * i;
                    // Casting before masking keeps the low 32 bits first; the 0xFF mask makes the
                    // result the same byte as the differently parenthesised backup line.
                    iRatio = (int)(uiRatioValue >> iRatioShift) & 0xFF;
                    iRatioBackup = (int)((uiRatioBackup >> iRatioShift) & 0xFF);

                    // Each entry is editable from 12 to 64 in steps of 1.
                    oTunnigConfigData.ValueRanges.Add(
                        new TunningValueRange()
                        {
                            BaseValue = 12,
                            Increment = 1,
                            MaximumValue = 64,
                            Precision = 1
                        }
                    );

                    // Ids run 3 to 10 for entries 0 to 7; titles run from "1 Active Core" to "8
                    // Active Core".
                    oTunnigConfigData.ApplicationId = (i + 3);
                    oTunnigConfigData.Title = string.Format("{0} Active Core", i + 1);
                    oTunnigConfigData.DefaultValue = (uint)iRatioBackup;
                    oTunnigConfigData.CurrentValue = (uint)iRatio;
                    oTunnigConfigData.IsEditable = true;
                    
                    pTunningConfigDatas.Add(oTunnigConfigData);
                }
            }
            catch (Exception) { 
                throw; 
            }
        }

        /// <summary>
        /// iMode above zero selects a fixed field value; zero or below copies the one-active-core
        /// limit instead. Logical processors 0 to threadcount-1 receive the write, and a
        /// threadcount of zero writes nothing.
        /// </summary>
        protected override void EnableSavingMode(int iMode, int threadcount)
        {
            ulong ulPerfCtl = 0;
            ulong ulBckupMSR = 0;

            try
            {
                Interop.gbtlib.NativeYccMethods.ReadMSR(MSR_IA32_PERF_CTL, out ulPerfCtl);
                // The mask keeps bits 0–7 and 16–31 of the read value; bits 8–15, the ratio field
                // filled below, and every bit above 31 become zero.
                ulPerfCtl &= 0xFFFF00FFUL;

                if (iMode > 0)
                {
                    // Sets the cleared field to 0x0C.
                    ulPerfCtl |= 0xC00UL;
                }
                else
                {
                    // Byte 0 of the turbo limit is entry 0 in the read method. Example: a low byte
                    // of 0x27 is shifted to 0x2700 and ORed in.
                    Interop.gbtlib.NativeYccMethods.ReadMSR(MSR_TURBO_RATIO_LIMIT, out ulBckupMSR);
                    ulBckupMSR &= 0xFFUL;
                    ulPerfCtl |= (ulBckupMSR << 8); 
                }

                for (int i = 0; i < threadcount; i++)
                {
                    // Pinning the process to processor i makes the following write land on that
                    // processor's own register; 1 << i sets bit i of the affinity mask.
                    Process.GetCurrentProcess().ProcessorAffinity = new IntPtr(1 << i);
                    Interop.gbtlib.NativeYccMethods.WriteMSR(MSR_IA32_PERF_CTL, ref ulPerfCtl);
                }
            }
            catch (Exception) { 
                throw; 
            } 
        }

        /// <summary>
        /// Entry 0's ratio goes into the performance control register on each of ThreadCount
        /// logical processors. Then each entry i is written into byte i of the turbo ratio limit.
        /// Finally bit 63 of the semaphore register is set. This order is kept.
        /// </summary>
        protected void UpdateTurboRatioLimitMsr(ref List<TunningConfigData> pTunningConfigDatas)
        {
            ulong ulOCResult = 0;
            ulong iOCRatio = 0;
            ulong ulPerfCtl = 0;

            try
            {
                // An empty list writes nothing at all, not even the semaphore bit.
                if (pTunningConfigDatas.Count == 0)
                {
                    return;
                }

                int ratio8c = (int)pTunningConfigDatas[0].CurrentValue;

                // Uses the same field layout as EnableSavingMode: bits 8–15 are cleared, along
                // with all bits above 31, and then filled with entry 0's value.
                Interop.gbtlib.NativeYccMethods.ReadMSR(MSR_IA32_PERF_CTL , out ulPerfCtl);
                ulPerfCtl &= 0xFFFF00FFUL;
                ulPerfCtl |= ((ulong)ratio8c << 8);

                for (int i = 0; i < ThreadCount; i++)
                {
                    Process.GetCurrentProcess().ProcessorAffinity = new IntPtr(1 << i);
                    Interop.gbtlib.NativeYccMethods.WriteMSR(MSR_IA32_PERF_CTL, ref ulPerfCtl);
                }

                Interop.gbtlib.NativeYccMethods.ReadMSR(MSR_TURBO_RATIO_LIMIT, out ulOCResult);

                // Each pass clears bytes 0 to i and ORs in the running total of entries 0 to i.
                // After the loop, byte i holds entry i, and bytes past the end of the list keep
                // their register values. Example with entries 40 and 39: pass 0 sets byte 0 to
                // 0x28, and pass 1 rewrites bytes 0–1 as 0x2728.
                for (int i = 0; i < pTunningConfigDatas.Count; i++)
                {
                    ulOCResult &= (0xFFFFFFFFFFFFFF00UL << (8 * i));
                    iOCRatio |= ((ulong)pTunningConfigDatas[i].CurrentValue << (8 * i));
                    ulOCResult |= iOCRatio;
                }

                Interop.gbtlib.NativeYccMethods.WriteMSR(MSR_TURBO_RATIO_LIMIT, ref ulOCResult);

                ulOCResult = 0;
                Interop.gbtlib.NativeYccMethods.ReadMSR(MSR_SEMAPHORE_TURBO_RATIO_LIMIT, out ulOCResult);
                ulOCResult |= 0x8000000000000000UL;

                Interop.gbtlib.NativeYccMethods.WriteMSR(MSR_SEMAPHORE_TURBO_RATIO_LIMIT, ref ulOCResult);
            }
            catch (Exception) { 
                throw; 
            } 
        }

        /// <summary>
        /// Returns the low 7 bits of the ring ratio limit register through the ref argument; for
        /// example, a register ending in 0xA3 yields 0x23, i.e. 35.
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

        /// <summary>
        /// Order matters: the MSR entries must exist before UpdateDefaultValue receives them,
        /// together with the TurboRatio data that the easy setup manager writes into the fresh,
        /// initially empty list.
        /// </summary>
        private void RetrieveTurboRatioLimit(ref List<TunningConfigData> pTunningConfigDatas)
        {
            List<TunningConfigData> easySetupTurboRatio = new List<TunningConfigData>();

            RetrieveTurboRatioLimitMsr(ref pTunningConfigDatas);
            m_easySetupMgr.GetData(EASY_SETUP_CONTROL_TYPE.TurboRatio, ref easySetupTurboRatio);
            UpdateDefaultValue(ref easySetupTurboRatio, ref pTunningConfigDatas);
        }
    }
}
