/*
 * Builds on IntelCpuRatio so that every ratio change is written to the registers at once. Nothing
 * goes to the setup table and no reboot is ever requested. Its write path updates PERF_CTL on each
 * logical processor, up to the ThreadCount cached at construction, as well as the turbo limit
 * register and the mapped word. It also reads and sets the uncore ratio through the ring ratio
 * register, using a fixed range. Its saving mode only toggles the mapped word between two values,
 * and the inherited read methods compare that word with 0xff to choose between per-core and
 * live-ratio entries.
 */
#region Includes

using System;
using System.Collections.Generic;
using System.Diagnostics;
using bralezo.DataStructure;
using Interop.gbtlib;

#endregion

namespace bralezo.CPU
{
    /// <summary>
    /// Everything this class uses from construction, namely the cached maximum non-turbo ratio and
    /// ThreadCount, comes from the IntelCpuRatio constructor. Neither constructor adds anything to
    /// it.
    /// </summary>
    class IntelCpuRatioHaswell : IntelCpuRatio
    {
        public IntelCpuRatioHaswell()
            : base()
        {

        }

        public IntelCpuRatioHaswell(EasySetupTable oEasySetupTableManager)
            : base(oEasySetupTableManager)
        {

        }

        /// <summary>
        /// Unlike IntelCpuRatio, any list, whatever its length, goes to the registers through the
        /// override below. bRebootSystem is always false and the setup table is never written.
        /// </summary>
        public override void SetRatio(ref List<SaveTunningConfigData> pSaveTunningConfigDatas, out bool bRebootSystem)
        {
            bRebootSystem = false;

            try
            {
                UpdateTurboRatioLimitMsr(ref pSaveTunningConfigDatas);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the same register writes as the IntelCpuRatio overload, but bRebootSystem stays
        /// false even after they succeed.
        /// </summary>
        public override void SetRatio(uint ratioValue, int threadcount, out bool bRebootSystem)
        {

            bRebootSystem = false;

            try
            {
                UpdateTurboRatioLimitMsr(ratioValue, threadcount);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Calls this class's own RetrieveTurboRatioLimit, which always loads TurboRatio defaults.
        /// The entries themselves come from the overridden RetrieveTurboRatioLimitMsr.
        /// </summary>
        public override void GetRatio(ref List<TunningConfigData> pTunningConfigDatas)
        {

            try
            {
                RetrieveTurboRatioLimit(ref pTunningConfigDatas);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The range is fixed at 8 to 80 with step 1 rather than read from hardware. The value is
        /// bits 0-6 of the ring ratio register, so it falls between 0 and 127.
        /// </summary>
        public void GetUncoreRatio(ref uint pRatioValue, ref CpuRatioRange pRatioRange)
        {

            try
            {
                RetrieveUncorRatioMsr(ref pRatioValue);
                pRatioRange.RatioMax = 80;
                pRatioRange.RatioMin = 8;
                pRatioRange.Step = 1;

            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Writes the same ratio into both 7-bit fields of the ring ratio register. pRatioValue is
        /// passed by ref but left unchanged.
        /// </summary>
        public void SetUncoreRatio(ref uint pRatioValue)
        {

            try
            {
                UpdateUncorRatioMsr(ref pRatioValue);
            }
            catch (Exception)
            {
                throw;
            }

        }





        /// <summary>
        /// Empty lists and a lone id-2 entry are handled as in IntelCpuRatio. For other lists, a
        /// failed mapping skips only the word write instead of returning, so PERF_CTL and the turbo
        /// limit register still change. Both branches write PERF_CTL on every processor from 0 to
        /// ThreadCount - 1 before writing the turbo limit register.
        /// </summary>
        protected override void UpdateTurboRatioLimitMsr(ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
        {
            ulong currentSettingValue = 0;
            ulong realTimeChangeValue = 0;
            ulong memBaseAddress = 0;
            unsafe
            {

                uint* mem;

                if (pSaveTunningConfigDatas.Count == 0)
                {
                    return;
                }

                try
                {

                    if (pSaveTunningConfigDatas.Count == 1 && pSaveTunningConfigDatas[0].ApplicationId == 2) //realtime
                    {
                        SaveTunningConfigData tmp = pSaveTunningConfigDatas[0];
                        memBaseAddress = NativeYccMethods.MapMemEx(REALTIME_CHANGE_ADDRESS, 1);
                        if (memBaseAddress == 0)
                        {
                            return;
                        }

                        mem = (uint*)(memBaseAddress);
                        *(mem) = tmp.CurrentValue;

                        NativeYccMethods.UnMapMemEx(memBaseAddress);

                        //set flex ratio
                        UpdateFlexRatio((int)tmp.CurrentValue);

                    }
                    else
                    {
                        //change turbo value
                        int index = pSaveTunningConfigDatas.Count - 1;
                        ulong ratioValue = pSaveTunningConfigDatas[index].CurrentValue;
                        ulong platformInfoValue = 0;
                        ulong maximumNonTurboratio = 0;

                        NativeYccMethods.ReadMSR(MSR_PLATFORM_INFO, out platformInfoValue);
                        maximumNonTurboratio = (platformInfoValue & 0x0000FF00) >> 8;

                        if (ratioValue >= maximumNonTurboratio)
                        {

                            #region modify turboratio
                            // The word is written only when the mapping succeeds.
                            memBaseAddress = NativeYccMethods.MapMemEx(REALTIME_CHANGE_ADDRESS, 1);

                            if (memBaseAddress != 0)
                            {
                                mem = (uint*)(memBaseAddress);
                                *(mem) = 0xff;
                                NativeYccMethods.UnMapMemEx(memBaseAddress);
                            }
                            #endregion

                            #region modify PERF_CTL
                            NativeYccMethods.ReadMSR(MSR_IA32_PERF_CTL, out currentSettingValue);
                            currentSettingValue &= ~(ulong)(0xFF00);
                            // In turbo mode PERF_CTL gets the first entry's ratio rather than
                            // 0xFF. For example, a first entry of 40 puts 0x2800 in bits 8-15 and
                            // leaves the other bits as read.
                            currentSettingValue |= (pSaveTunningConfigDatas[0].CurrentValue << 8);

                            // ThreadCount is the count cached at construction. Each pass pins the
                            // process to processor i, and the affinity stays on the last one.
                            for (int i = 0; i < ThreadCount; i++)
                            {
                                Process.GetCurrentProcess().ProcessorAffinity = (IntPtr)(0x0001 << i);
                                NativeYccMethods.WriteMSR(MSR_IA32_PERF_CTL, ref currentSettingValue);
                            }
                            #endregion

                            #region update MSR_TURBO_RATIO_LIMIT
                            realTimeChangeValue = 0x00000000;


                            currentSettingValue = pSaveTunningConfigDatas[0].CurrentValue;

                            if (pSaveTunningConfigDatas.Count > 1)
                            {
                                currentSettingValue |= ((ulong)pSaveTunningConfigDatas[1].CurrentValue << 8);
                            }

                            if (pSaveTunningConfigDatas.Count > 2)
                            {
                                currentSettingValue |= ((ulong)pSaveTunningConfigDatas[2].CurrentValue << 16);
                            }

                            if (pSaveTunningConfigDatas.Count > 3)
                            {
                                currentSettingValue |= ((ulong)pSaveTunningConfigDatas[3].CurrentValue << 24);
                            }

                            if (pSaveTunningConfigDatas.Count > 4)
                            {
                                currentSettingValue |= ((ulong)pSaveTunningConfigDatas[4].CurrentValue << 32);
                            }

                            if (pSaveTunningConfigDatas.Count > 5)
                            {
                                currentSettingValue |= ((ulong)pSaveTunningConfigDatas[5].CurrentValue << 40);
                            }

                            if (pSaveTunningConfigDatas.Count > 6)
                            {
                                currentSettingValue |= ((ulong)pSaveTunningConfigDatas[6].CurrentValue << 48);
                            }

                            if (pSaveTunningConfigDatas.Count > 7)
                            {
                                currentSettingValue |= ((ulong)pSaveTunningConfigDatas[7].CurrentValue << 56);
                            }

                            //get original value and pesrv it
                            NativeYccMethods.ReadMSR(MSR_TURBO_RATIO_LIMIT, out realTimeChangeValue);

                            // The same byte clearing as in IntelCpuRatio: after Count passes the
                            // low Count bytes are free for the packed entries, and the higher
                            // bytes keep the register's value.
                            for (int i = 0; i < pSaveTunningConfigDatas.Count; i++)
                            {
                                realTimeChangeValue &= (((ulong)0xFFFFFFFFFFFFFF00) << (i * 8));
                            }

                            currentSettingValue |= realTimeChangeValue;

                            NativeYccMethods.WriteMSR(MSR_TURBO_RATIO_LIMIT, ref currentSettingValue);
                            #endregion
                        }
                        else
                        {
                            #region modify turboratio
                            memBaseAddress = NativeYccMethods.MapMemEx(REALTIME_CHANGE_ADDRESS, 1);

                            // In the live branch, the ratio taken from the last entry goes to the
                            // mapped word, to PERF_CTL, and through the entries into the turbo
                            // limit bytes.
                            if (memBaseAddress != 0)
                            {
                                mem = (uint*)(memBaseAddress);
                                *(mem) = (uint)ratioValue;
                                NativeYccMethods.UnMapMemEx(memBaseAddress);
                            }
                            #endregion

                            #region modify PERF_CTL
                            NativeYccMethods.ReadMSR(MSR_IA32_PERF_CTL, out currentSettingValue);
                            currentSettingValue &= ~(ulong)(0xFF00);
                            currentSettingValue |= (ratioValue << 8);

                            for (int i = 0; i < ThreadCount; i++)
                            {
                                Process.GetCurrentProcess().ProcessorAffinity = (IntPtr)(0x0001 << i);
                                NativeYccMethods.WriteMSR(MSR_IA32_PERF_CTL, ref currentSettingValue);
                            }
                            #endregion

                            #region update MSR_TURBO_RATIO_LIMIT
                            realTimeChangeValue = 0x00000000;


                            // Every entry's CurrentValue is overwritten with the live ratio, so
                            // the packing below repeats it. For example, three entries with ratio
                            // 30 give low bytes 0x1E1E1E, and the higher bytes keep their register
                            // value.
                            for (int i = 0; i < pSaveTunningConfigDatas.Count; i++)
                            {
                                pSaveTunningConfigDatas[i].CurrentValue = (uint)ratioValue;
                            }


                            currentSettingValue = pSaveTunningConfigDatas[0].CurrentValue;

                            if (pSaveTunningConfigDatas.Count > 1)
                            {
                                currentSettingValue |= ((ulong)pSaveTunningConfigDatas[1].CurrentValue << 8);
                            }

                            if (pSaveTunningConfigDatas.Count > 2)
                            {
                                currentSettingValue |= ((ulong)pSaveTunningConfigDatas[2].CurrentValue << 16);
                            }

                            if (pSaveTunningConfigDatas.Count > 3)
                            {
                                currentSettingValue |= ((ulong)pSaveTunningConfigDatas[3].CurrentValue << 24);
                            }

                            if (pSaveTunningConfigDatas.Count > 4)
                            {
                                currentSettingValue |= ((ulong)pSaveTunningConfigDatas[4].CurrentValue << 32);
                            }

                            if (pSaveTunningConfigDatas.Count > 5)
                            {
                                currentSettingValue |= ((ulong)pSaveTunningConfigDatas[5].CurrentValue << 40);
                            }

                            if (pSaveTunningConfigDatas.Count > 6)
                            {
                                currentSettingValue |= ((ulong)pSaveTunningConfigDatas[6].CurrentValue << 48);
                            }

                            if (pSaveTunningConfigDatas.Count > 7)
                            {
                                currentSettingValue |= ((ulong)pSaveTunningConfigDatas[7].CurrentValue << 56);
                            }

                            //get original value and pesrv it
                            NativeYccMethods.ReadMSR(MSR_TURBO_RATIO_LIMIT, out realTimeChangeValue);

                            for (int i = 0; i < pSaveTunningConfigDatas.Count; i++)
                            {
                                realTimeChangeValue &= (((ulong)0xFFFFFFFFFFFFFF00) << (i * 8));
                            }

                            currentSettingValue |= realTimeChangeValue;

                            NativeYccMethods.WriteMSR(MSR_TURBO_RATIO_LIMIT, ref currentSettingValue);
                            #endregion
                        }



                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Differs from the IntelCpuRatio version in four ways: it compares the whole 32-bit word
        /// with 0xff, uses a range base of 8 with precision 1 for every entry, tags entries as
        /// OC_Cores, and fills ActiveValue alongside the default and current values.
        /// </summary>
        protected override void RetrieveTurboRatioLimitMsr(ref List<TunningConfigData> pTunningConfigDatas)
        {
            unsafe
            {

                ulong msrValue = 0;
                int turboLimitValue = 0;
                int shiftValue = 0;

                ulong memBaseAddress = 0;
                uint turboCommitLimitValue = 0;
                uint* mem;

                try
                {
                    //read MSR
                    NativeYccMethods.ReadMSR(MSR_TURBO_RATIO_LIMIT, out msrValue);

                    //read realtime address
                    memBaseAddress = NativeYccMethods.MapMemEx(REALTIME_CHANGE_ADDRESS, 1);

                    if (memBaseAddress > 0)
                    {
                        mem = (uint*)(memBaseAddress);
                        turboCommitLimitValue = (*(mem));

                        NativeYccMethods.UnMapMemEx(memBaseAddress);
                    }

                    // Walks the bytes from the lowest up and stops at the first zero byte. If the
                    // lowest byte is zero, the list stays empty.
                    if (turboCommitLimitValue == 0xff)
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            turboLimitValue = 0;
                            shiftValue = 0;

                            if (i > 0)
                            {
                                shiftValue = 8 * i;
                                turboLimitValue = (int)(msrValue >> shiftValue) & 0xff;
                            }
                            else
                            {
                                turboLimitValue = (int)(msrValue & 0xff);
                            }


                            if (turboLimitValue == 0)
                            {
                                break;

                            }

                            TunningConfigData tunningConfigData = new TunningConfigData();
                            tunningConfigData.ValueRanges.Add(new TunningValueRange
                            {
                                BaseValue = 8,
                                Increment = 1,
                                MaximumValue = 64,
                                Precision = 1

                            });
                            tunningConfigData.ApplicationId = i + 3;   //id mapping  //i= 0 ,id=3
                            tunningConfigData.Type = TunningConfigDataType.OC_Cores;
                            tunningConfigData.Title = string.Format("{0} Active Core", i + 1);
                            tunningConfigData.DefaultValue = Convert.ToUInt32(turboLimitValue);
                            tunningConfigData.CurrentValue = Convert.ToUInt32(turboLimitValue);
                            tunningConfigData.ActiveValue = Convert.ToUInt32(turboLimitValue);
                            tunningConfigData.IsEditable = true; ;

                            pTunningConfigDatas.Add(tunningConfigData);
                        }
                    }
                    else
                    {
                        // Reached whenever the word isn't exactly 0xff, including 0 from a failed
                        // mapping, which then shows a live ratio of 0.
                        TunningConfigData tunningConfigData = new TunningConfigData();
                        tunningConfigData.ValueRanges.Add(new TunningValueRange
                        {
                            BaseValue = 8,
                            Increment = 1,
                            MaximumValue = 64,
                            Precision = 1
                        });
                        tunningConfigData.ApplicationId = 2;   //realtime change id
                        tunningConfigData.Type = TunningConfigDataType.OC_Cores;
                        tunningConfigData.Title = "Real Time Ratio";
                        tunningConfigData.DefaultValue = turboCommitLimitValue;
                        tunningConfigData.CurrentValue = turboCommitLimitValue;
                        tunningConfigData.ActiveValue = turboCommitLimitValue;
                        tunningConfigData.IsEditable = true; ;

                        pTunningConfigDatas.Add(tunningConfigData);
                    }
                }
                catch (Exception)
                {
                    throw;
                }

            }

        }

        /// <summary>
        /// Only the mapped word is written: 0x08 in saving mode, 0xff otherwise. The register value
        /// read first, and threadcount, are not used. Nothing is written if the mapping fails.
        /// </summary>
        protected override void EnableSavingMode(int iMode, int threadcount)
        {
            ulong msrValue = 0;
            ulong returnValue = 0;

            unsafe
            {

                uint* mem;


                try
                {
                    //read MSR
                    NativeYccMethods.ReadMSR(MSR_TURBO_RATIO_LIMIT, out msrValue);

                    //read realtime address
                    returnValue = NativeYccMethods.MapMemEx(REALTIME_CHANGE_ADDRESS, 1);
                    if (returnValue == 0)
                    {
                        return;
                    }

                    mem = (uint*)(returnValue);

                    // The read methods list per-core entries only while the word equals 0xff.
                    // Saving mode therefore makes them show a single live ratio of 8, and
                    // restoring brings back the per-core view.
                    if (iMode > 0)
                    {
                        *(mem) = 0x08;
                    }
                    else
                    {
                        *(mem) = 0xff;
                    }

                    NativeYccMethods.UnMapMemEx(returnValue);
                }
                catch (Exception)
                {
                    throw;
                }



            }
        }

        /// <summary>
        /// Only bits 0-6 are kept, so the result lies between 0 and 127. For example, a register
        /// value of 0x1E1E gives 30.
        /// </summary>
        protected void RetrieveUncorRatioMsr(ref uint UncoreRatio)
        {
            ulong msrValue = 0;

            try
            {
                NativeYccMethods.ReadMSR(MSR_RING_RATIO_LIMIT, out msrValue);

                UncoreRatio = (uint)(msrValue & 0x7F);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Bits 0-6 and 8-14 are cleared and both set to the ratio, and every other bit keeps its
        /// read value; for example, 30 gives 0x1E1E. The ratio is ORed in unmasked, so it must fit
        /// in 7 bits to stay within its two fields.
        /// </summary>
        protected void UpdateUncorRatioMsr(ref uint UncoreRatio)
        {
            ulong msrValue = 0;

            try
            {
                NativeYccMethods.ReadMSR(MSR_RING_RATIO_LIMIT, out msrValue);

                msrValue &= ~(ulong)(0x7F7F);

                msrValue |= (ulong)UncoreRatio << 8;


                msrValue |= UncoreRatio;   //min 

                NativeYccMethods.WriteMSR(MSR_RING_RATIO_LIMIT, ref msrValue);
            }
            catch (Exception)
            {
                throw;
            }
        }




        /// <summary>
        /// Always loads TurboRatio defaults, even for a single live-ratio entry. That entry gets a
        /// default only when the table returns exactly one row, because UpdateDefaultValue needs
        /// equal counts.
        /// </summary>
        private void RetrieveTurboRatioLimit(ref List<TunningConfigData> pTunningConfigDatas)
        {
            List<TunningConfigData> turboRatioConfigData = new List<TunningConfigData>();


            RetrieveTurboRatioLimitMsr(ref pTunningConfigDatas); //detail setting such as only change 4 cores...

            m_easySetupMgr.GetData(EASY_SETUP_CONTROL_TYPE.TurboRatio, ref turboRatioConfigData);



            UpdateDefaultValue(ref turboRatioConfigData, ref pTunningConfigDatas);
        }
    }
}
