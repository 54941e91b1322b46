/*
 * Reads and changes processor core ratios through model-specific registers and through one word of
 * physical memory mapped at REALTIME_CHANGE_ADDRESS. The read methods check that word first. When
 * it equals 0xff they return one entry per nonzero byte of the turbo limit register; otherwise
 * they return a single live ratio. The constructor reads turbo support, the flex ratio, the
 * maximum non-turbo ratio and the core and thread counts once and caches them. The public Set/Get
 * methods pass work to protected virtual helpers that subclasses replace. A save with more than
 * one entry is only stored in the EasySetupTable and asks for a reboot.
 */
#region Includes

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using bralezo.DataStructure;
using Interop.gbtlib;

#endregion

namespace bralezo.CPU
{
    /// <summary>
    /// TurboModeSupport, FlexRatio and MaximumNonTurboRatio are filled once by the constructor.
    /// Later reads and writes compare against those construction-time values, not against a fresh
    /// register read.
    /// </summary>
    class IntelCpuRatio : CpuRatio
    {
        #region Implementation Specific

        protected const uint MSR_CORE_THREAD_COUNT = 0x0035;
        protected const uint MSR_PLATFORM_INFO = 0xCE;
        protected const uint MSR_FLEX_RATIO = 0x194;	//CPU_FLEX_OVERRIDE_ENABLE (08-07-01-0x94) : XTU.sys	0x3b = 3.9ghz..0x30= 2.6ghz	  16->1~64
        protected const uint MSR_IA32_PERF_CTL = 0x199;  //Processor Clock Control :[8]Max Non Turbo multiplier
        protected const uint MSR_TURBO_RATIO_LIMIT = 0x1ad;  //Ratio Limit for Turbo Mode
        protected const uint MSR_SEMAPHORE_TURBO_RATIO_LIMIT = 0x1AE;
        /// <summary>
        /// Unlike the MSR indices above, this is a physical address mapped with MapMemEx. The read
        /// methods treat the value 0xff there as per-core mode and any other value as a live ratio.
        /// </summary>
        protected const uint REALTIME_CHANGE_ADDRESS = 0xFED15990; //For HSW,BWL,SNB
        protected const uint MSR_RING_RATIO_LIMIT = 0x620;

        #endregion

        #region Constructor,Destructor

        /// <summary>
        /// Never null after construction, because InitObjects creates a new table when none is
        /// passed. Default-value lookups and saves of more than one entry go through it.
        /// </summary>
        protected EasySetupTable m_easySetupMgr;

        /// <summary>
        /// Both constructors read registers through InitObjects, so building the object touches
        /// hardware and any read failure is thrown from the constructor.
        /// </summary>
        public IntelCpuRatio()
        {
            InitObjects(null);
        }

        public IntelCpuRatio(EasySetupTable oEasySetupTableManager)
        {
            InitObjects(oEasySetupTableManager);
        }

        #endregion

        #region Interface

