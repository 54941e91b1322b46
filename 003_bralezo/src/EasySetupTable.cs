/*
 * Reads overclocking settings such as the base clock, CPU and turbo ratios, memory ratio and
 * profile, graphics ratio and voltage entries from a firmware table through an
 * EasySetupComWrapper, and writes edited values back to it. GetData and SetData are the public
 * entry points. They create the wrapper on first use, check that it reports support, and then
 * dispatch by control type. Each Retrieve method fetches the full list of device descriptions and
 * keeps those whose application id it handles. RetrieveConfiguration turns one description into a
 * TunningConfigData, shifting index-based values. UpdateSettingData undoes those shifts before
 * writing, so the read and write paths must stay in step.
 */
using System;
using System.Collections.Generic;
using bralezo.DataStructure;
using ezflib;
using bralezo.CPU;
using Norrano.EnvironemntControl.Processor.Intel;

namespace bralezo
{
    /// <summary>
    /// Easy Setup is a simple way of overclocking that provides an enhanced overclocking user interface for the people who have limited knowledge of overclocking.
    /// Easy Setup allows users to enter "0" for the BCLK and the multiplier fields; then the Motherboard BIOS will automatically set the BCLK and multiplier to an optimized value based on the CPU specification.
    /// Easy Setup will also change the user interface from "Manual" to "Easy Setup" and automatically adjust the core voltages according to the user-configurable values and CPU/Graphics/Memory/PCH components specification.
    /// The objective of Easy Setup is to make overclocking an easy task for all computer users, whether an enthusiast or a novice.
    /// </summary>
    internal class EasySetupTable
    {
        /// <summary>
        /// BIOS expects information on
        /// "Application ID" - values to be written in its "EasySetup"-Table are
        /// 
        ///     APPID_*    # description                                                   # APPID_*
        /// 
        /// 1   BCLK       # base clock                                                    # 1
        /// 2   CPU Ratio  # CPU multiplier                                                # 2
        /// 3   1 Core     # turbo ratio for 1 active core                                 # 3
        /// 4   2 Cores    # turbo ratio for 2 active cores                                # 4
        /// 5   3 Cores    # turbo ratio for 3 active cores                                # 5
        /// 6   4 Cores    # turbo ratio for 4 active cores                                # 6
        /// 7   5 Cores    # turbo ratio for 5 active cores                                # 7
        /// 8   6 Cores    # turbo ratio for 6 active cores                                # 8
        /// 9   Memory     # memory multiplier                                             # 9
        /// 10  XMP/DOCP   # memory profile                                                # 10
        /// 11  GFX        # graphics ratio                                                # 11
        /// 12  PCH SATA   # SATA mode                                                     # 12
        /// 13  RAPID      # rapid start                                                   # 13
        /// 14  SMART      # smart connect                                                 # 14
        /// </summary>
        #region constants == application id

        #region constant (15 ~ 18) - voltage
            private const byte APPID_GFX_DVID       = 15;
            /// <summary>
            /// Ids 15 to 18 are handled only by RetrieveVoltageData, which returns their entries
            /// without a Type or Hint.
            /// </summary>
            private const byte APPID_VCORE_OVERRIDE = 16;
            private const byte APPID_GFX_OVERRIDE   = 17;
            private const byte APPID_VCOR_DVID      = 18;
        #endregion
        // original
            private const byte APPID_CPU_BCLK       = 1;
            /// <summary>
            /// An entry with this id is returned only when the CPU die code name is SandyBridge,
            /// SandyBridgeE or IvyBridgeE.
            /// </summary>
            private const byte APPID_CPU_RATIO      = 2;
            private const byte APPID_CPU_1C         = 3;
            private const byte APPID_CPU_2C         = 4;
            private const byte APPID_CPU_3C         = 5;
            private const byte APPID_CPU_4C         = 6;
            private const byte APPID_CPU_5C         = 7;
            private const byte APPID_CPU_6C         = 8;
            private const byte APPID_DDR_RATIO      = 9;
            private const byte APPID_DDR_XMP        = 10;
            private const byte APPID_GFX_RATIO      = 11;
            private const byte APPID_PCH_SATA       = 12;
            private const byte APPID_INTEL_RAPID_START = 13;
            private const byte APPID_SMART_CONNECT  = 14;
        #endregion constants
                