        /// <summary>
        /// With exactly one entry the change goes straight to the registers and bRebootSystem stays
        /// false. With any other count it is stored in the setup table and bRebootSystem becomes
        /// true (see UpdateTurboRatioLimit).
        /// </summary>
        public override void SetRatio(ref List<SaveTunningConfigData> pSaveTunningConfigDatas, out bool bRebootSystem)
        {
            try
            {
                UpdateTurboRatioLimit(ref pSaveTunningConfigDatas, out bRebootSystem);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// bRebootSystem turns true only after both register writes in UpdateTurboRatioLimitMsr
        /// have returned. An exception from either write skips that line.
        /// </summary>
        public override void SetRatio(uint ratioValue, int threadcount, out bool bRebootSystem)
        {
            bRebootSystem = false;

            try
            {
                UpdateTurboRatioLimitMsr(ratioValue, threadcount);
                bRebootSystem = true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Entries are appended to the caller's list. The later Count == 1 check and the
        /// equal-count check in UpdateDefaultValue assume the list started empty.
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
        /// The value and all three range fields are reset to 0 before any register is read.
        /// </summary>
        public override void GetRatio(ref uint pRatioValue, ref CpuRatioRange pRatioRange)
        {
            try
            {
                RetrieveTurboRatioLimitMsr(ref pRatioValue, ref pRatioRange);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// An iMode above zero selects saving mode; zero or below restores. threadcount sets how
        /// many logical processors the loop writes, starting at processor 0.
        /// </summary>
        public override void SetSavingMode(int iMode, int threadcount)
        {
            try
            {
                EnableSavingMode(iMode, threadcount);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Inner Functions

        /// <summary>
        /// An entry's ApplicationId tells the write path what it holds: 2 means the live ratio, and
        /// 3 and up mean per-core limits, with byte i of the register mapping to id i + 3.
        /// </summary>
        protected virtual void RetrieveTurboRatioLimitMsr(ref List<TunningConfigData> pTunningConfigDatas)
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
                        // Only the low byte is kept here, whereas the ratio overload compares the
                        // whole 32-bit word against 0xff. If the mapping fails, the value stays 0
                        // and the else branch is taken.
                        turboCommitLimitValue = (*(mem)) & 0x000000ff;

                        NativeYccMethods.UnMapMemEx(memBaseAddress);
                    }



                    if (turboCommitLimitValue == 0xff)
                    {
                        // Bytes are read from the lowest up, and the first zero byte ends the
                        // list, so the entries are contiguous. For example, 0x00262728 gives 40,
                        // 39 and 38 with ids 3, 4 and 5, and 0 in the lowest byte gives no entries
                        // at all.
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
                                BaseValue = 16,
                                Increment = 1,
                                MaximumValue = 64,
                                Precision = 0

                            });
                            tunningConfigData.ApplicationId = i + 3;   //id mapping  //i= 0 ,id=3
                            tunningConfigData.Title = string.Format("{0} Active Core", i + 1);
                            tunningConfigData.DefaultValue = (uint)turboLimitValue;
                            tunningConfigData.CurrentValue = (uint)turboLimitValue;
                            tunningConfigData.IsEditable = true; ;

                            pTunningConfigDatas.Add(tunningConfigData);
                        }
                    }
                    else
                    {
                        // Reached whenever the low byte isn't 0xff. That includes a failed
                        // mapping, which shows a live ratio of 0.
                        TunningConfigData tunningConfigData = new TunningConfigData();
                        tunningConfigData.ValueRanges.Add(new TunningValueRange
                        {
                            BaseValue = 16,
                            Increment = 1,
                            MaximumValue = 64,
                            Precision = 1
                        });
                        tunningConfigData.ApplicationId = 2;   //realtime change id
                        tunningConfigData.Title = "Real Time Ratio";
                        tunningConfigData.DefaultValue = turboCommitLimitValue;
                        tunningConfigData.CurrentValue = turboCommitLimitValue;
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
        /// Returns the live ratio plus the allowed range. After the mode branch the minimum is
        /// rewritten from the platform-info register, and the flex register sets the maximum to 80
        /// or raises it by FlexRatio.
        /// </summary>
        protected virtual void RetrieveTurboRatioLimitMsr(ref uint pRatioValue, ref CpuRatioRange pRatioRange)
        {
            unsafe
            {

                ulong msrValue = 0;
                uint turboLimit = 0;
                int shiftValue = 0;
                ulong memBaseAddress = 0;
                uint turboCommitLimitValue = 0;
                uint* mem;
                List<uint> activeCores = new List<uint>();

                // Zeroing first means any field not yet reached keeps 0 if a register read below
                // throws.
                pRatioValue = 0;
                pRatioRange.RatioMax = 0;
                pRatioRange.RatioMin = 0;
                pRatioRange.Step = 0;

                try
                {
                    //read MSR
                    NativeYccMethods.ReadMSR(MSR_TURBO_RATIO_LIMIT, out msrValue);

                    //read realtime address
                    memBaseAddress = NativeYccMethods.MapMemEx(REALTIME_CHANGE_ADDRESS, 1);

                    if (memBaseAddress > 0)
                    {
                        mem = (uint*)(memBaseAddress);
                        // The whole 32-bit word is compared, not just its low byte. A failed
                        // mapping leaves 0 here, which gives value 0 and the fixed 16 to 64 range.
                        turboCommitLimitValue = (*(mem));

                        NativeYccMethods.UnMapMemEx(memBaseAddress);
                    }

                    if (turboCommitLimitValue == 0xff)//==>turbocore
                    {
                        // This is the same byte walk as the list overload. If the lowest byte is
                        // zero, activeCores stays empty and Min throws InvalidOperationException,
                        // which the catch rethrows.
                        for (int i = 0; i < 8; i++)
                        {
                            turboLimit = 0;
                            shiftValue = 0;

                            if (i > 0)
                            {
                                shiftValue = 8 * i;
                                turboLimit = (uint)((msrValue >> shiftValue) & 0xff);
                            }
                            else
                            {
                                turboLimit = (uint)(msrValue & 0xff);
                            }

                            if (turboLimit == 0)
                            {
                                break;
                            }

                            activeCores.Add(turboLimit);

                        }
                        // The reported live value is the smallest per-core limit. For example,
                        // bytes 40, 39 and 38 give value 38 and a range of 38 to 40 before the
                        // minimum is replaced below.
                        pRatioValue = activeCores.Min();
                        pRatioRange.RatioMin = activeCores.Min();
                        pRatioRange.RatioMax = activeCores.Max();
                        pRatioRange.Step = 1;
                    }
                    else
                    {
                        pRatioValue = turboCommitLimitValue;
                        pRatioRange.RatioMin = 16;
                        pRatioRange.RatioMax = 64;
                        pRatioRange.Step = 1;
                    }

                    NativeYccMethods.ReadMSR(MSR_PLATFORM_INFO, out msrValue);
                    // Bits 48-51 of platform info replace whichever minimum the branch chose. For
                    // example, 0x0008000000000000 gives 8, whatever the turbo bytes held.
                    pRatioRange.RatioMin = (uint)((msrValue & 0x000F000000000000) >> 48);

                    //获得Flex Ratio override
                    NativeYccMethods.ReadMSR(MSR_FLEX_RATIO, out msrValue);

                    int nFlexLock = 0;

                    // The mask covers bits 16-19, but the shift drops bit 16, so nFlexLock ranges
                    // from 0 to 7. These are the same bits 17-19 that RetrieveFlexRatio cached
                    // into FlexRatio.
                    nFlexLock = (int)((msrValue & 0xF0000) >> 17);

                    if (nFlexLock == 7)
                    {
                        pRatioRange.RatioMax = 80;
                    }
                    else if (nFlexLock == 0)
                    {
                        // The maximum found by the mode branch above stays.
                    }
                    else
                    {
                        // FlexRatio is the value cached at construction, or 0 if turbo support was
                        // off then. For example, a maximum of 40 with FlexRatio 3 becomes 43.
                        pRatioRange.RatioMax += FlexRatio;
                    }


                }
                catch (Exception)
                {
                    throw;
                }


            }
        }

        /// <summary>
        /// An empty list writes nothing. A lone entry with id 2 goes to the mapped word and then
        /// into PERF_CTL through UpdateFlexRatio. For any other list, the last entry decides
        /// between writing per-core turbo limits and writing one live ratio. It is compared with
        /// bits 8-15 of platform info read now, not with the cached MaximumNonTurboRatio.
        /// </summary>
        protected virtual void UpdateTurboRatioLimitMsr(ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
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
                    if (pSaveTunningConfigDatas.Count == 1 && pSaveTunningConfigDatas[0].ApplicationId == 2)  //realtiemchange
                    {

                        SaveTunningConfigData tmp = pSaveTunningConfigDatas[0];
                        // If the mapping fails, the method returns before UpdateFlexRatio runs, so
                        // neither the word nor PERF_CTL changes.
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
                        // Only the last entry picks the branch. For example, if platform info bits
                        // 8-15 hold 34, a last entry of 38 takes the turbo branch and a last entry
                        // of 30 takes the live branch.
                        int index = pSaveTunningConfigDatas.Count - 1;
                        ulong ratioValue = pSaveTunningConfigDatas[index].CurrentValue;
                        ulong platformInfoValue = 0;
                        ulong maximumNonTurboratio = 0;

                        NativeYccMethods.ReadMSR(MSR_PLATFORM_INFO, out platformInfoValue);
                        maximumNonTurboratio = (platformInfoValue & 0x0000FF00) >> 8;

                        // As on the id-2 path above, nothing is written if the mapping fails.
                        memBaseAddress = NativeYccMethods.MapMemEx(REALTIME_CHANGE_ADDRESS, 1);
                        if (memBaseAddress == 0)
                        {
                            return;
                        }
                        if (ratioValue >= maximumNonTurboratio)//==>turbocore
                        {
                            currentSettingValue = pSaveTunningConfigDatas[0].CurrentValue;

                            if (pSaveTunningConfigDatas.Count > 1)
                            {
                                // Entry k goes into byte k of the turbo limit register. For
                                // example, entries 40, 39, 38 give 0x272628.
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

                            // Writing 0xff is what makes both read methods list per-core entries
                            // afterwards. The word is written before the turbo limit register is
                            // read and written.
                            mem = (uint*)(memBaseAddress);
                            *(mem) = 0xff;
                            NativeYccMethods.UnMapMemEx(memBaseAddress);

                            //get original value and pesrv it
                            NativeYccMethods.ReadMSR(MSR_TURBO_RATIO_LIMIT, out realTimeChangeValue);

                            // Each pass shifts the mask one byte further, so after Count passes
                            // the low Count bytes are clear and the higher bytes keep the
                            // register's value. With three entries and an old value of 0x2A2A2A2A,
                            // the merged result is 0x2A272628.
                            for (int i = 0; i < pSaveTunningConfigDatas.Count; i++)
                            {
                                realTimeChangeValue &= (((ulong)0xFFFFFFFFFFFFFF00) << (i * 8));
                            }

                            currentSettingValue |= realTimeChangeValue;

                            NativeYccMethods.WriteMSR(MSR_TURBO_RATIO_LIMIT, ref currentSettingValue);
                        }
                        else //non-turbocore
                        {

                            // Only the last entry's ratio goes to the mapped word. Both MSRs are
                            // left as they were on this path.
                            mem = (uint*)(memBaseAddress);
                            *(mem) = (uint)ratioValue;  //ignore those cores number
                            NativeYccMethods.UnMapMemEx(memBaseAddress);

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
        /// Sets the first four turbo limit bytes to one ratio, keeping the upper four bytes read
        /// before the limit write, then writes the performance control register on every logical
        /// processor.
        /// </summary>
        protected virtual void UpdateTurboRatioLimitMsr(uint ratioValue, int threadcount)
        {
            ulong currentSettingValue = 0;
            ulong realTimeChangeValue = 0;

            try
            {


                //Change Turbo core ratio for 4 cores
                NativeYccMethods.ReadMSR(MSR_TURBO_RATIO_LIMIT, out currentSettingValue);

                // For example, a ratio of 0x28 becomes 0x28282828. The upper four bytes of the
                // register keep their value.
                realTimeChangeValue = ratioValue & 0xFF;

                realTimeChangeValue |= (ulong)(ratioValue & 0xFF) << 8;

                realTimeChangeValue |= (ulong)(ratioValue & 0xFF) << 16;

                realTimeChangeValue |= (ulong)(ratioValue & 0xFF) << 24;

                currentSettingValue = (currentSettingValue & 0xFFFFFFFF00000000) | realTimeChangeValue;

                NativeYccMethods.WriteMSR(MSR_TURBO_RATIO_LIMIT, ref currentSettingValue);


                //IA32_PERF_CTL
                NativeYccMethods.ReadMSR(MSR_IA32_PERF_CTL, out currentSettingValue);

                // Only bits 8-15 are cleared and refilled; every other PERF_CTL bit keeps the
                // value just read.
                currentSettingValue &= ~(ulong)(0xFF00);


                // When ratio >= MaximumNonTurboRatio, 0xff is used for turbocore
                if (ratioValue >= MaximumNonTurboRatio)
                {
                    // MaximumNonTurboRatio is the cached value. It is 0 when turbo support was off
                    // at construction, and then every ratio takes this branch.
                    realTimeChangeValue = 0xFF00;
                }
                else
                {
                    // For example, a ratio of 30 with 34 cached gives 0x1E00 in the ratio field.
                    realTimeChangeValue = ratioValue << 8;
                }


                currentSettingValue |= realTimeChangeValue;

                // Pinning the process to one logical processor at a time lands each write on
                // processor i. The loop covers processors 0 to threadcount - 1 and leaves the
                // affinity set to the last one.
                for (int i = 0; i < threadcount; i++)
                {
                    Process.GetCurrentProcess().ProcessorAffinity = (IntPtr)(0x0001 << i);
                    NativeYccMethods.WriteMSR(MSR_IA32_PERF_CTL, ref currentSettingValue);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Only DefaultValue is copied, matched by list position. An empty list on either side, or
        /// a count mismatch, leaves the destination as it was, so a table whose row count differs
        /// from the hardware entries supplies no defaults.
        /// </summary>
        protected virtual void UpdateDefaultValue(ref List<TunningConfigData> pSourceData, ref List<TunningConfigData> pDestinationData)
        {
            if (pSourceData.Count == 0)
            {
                return;
            }

            if (pDestinationData.Count == 0)
            {
                return;
            }

            if (pSourceData.Count != pDestinationData.Count)
            {
                return;
            }

            for (int i = 0; i < pDestinationData.Count; i++)
            {
                TunningConfigData sourceData = pSourceData[i];
                TunningConfigData destinationData = pDestinationData[i];

                destinationData.DefaultValue = sourceData.DefaultValue;
            }


        }

        /// <summary>
        /// The low 16 bits give the thread count and bits 16-31 the core count; higher bits are
        /// ignored. For example, 0x00040008 gives 4 cores and 8 threads.
        /// </summary>
        protected void RetrieveCoreThreadCount(out int pCoreCount, out int pThreadCount)
        {
            ulong msrValue = 0;
            ulong returnValue = 0;

            pCoreCount = 0;
            pThreadCount = 0;

            try
            {
                NativeYccMethods.ReadMSR(MSR_CORE_THREAD_COUNT, out msrValue);

                returnValue = msrValue & 0x0000ffff;
                pThreadCount = (int)returnValue;

                returnValue = msrValue & 0xffff0000;

                pCoreCount = (int)(returnValue >> 16);

            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// If bit 28 of platform info is clear, the method returns at once with false and zeros,
        /// and InitObjects caches those. Otherwise bits 8-15 give the maximum non-turbo ratio
        /// (0x2200 gives 34), and bits 17-19 of the flex register give FlexRatio, from 0 to 7.
        /// </summary>
        protected void RetrieveFlexRatio(out bool pSupportTurboMode, out uint pFlexRatio, out uint pMaxNonTurboRatio)
        {
            ulong msrValue = 0;
            ulong returnValue = 0;
            ulong oMask = 0;
            ulong oFlexRatio = 0;
            int retData = 0;

            pSupportTurboMode = false;
            pFlexRatio = 0;
            pMaxNonTurboRatio = 0;

            try
            {
                //Get TurboRatio Status

                NativeYccMethods.ReadMSR(MSR_PLATFORM_INFO, out msrValue);

                if ((msrValue & 0x10000000) == 0)
                {
                    return;
                }

                pSupportTurboMode = true;
                pMaxNonTurboRatio = Convert.ToUInt32((msrValue & 0xFF00) >> 8);

                //Retrieve FlexRatio

                NativeYccMethods.ReadMSR(MSR_FLEX_RATIO, out returnValue);

                oMask = 0xE0000;

                oFlexRatio = returnValue & oMask;

                retData = (int)(oFlexRatio >> 17);

                pFlexRatio = Convert.ToUInt32(retData);

            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Platform info is read again here and checked for the same bit 28 as in
        /// RetrieveFlexRatio. Bits 8-15 of PERF_CTL become 0xFF when flexRatio reaches the cached
        /// MaximumNonTurboRatio, and flexRatio otherwise. With no affinity loop, the single write
        /// reaches only the processor the thread is running on.
        /// </summary>
        protected virtual void UpdateFlexRatio(int flexRatio)
        {
            ulong msrValue = 0;
            ulong returnValue = 0;
            ulong oMask = 0;
            ulong wVal = 0;


            try
            {
                #region Read Turbo Status

                NativeYccMethods.ReadMSR(MSR_PLATFORM_INFO, out msrValue);

                if ((msrValue & 0x10000000) == 0)
                {
                    return;
                }
                #endregion


                //Write data

                #region Write Data


                NativeYccMethods.ReadMSR(MSR_IA32_PERF_CTL, out returnValue);

                oMask = 0xFFFFFFFFFFFF00FF;

                wVal = returnValue & oMask;

                if (MaximumNonTurboRatio <= flexRatio)
                {
                    wVal = wVal | 0xFF00;
                }
                else
                {
                    wVal = wVal | ((ulong)flexRatio << 8);
                }

                NativeYccMethods.WriteMSR(MSR_IA32_PERF_CTL, ref wVal);



                #endregion


            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Bits 8-15 of PERF_CTL get 0x0C, a ratio of 12, in saving mode. When restoring they get
        /// the lowest byte of the turbo limit register; for example, 0x28 there gives 0x2800.
        /// </summary>
        protected virtual void EnableSavingMode(int iMode, int threadcount)
        {
            ulong msrValue = 0;
            ulong returnValue = 0;


            try
            {

                NativeYccMethods.ReadMSR(MSR_IA32_PERF_CTL, out msrValue);

                // The mask is a 32-bit constant widened to ulong, so it also clears bits 32-63 of
                // the value written back.
                msrValue &= 0xFFFF00FF;

                if (iMode > 0)
                {
                    msrValue |= 0xC00;
                }
                else
                {
                    //restore
                    NativeYccMethods.ReadMSR(MSR_TURBO_RATIO_LIMIT, out returnValue);
                    returnValue &= 0x000000ff;
                    msrValue |= (returnValue << 8);
                }

                // This is the same per-processor pinning loop as in the single-ratio write,
                // leaving the affinity on processor threadcount - 1.
                for (int i = 0; i < threadcount; i++)
                {
                    Process.GetCurrentProcess().ProcessorAffinity = (IntPtr)(0x0001 << i);
                    NativeYccMethods.WriteMSR(MSR_IA32_PERF_CTL, ref msrValue);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region filed

        #region public properties

        /// <summary>
        /// Set from bit 28 of platform info in InitObjects. No method here changes it afterwards.
        /// </summary>
        public bool TurboModeSupport
        {
            get;
            protected set;
        }

        /// <summary>
        /// Bits 17-19 of the flex register, from 0 to 7, or 0 when turbo support is off. It is
        /// added to the reported maximum when the flex lock field is neither 0 nor 7.
        /// </summary>
        public uint FlexRatio
        {
            get;
            protected set;

        }

        /// <summary>
        /// Bits 8-15 of platform info at construction, or 0 when turbo support is off. A ratio at
        /// or above it makes the PERF_CTL writers store 0xFF instead of the ratio.
        /// </summary>
        public uint MaximumNonTurboRatio
        {
            get;
            protected set;

        }
        #endregion


        #endregion


        #region private functions

        /// <summary>
        /// Turbo values are read first and the core and thread counts second, and the counts are
        /// read even when turbo is unsupported. ThreadCount set here is what the derived write
        /// paths use to bound their per-processor loops.
        /// </summary>
        private void InitObjects(EasySetupTable oEasySetupTableManager)
        {
            bool supportTurbo = false;
            uint flexratio = 0;
            uint maxNonTurboRatio = 0;

            int corecount = 0;
            int threadcount = 0;


            try
            {
                if (oEasySetupTableManager == null)
                {
                    m_easySetupMgr = new EasySetupTable();
                }
                else
                {
                    m_easySetupMgr = oEasySetupTableManager;
                }

                RetrieveFlexRatio(out supportTurbo, out flexratio, out maxNonTurboRatio);

                TurboModeSupport = supportTurbo;

                FlexRatio = flexratio;

                MaximumNonTurboRatio = maxNonTurboRatio;

                RetrieveCoreThreadCount(out corecount, out threadcount);

                CoreCount = corecount;

                ThreadCount = threadcount;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The entry count picks which defaults to load: one entry, as the live mode gives, reads
        /// the Ratio rows, and more entries read the TurboRatio rows. Per-core mode with only one
        /// nonzero byte also has one entry and so also reads Ratio.
        /// </summary>
        private void RetrieveTurboRatioLimit(ref List<TunningConfigData> pTunningConfigDatas)
        {
            List<TunningConfigData> turboRatioConfigData = new List<TunningConfigData>();


            RetrieveTurboRatioLimitMsr(ref pTunningConfigDatas); //detail setting such as only change 4 cores...


            if (pTunningConfigDatas.Count == 1)
            {
                //realtime
                m_easySetupMgr.GetData(EASY_SETUP_CONTROL_TYPE.Ratio, ref turboRatioConfigData);
            }
            else
            {
                //easy setup, such as 20,30,40,50....
                m_easySetupMgr.GetData(EASY_SETUP_CONTROL_TYPE.TurboRatio, ref turboRatioConfigData);
            }


            UpdateDefaultValue(ref turboRatioConfigData, ref pTunningConfigDatas);
        }

        /// <summary>
        /// A count of 1 goes to the registers and returns with bRebootSystem false. Every other
        /// count, zero included, is stored in the setup table under the Ratio type and sets
        /// bRebootSystem true without touching any register.
        /// </summary>
        private void UpdateTurboRatioLimit(ref List<SaveTunningConfigData> pSaveTunningConfigDatas,
                                           out bool bRebootSystem)
        {
            bRebootSystem = false;
            if (pSaveTunningConfigDatas.Count == 1)
            {
                //realtime change
                UpdateTurboRatioLimitMsr(ref pSaveTunningConfigDatas);
                return;
            }

            m_easySetupMgr.SetData(EASY_SETUP_CONTROL_TYPE.Ratio, ref pSaveTunningConfigDatas);

            bRebootSystem = true;

        }
        #endregion

    }
}