        /// <summary>
        /// Left null until first use. GetData, SetData, GetMemoryRatio and RetrieveBCLKData create
        /// it when missing. The other private Retrieve methods and UpdateSettingData assume it
        /// already exists, so they must be reached through one of those.
        /// </summary>
        protected ezflib.EasySetupComWrapper	    m_EasySetupMgr = null;
        /// <summary>
        /// Used only to read the die code name that gates the CPU ratio entry.
        /// </summary>
        protected IntelCPU                m_intelCpuMgr = null;

        /// <summary>
        /// Only the CPU helper is built here, so an error from IntelCPU propagates out of the
        /// constructor. The firmware wrapper is deferred to the first data call.
        /// </summary>
        public EasySetupTable()
        {
            try
            {
                m_EasySetupMgr = null;
                m_intelCpuMgr = new IntelCPU();
            }
            catch (Exception)
            {
                throw;

            }
        }
        /// <summary>
        /// Retrieve data from BIOS EasySetup table. 
        /// </summary>
        public virtual void GetData(EASY_SETUP_CONTROL_TYPE SetupControlType, ref List<TunningConfigData> pTunningConfigDatas)
        {
            // Lazy creation: the first call on this instance creates the wrapper, and later calls
            // reuse it.
            if (m_EasySetupMgr == null)
            {
                m_EasySetupMgr = new ezflib.EasySetupComWrapper();
            }

            // This check sits outside the try, so an unsupported platform raises
            // NotSupportedException before any table read.
            if (m_EasySetupMgr.Supported == false)
                throw new NotSupportedException();

            try
            {
                // Results are appended to the caller's list, which is not cleared first. Repeated
                // calls therefore add entries alongside the earlier ones.
                switch (SetupControlType)
                {
                    case EASY_SETUP_CONTROL_TYPE.BCLK:
                        // Adds at most one entry. If the table has no base clock description,
                        // nothing is added.
                        RetrieveBCLKData(ref pTunningConfigDatas);
                        break;
                    case EASY_SETUP_CONTROL_TYPE.Memory:
                        RetrieveMemoryRatioData(ref pTunningConfigDatas);
                        break;
                    case EASY_SETUP_CONTROL_TYPE.XMP:
                        RetrieveMemoryXMPData(ref pTunningConfigDatas);
                        break;
                    case EASY_SETUP_CONTROL_TYPE.Ratio:
                        RetrieveCPURatioData(ref pTunningConfigDatas);
                        break;
                    // Unlike the single-entry cases, this can add up to six entries, one for each
                    // per-core turbo id that the table contains.
                    case EASY_SETUP_CONTROL_TYPE.TurboRatio:
                        RetrieveCPUTurboRatioData(ref pTunningConfigDatas);
                        break;
                    case EASY_SETUP_CONTROL_TYPE.GFX:
                        RetrieveGFXRatioData(ref pTunningConfigDatas);
                        break;
                    // Adds an entry for each description with an id from 15 to 18. These entries
                    // keep the default Type and Hint of a new TunningConfigData.
                    case EASY_SETUP_CONTROL_TYPE.Voltage:
                        RetrieveVoltageData(ref pTunningConfigDatas);
                        break;
                    default:
                        // Any control type not listed above is rejected with
                        // IndexOutOfRangeException.
                        throw new IndexOutOfRangeException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Save data to BIOS EasySetup table. 
        /// </summary>
        public virtual void SetData(EASY_SETUP_CONTROL_TYPE SetupControlType, ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
        {
            if (m_EasySetupMgr == null)
            {
                m_EasySetupMgr = new ezflib.EasySetupComWrapper();
            }

            if (m_EasySetupMgr.Supported == false)
                throw new NotSupportedException();

            try
            {
                switch (SetupControlType)
                {
                    // Every valid control type takes the same path. UpdateSettingData writes every
                    // item in the list that matches a table id, whatever the control type, so the
                    // type only decides whether the call is accepted.
                    case EASY_SETUP_CONTROL_TYPE.BCLK:
                    case EASY_SETUP_CONTROL_TYPE.Memory:
                    case EASY_SETUP_CONTROL_TYPE.XMP:
                    case EASY_SETUP_CONTROL_TYPE.Ratio:
                    case EASY_SETUP_CONTROL_TYPE.TurboRatio:
                    case EASY_SETUP_CONTROL_TYPE.GFX:
                    case EASY_SETUP_CONTROL_TYPE.Voltage:
                        UpdateSettingData(ref pSaveTunningConfigDatas);
                        break;

                    default:
                        // As in GetData, any other control type raises IndexOutOfRangeException.
                        throw new IndexOutOfRangeException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Any failure, including an unsupported platform, is caught here and leaves the out value
        /// null. A null result therefore means "not available" or "failed", and the two cannot be
        /// told apart.
        /// </summary>
        public void GetBaseClock(out TunningConfigData pBclkConfigData)
        {
            pBclkConfigData = null;

            try
            {
                // RetrieveBCLKData creates the wrapper itself and checks Supported, so this method
                // needs no setup of its own.
                RetrieveBCLKData(out pBclkConfigData);
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Never throws; like GetBaseClock it creates the firmware component on first use.
        /// </summary>
        public void GetMemoryRatio(out TunningConfigData pMemoryRatioConfigData)
        {
            pMemoryRatioConfigData = null;

            try
            {
                // Created here because RetrieveMemoryRatioData, unlike RetrieveBCLKData, expects
                // the wrapper to exist. A Supported check is not made on this path.
                if (m_EasySetupMgr == null)
                {
                    m_EasySetupMgr = new ezflib.EasySetupComWrapper();
                }

                RetrieveMemoryRatioData(out pMemoryRatioConfigData);
            }
            catch (Exception)
            {
            }
        }

        #region ################## private operations ##################

        /// <summary>
        /// Copies one firmware description into a TunningConfigData: id, title, special-base flag,
        /// current, default and active values, and one TunningValueRange per firmware range. The
        /// caller's object must already be constructed, because ranges are added to its ValueRanges
        /// list.
        /// </summary>
        protected virtual void RetrieveConfiguration(ref ezflib.EasySetupDeviceDescription deviceDescription, ref TunningConfigData pTunningConfigData)
        {
            ulong baseValue = 0;
            ulong increment = 0;
            ulong precision = 0;
            ulong maximumValue = 0;
            ulong defVal = 0;
            string title = string.Empty;

            pTunningConfigData.ApplicationId = deviceDescription.Attribute.cApplicationId;
            // The title comes from the wrapper by application id rather than from the description,
            // so each call makes a separate firmware query.
            this.RetrieveDeviceDescriptionTitle(deviceDescription.Attribute.cApplicationId, out title);
            pTunningConfigData.Title = title;
            
            pTunningConfigData.IsSpecialIndexBase33MHZ = deviceDescription.Attribute.bSpecialIndexBase33MHZ;

            // A current value of zero takes the firmware default as-is, with no base or
            // Auto/Normal shift applied.
            if (deviceDescription.CurrentValue > 0)
            {
                // For index-based values the first range must exist, because ValueRanges[0] is
                // read without a count check.
                if(deviceDescription.Attribute.bIndexBaseValue)
                {
                    ezflib.EasyValueRange valueRange = deviceDescription.ValueRanges[0];
                    // Base clock values below 8000 are stored relative to the first range's base
                    // and are made absolute here. Example: current value 20, base 1000 and an Auto
                    // option give 20 + 1000 + 1 = 1021. UpdateSettingData turns 1021 back into 20.
                    if((pTunningConfigData.ApplicationId == APPID_CPU_BCLK) && (deviceDescription.CurrentValue < 8000))
                    {
                        defVal = deviceDescription.CurrentValue + valueRange.BaseValue;
                    }
                    else
                    {
                        defVal = deviceDescription.CurrentValue;
                    }
                    
                    // Each Auto or Normal choice the firmware puts ahead of the numeric options
                    // shifts the index by one, so both are added here; UpdateSettingData removes the
                    // same shifts on the way back, and the two must stay in step.
                    if (deviceDescription.Attribute.bAutoOption)
                    {
                        defVal += 1;
                    }
                    if (deviceDescription.Attribute.bNormalOptionExistence)
                    {
                        defVal += 1;
                    }
                }
                else
                {
                    // Non-index values are passed through unchanged, with no shifts.
                    defVal = deviceDescription.CurrentValue;
                }
            }
            else
            {
                defVal = deviceDescription.DefaultValue;
            }
            // Convert.ToUInt32 throws OverflowException if a firmware value exceeds uint.MaxValue.
            // That exception propagates through every Retrieve method.
            pTunningConfigData.CurrentValue = Convert.ToUInt32(defVal);
            // The default is stored raw, without the shifts applied to CurrentValue. The two can
            // therefore differ for the same firmware setting.
            pTunningConfigData.DefaultValue = Convert.ToUInt32(deviceDescription.DefaultValue);
            // ActiveValue starts equal to CurrentValue. Callers can compare the two later to
            // detect edits.
            pTunningConfigData.ActiveValue = pTunningConfigData.CurrentValue;

            for (int index = 0; index < deviceDescription.ValueRanges.Count; index++)
            {
                ezflib.EasyValueRange valueRange = deviceDescription.ValueRanges[index];
                baseValue = valueRange.BaseValue;
                increment = valueRange.Increment;
                // A precision of zero is normalized to 1, so consumers never receive zero as a
                // divisor.
                precision = valueRange.Precision == 0 ? 1 : valueRange.Precision;
                maximumValue = valueRange.MaximumValue;

                // For the graphics ratio, a range with base at least 100, maximum at least 1000,
                // and unit step and precision is reported with a step of 50. For example, base 100
                // with max 1200 yields the options 100, 150, 200, and so on.
                if ((pTunningConfigData.ApplicationId == APPID_GFX_RATIO) && (baseValue >= 100) && (maximumValue >= 1000) && (precision == 1) && (increment == 1))
                {
                    increment = 50;
                }

                TunningValueRange tunningValueRange = new TunningValueRange();
                tunningValueRange.BaseValue = Convert.ToUInt32(baseValue);
                tunningValueRange.Increment = Convert.ToUInt32(increment);
                tunningValueRange.MaximumValue = Convert.ToUInt32(maximumValue);
                tunningValueRange.Precision = Convert.ToUInt32(precision);
                pTunningConfigData.ValueRanges.Add(tunningValueRange);
            }
        }

        /// <summary>
        /// Fetches the current descriptions again and matches each save item to a description by
        /// application id. The value written is addressed by the description's position in that
        /// freshly fetched list. Values are converted back into firmware form, and all matches are
        /// sent in one SetCurrentValue call.
        /// </summary>
        protected virtual void UpdateSettingData(ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
        {
            List<ezflib.EasySetupDeviceDescription> refDeviceDescriptions = new List<EasySetupDeviceDescription>();
            List<ezflib.EasyCurrentValue> refCurrentValues = new List<EasyCurrentValue>();

            ulong assignCurrentValue = 0;

            try
            {
                // The list order returned here defines the DeviceIndex values written below.
                // Indexes are not cached between calls.
                m_EasySetupMgr.GetCurrentValue(ref refDeviceDescriptions);

                // If several save items share an application id, each produces its own entry with
                // the same DeviceIndex.
                for (int index = 0; index < refDeviceDescriptions.Count; index++)
                {
                    ezflib.EasySetupDeviceDescription refDeviceDescription = refDeviceDescriptions[index];

                    assignCurrentValue = 0;

                    foreach (SaveTunningConfigData item in pSaveTunningConfigDatas)
                    {
                        if (item.ApplicationId == refDeviceDescription.Attribute.cApplicationId)
                        {
                            if (refDeviceDescription.Attribute.bIndexBaseValue)
                            {
                                assignCurrentValue = item.CurrentValue;
                                // Values 0 and 1 are passed through unshifted; only values of 2 or
                                // more get the Auto and Normal offsets removed, mirroring the read
                                // side.
                                if (assignCurrentValue >= 2)
                                {
                                    if (refDeviceDescription.Attribute.bAutoOption)
                                    {
                                        assignCurrentValue -= 1;
                                    }
                                    if (refDeviceDescription.Attribute.bNormalOptionExistence)
                                    {
                                        assignCurrentValue -= 1;
                                    }
                                }
                                // For the base clock, a value at or above the first range's base
                                // has that base taken off again, undoing the addition made on
                                // read; for example 1020 with base 1000 is written as 20.
                                if ((item.ApplicationId == APPID_CPU_BCLK) && (assignCurrentValue >= refDeviceDescription.ValueRanges[0].BaseValue))    // for bclk option
                                {
                                    assignCurrentValue -= refDeviceDescription.ValueRanges[0].BaseValue;
                                }
                            }
                            else
                            {
                                // Non-index values go back unchanged, matching the pass-through on
                                // the read side.
                                assignCurrentValue = item.CurrentValue;
                            }

                            ezflib.EasyCurrentValue refCurrentValue = new EasyCurrentValue();
                            // The position in the fetched list, not the application id, identifies
                            // the setting to the firmware.
                            refCurrentValue.DeviceIndex = Convert.ToUInt64(index);
                            refCurrentValue.CurrentValue = Convert.ToUInt64(assignCurrentValue);
                            refCurrentValues.Add(refCurrentValue);                            
                        }
                    }
                }

                // Nothing is written when no save item matched a table id, including when the
                // input list is empty.
                if (refCurrentValues.Count == 0)
                    return;

                m_EasySetupMgr.SetCurrentValue(refCurrentValues);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Used by RetrieveConfiguration. It widens the byte id to UInt16 for the wrapper call.
        /// </summary>
        protected virtual void RetrieveDeviceDescriptionTitle(byte applicationId, out string pVal)
        {
            m_EasySetupMgr.GetTitle((System.UInt16)applicationId, out pVal);
        }
        /// <summary>
        /// List-filling wrapper over the out overload. It appends only when a memory ratio entry
        /// was found.
        /// </summary>
        private void RetrieveMemoryRatioData(ref List<TunningConfigData> pTunningConfigDatas)
        {
            TunningConfigData pTunningConfigData = null;

            RetrieveMemoryRatioData(out pTunningConfigData);

            if (pTunningConfigData == null)
                return;

            pTunningConfigDatas.Add(pTunningConfigData);
        }

        /// <summary>
        /// Returns null when the table has no memory ratio description. If several descriptions
        /// carry the id, the last one scanned wins.
        /// </summary>
        private void RetrieveMemoryRatioData(out TunningConfigData pTunningConfigData)
        {
            try
            {
                pTunningConfigData = null;

                List<ezflib.EasySetupDeviceDescription> refDeviceDescriptions = new List<EasySetupDeviceDescription>();
                m_EasySetupMgr.GetCurrentValue(ref refDeviceDescriptions);

                // refTemp is a copy of the loop variable, because a foreach variable cannot be
                // passed by ref.
                foreach (ezflib.EasySetupDeviceDescription refDeviceDescription in refDeviceDescriptions)
                {
                    ezflib.EasySetupDeviceDescription refTemp = refDeviceDescription;

                    byte deviceId = refDeviceDescription.Attribute.cApplicationId;
                    switch (deviceId)
                    {
                        case APPID_DDR_RATIO:
                            {
                                pTunningConfigData = new TunningConfigData();
                                RetrieveConfiguration(ref refTemp, ref pTunningConfigData);
                                pTunningConfigData.Type = TunningConfigDataType.OC_Frequency;
                                pTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", pTunningConfigData.Title);
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void RetrieveBCLKData(ref List<TunningConfigData> pTunningConfigDatas)
        {
            TunningConfigData pTunningConfigData = null;

            RetrieveBCLKData(out pTunningConfigData);

            if (pTunningConfigData == null)
                return;

            pTunningConfigDatas.Add(pTunningConfigData);
        }

        /// <summary>
        /// Unlike the other out overloads, this one creates the wrapper and checks Supported
        /// itself. That lets GetBaseClock call it directly.
        /// </summary>
        private void RetrieveBCLKData(out TunningConfigData pTunningConfigData)
        {
            if(m_EasySetupMgr == null)
            {
                m_EasySetupMgr = new ezflib.EasySetupComWrapper();
            }

            if (m_EasySetupMgr.Supported == false)
                throw new NotSupportedException();

            try
            {
                pTunningConfigData = null;

                List<ezflib.EasySetupDeviceDescription> refDeviceDescriptions = new List<EasySetupDeviceDescription>();
                m_EasySetupMgr.GetCurrentValue(ref refDeviceDescriptions);

                foreach (ezflib.EasySetupDeviceDescription refDeviceDescription in refDeviceDescriptions)
                {
                    ezflib.EasySetupDeviceDescription refTemp = refDeviceDescription;
                    
                    byte deviceId = refDeviceDescription.Attribute.cApplicationId;
                    switch (deviceId)
                    {
                        case APPID_CPU_BCLK:
                            {
                                pTunningConfigData = new TunningConfigData();
                                RetrieveConfiguration(ref refTemp, ref pTunningConfigData);
                                pTunningConfigData.Type = TunningConfigDataType.OC_Frequency;
                                pTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", pTunningConfigData.Title);
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// List-filling wrapper that appends the memory profile entry only if one exists.
        /// </summary>
        private void RetrieveMemoryXMPData(ref List<TunningConfigData> pTunningConfigDatas)
        {
            TunningConfigData pTunningConfigData = null;

            RetrieveMemoryXMPData(out pTunningConfigData);

            if (pTunningConfigData == null)
                return;

            pTunningConfigDatas.Add(pTunningConfigData);
        }

        /// <summary>
        /// Returns null when no memory profile description exists. The last matching description
        /// wins.
        /// </summary>
        private void RetrieveMemoryXMPData(out TunningConfigData pTunningConfigData)
        {
            try
            {
                pTunningConfigData = null;

                List<ezflib.EasySetupDeviceDescription> refDeviceDescriptions = new List<EasySetupDeviceDescription>();
                m_EasySetupMgr.GetCurrentValue(ref refDeviceDescriptions);

                foreach (ezflib.EasySetupDeviceDescription refDeviceDescription in refDeviceDescriptions)
                {
                    ezflib.EasySetupDeviceDescription refTemp = refDeviceDescription;

                    byte deviceId = refDeviceDescription.Attribute.cApplicationId;
                    switch (deviceId)
                    {
                        case APPID_DDR_XMP:
                            {
                                pTunningConfigData = new TunningConfigData();
                                RetrieveConfiguration(ref refTemp, ref pTunningConfigData);
                                pTunningConfigData.Type = TunningConfigDataType.OC_Frequency;
                                pTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", pTunningConfigData.Title);
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Appends the CPU ratio entry only when the out overload produced one, which depends on
        /// both the table and the die check.
        /// </summary>
        private void RetrieveCPURatioData(ref List<TunningConfigData> pTunningConfigDatas)
        {
            TunningConfigData pTunningConfigData = null;

            RetrieveCPURatioData(out pTunningConfigData);

            if (pTunningConfigData == null)
                return;

            pTunningConfigDatas.Add(pTunningConfigData);
        }

        private void RetrieveCPURatioData(out TunningConfigData pTunningConfigData)
        {
            try
            {
                pTunningConfigData = null;

                List<ezflib.EasySetupDeviceDescription> refDeviceDescriptions = new List<EasySetupDeviceDescription>();
                m_EasySetupMgr.GetCurrentValue(ref refDeviceDescriptions);

                foreach (ezflib.EasySetupDeviceDescription refDeviceDescription in refDeviceDescriptions)
                {
                    ezflib.EasySetupDeviceDescription refTemp = refDeviceDescription;
                    
                    byte deviceId = refDeviceDescription.Attribute.cApplicationId;
                    switch (deviceId)
                    {

                        case APPID_CPU_RATIO:
                            {
                                // On other die code names the description is skipped and the
                                // result stays null, so GetData adds nothing for Ratio.
                                if ((m_intelCpuMgr.DieCodeName == IntelCodeName.SandyBridge) || 
                                    (m_intelCpuMgr.DieCodeName == IntelCodeName.SandyBridgeE) ||
                                    (m_intelCpuMgr.DieCodeName == IntelCodeName.IvyBridgeE) )
                                {
                                    pTunningConfigData = new TunningConfigData();
                                    RetrieveConfiguration(ref refTemp, ref pTunningConfigData);
                                    pTunningConfigData.Type = TunningConfigDataType.OC_Cores;
                                    pTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", pTunningConfigData.Title);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Produces an entry for each per-core turbo description, ids 3 to 8, in the order the
        /// table lists them. A table with four such ids yields four entries.
        /// </summary>
        private void RetrieveCPUTurboRatioData(ref List<TunningConfigData> pTunningConfigDatas)
        {
            try
            {
                List<ezflib.EasySetupDeviceDescription> refDeviceDescriptions = new List<EasySetupDeviceDescription>();
                m_EasySetupMgr.GetCurrentValue(ref refDeviceDescriptions);

                foreach (ezflib.EasySetupDeviceDescription refDeviceDescription in refDeviceDescriptions)
                {
                    ezflib.EasySetupDeviceDescription refTemp = refDeviceDescription;
                    // A fresh object is created for every description, including ones that are not
                    // used, so added entries never share state.
                    TunningConfigData refTunningConfigData = new TunningConfigData();

                    switch (refDeviceDescription.Attribute.cApplicationId)
                    {
                        case APPID_CPU_1C:
                            {
                                RetrieveConfiguration(ref refTemp, ref refTunningConfigData);
                                refTunningConfigData.Type = TunningConfigDataType.OC_Cores;
                                refTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", refTunningConfigData.Title);
                                pTunningConfigDatas.Add(refTunningConfigData);
                                break;
                            }
                        case APPID_CPU_2C:
                            {
                                RetrieveConfiguration(ref refTemp, ref refTunningConfigData);
                                refTunningConfigData.Type = TunningConfigDataType.OC_Cores;
                                refTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", refTunningConfigData.Title);
                                pTunningConfigDatas.Add(refTunningConfigData);
                                break;
                            }
                        case APPID_CPU_3C:
                            {
                                RetrieveConfiguration(ref refTemp, ref refTunningConfigData);
                                refTunningConfigData.Type = TunningConfigDataType.OC_Cores;
                                refTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", refTunningConfigData.Title);
                                pTunningConfigDatas.Add(refTunningConfigData);
                                break;
                            }
                        case APPID_CPU_4C:
                            {
                                RetrieveConfiguration(ref refTemp, ref refTunningConfigData);
                                refTunningConfigData.Type = TunningConfigDataType.OC_Cores;
                                refTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", refTunningConfigData.Title);
                                pTunningConfigDatas.Add(refTunningConfigData);
                                break;
                            }
                        case APPID_CPU_5C:
                            {
                                RetrieveConfiguration(ref refTemp, ref refTunningConfigData);
                                refTunningConfigData.Type = TunningConfigDataType.OC_Cores;
                                refTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", refTunningConfigData.Title);
                                pTunningConfigDatas.Add(refTunningConfigData);
                                break;
                            }
                        case APPID_CPU_6C:
                            {
                                RetrieveConfiguration(ref refTemp, ref refTunningConfigData);
                                refTunningConfigData.Type = TunningConfigDataType.OC_Cores;
                                refTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", refTunningConfigData.Title);
                                pTunningConfigDatas.Add(refTunningConfigData);
                                break;
                            }
                        default:
                            break;
                    }
                }

            }
            catch (Exception)
            {
                throw;
            }
        }

        private void RetrieveGFXRatioData(ref List<TunningConfigData> pTunningConfigDatas)
        {
            TunningConfigData pTunningConfigData = null;

            RetrieveGFXRatioData(out pTunningConfigData);

            if (pTunningConfigData == null)
                return;

            pTunningConfigDatas.Add(pTunningConfigData);
        }

        /// <summary>
        /// Returns null when no graphics ratio description exists. The step of 50 may be applied by
        /// RetrieveConfiguration.
        /// </summary>
        private void RetrieveGFXRatioData(out TunningConfigData pTunningConfigData)
        {
            try
            {
                pTunningConfigData = null;

                List<ezflib.EasySetupDeviceDescription> refDeviceDescriptions = new List<EasySetupDeviceDescription>();
                m_EasySetupMgr.GetCurrentValue(ref refDeviceDescriptions);

                foreach (ezflib.EasySetupDeviceDescription refDeviceDescription in refDeviceDescriptions)
                {
                    ezflib.EasySetupDeviceDescription refTemp = refDeviceDescription;

                    byte deviceId = refDeviceDescription.Attribute.cApplicationId;
                    switch (deviceId)
                    {
                        case APPID_GFX_RATIO:
                            {
                                pTunningConfigData = new TunningConfigData();
                                RetrieveConfiguration(ref refTemp, ref pTunningConfigData);
                                pTunningConfigData.Type = TunningConfigDataType.OC_Graphic;
                                pTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", pTunningConfigData.Title);
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Appends one entry for each description with an id from 15 to 18. Only the fields filled
        /// by RetrieveConfiguration are set.
        /// </summary>
        private void RetrieveVoltageData(ref List<TunningConfigData> pTunningConfigDatas)
        {
            try
            {
                List<ezflib.EasySetupDeviceDescription> refDeviceDescriptions = new List<EasySetupDeviceDescription>();
                m_EasySetupMgr.GetCurrentValue(ref refDeviceDescriptions);

                foreach (ezflib.EasySetupDeviceDescription refDeviceDescription in refDeviceDescriptions)
                {
                    ezflib.EasySetupDeviceDescription refTemp = refDeviceDescription;
                    TunningConfigData refTunningConfigData = new TunningConfigData();

                    switch (refDeviceDescription.Attribute.cApplicationId)
                    {
#region ################## constant (15 ~ 18) - voltage ##################
                        case APPID_GFX_DVID:
                            {
                                RetrieveConfiguration(ref refTemp, ref refTunningConfigData);
                                pTunningConfigDatas.Add(refTunningConfigData);
                                break;
                            }
                        case APPID_VCORE_OVERRIDE:
                            {
                                RetrieveConfiguration(ref refTemp, ref refTunningConfigData);
                                pTunningConfigDatas.Add(refTunningConfigData);
                                break;
                            }
                        case APPID_GFX_OVERRIDE:
                            {
                                RetrieveConfiguration(ref refTemp, ref refTunningConfigData);
                                pTunningConfigDatas.Add(refTunningConfigData);
                                break;
                            }
                        case APPID_VCOR_DVID:
                            {
                                RetrieveConfiguration(ref refTemp, ref refTunningConfigData);
                                pTunningConfigDatas.Add(refTunningConfigData);
                                break;
                            }
                        default:
                            break;
#endregion
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
    }
}
