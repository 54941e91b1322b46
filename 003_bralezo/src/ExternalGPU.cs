/*
 * Detects an installed display adapter by scanning PCI configuration space through raw port I/O.
 * It then picks a vendor-specific helper from the vendor ID and exposes that helper's tuning
 * values through one get/set interface. The constructor runs the scan once and fixes Vendor and
 * Supported, and GetData and SetData refuse to run unless Supported is true. GetData dispatches by
 * VGA_CONTROL_TYPE to a Retrieve method that builds one TunningConfigData with a single value
 * range and an application id. SetData dispatches to an Update method that finds that same
 * application id in the caller's list and forwards its value to the helper, so the ids link values
 * read to values written back.
 */
using System;
using System.Collections.Generic;

using bralezo.DataStructure;

namespace bralezo
{
    /// <summary>
    /// ExternalGPU assigns only Unknown, nVidia or ATi here; its vendor check never produces
    /// Matrox.
    /// </summary>
    enum VGAVendor
    {
        Unknown = 0,
        nVidia = 1,
        ATi = 2,
        Matrox = 3,
    }

    /// <summary>
    /// Selects which tunable GetData and SetData act on; each member pairs with one APPID constant
    /// in ExternalGPU.
    /// </summary>
    enum VGA_CONTROL_TYPE
    {
        GPUFrequency = 0,
        MemoryFrequency = 1,
        GPUVoltage = 2,
        Power = 3,
    }
}

namespace bralezo.Graphic
{
    class ExternalGPU
    {
        /// <summary>
        /// Helper for vendor ID 0x10DE. It is created only when that vendor is detected and is
        /// otherwise null, so every use below is guarded by a Vendor check.
        /// </summary>
        private NvidiaGPU m_VGAMgr;
        /// <summary>
        /// Helper for vendor ID 0x1002; likewise null unless that vendor was detected.
        /// </summary>
        private AtiGPU m_atiVGAMgr;                
        /// <summary>
        /// Application ids stamped on the TunningConfigData built by the Retrieve methods. The
        /// Update methods match SaveTunningConfigData entries by the same ids, so changing a value
        /// on one side stops SetData from finding the entry.
        /// </summary>
        private const byte APPID_VGA_CORE_FREQ = 0xA0;
        private const byte APPID_VGA_MEMORY_FREQ = 0xA1;
        private const byte APPID_VGA_CORE_VOLTAGE = 0xB0;
        private const byte APPID_VGA_POWER = 0xC0;
              
        public VGAVendor Vendor { get; private set; }
        /// <summary>
        /// Low 16 bits of DeviceVendorID: the PCI vendor ID that picks the helper.
        /// </summary>
        public uint VendorID { get; private set; }
        /// <summary>
        /// Raw dword from configuration register 0 of the first VGA function found, with the vendor
        /// ID in the low half and the device ID in the high half. It is 0 when nothing was found or
        /// the scan threw.
        /// </summary>
        public uint DeviceVendorID { get; private set; }
        /// <summary>
        /// True only when a VGA function was found, its vendor is 0x10DE or 0x1002, and that
        /// helper's Initial reported status 1.
        /// </summary>
        public bool Supported { get; private set; }
        /// <summary>
        /// Counts every PCI function with the VGA class code across the scan, not just those of the
        /// chosen vendor.
        /// </summary>
        public uint VGACardCount { get; private set; }

        /// <summary>
        /// Detection and helper initialisation happen only here, so Vendor and Supported stay fixed
        /// for the object's lifetime.
        /// </summary>
        public ExternalGPU()
        {
            UInt32 cardCount = 0;
            UInt32 dwStatus = 0;
            UInt32 deviceVendorId = 0;

            Vendor = VGAVendor.Unknown;

            // A failure of the port I/O scan is swallowed. The out values keep the zeros the scan
            // set first, so the object ends up Unknown and unsupported instead of failing
            // construction.
            try
            {
                RetrieveDeviceVendorId(out deviceVendorId, out cardCount);
            }
            catch (Exception)
            {
                // Do nothing
            }

            DeviceVendorID = deviceVendorId;
            // Example: a dword of 0x73BF1002 masks to 0x1002, which selects the ATi helper.
            VendorID = deviceVendorId & 0xffff;

            VGACardCount = cardCount;

            // With no VGA function found, Supported keeps its default false and no helper is
            // created.
            if(cardCount > 0)
            {
                if (VendorID == 0x10DE)
                {
                    Vendor = VGAVendor.nVidia;
                    m_VGAMgr = new NvidiaGPU();
                    m_VGAMgr.Initial(out dwStatus);                    
                }
                else if (VendorID == 0x1002)
                {
                    Vendor = VGAVendor.ATi;
                    m_atiVGAMgr = new AtiGPU();
                    m_atiVGAMgr.Initial(out dwStatus);                    
                }

                // dwStatus stays 0 for any other vendor ID, so an unrecognised card with cardCount
                // above zero is still unsupported.
                Supported = (dwStatus == 1) ? true : false;
            }
        }

        /// <summary>
        /// Appends at most one entry and never clears the caller's list, so repeated calls
        /// accumulate entries. The list must be non-null whenever a value is produced. Throws
        /// NotSupportedException when detection failed and IndexOutOfRangeException for an
        /// undefined enum value. Exceptions from the helpers or from Convert propagate unchanged
        /// through the rethrow.
        /// </summary>
        public virtual void GetData(VGA_CONTROL_TYPE setupControlType, ref List<TunningConfigData> pTunningConfigDatas)
        {
            TunningConfigData pDataMember = null;

            if (!Supported)
                throw new NotSupportedException();

            try
            {
                switch (setupControlType)
                {
                    case VGA_CONTROL_TYPE.GPUFrequency:
                        this.RetrieveGPUClockData(out pDataMember);
                        break;

                    case VGA_CONTROL_TYPE.MemoryFrequency:
                        this.RetrieveMemoryClockData(out pDataMember);
                        break;

                    case VGA_CONTROL_TYPE.GPUVoltage:
                        this.RetrieveGPUVoltageData(out pDataMember);
                        break;

                    case VGA_CONTROL_TYPE.Power:
                        this.RetrievePowerData(out pDataMember);
                        break;

                    default:
                        throw new IndexOutOfRangeException();
                }

                // A Retrieve method leaves null when the vendor lacks that control or the reported
                // range fails validation; the list is then left untouched.
                if (pDataMember != null)
                    pTunningConfigDatas.Add(pDataMember);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the caller's list without changing it. Only the first entry whose ApplicationId
        /// matches the requested type is applied, and a type with no matching entry does nothing.
        /// Voltage and power writes reach only the nVidia helper.
        /// </summary>
        public void SetData(VGA_CONTROL_TYPE type, ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
        {
            if (!Supported)
                throw new NotSupportedException();
            
            try
            {
                switch (type)
                {

                    case VGA_CONTROL_TYPE.GPUFrequency:
                        UpdateGPUClockData(ref pSaveTunningConfigDatas);
                        break;

                    case VGA_CONTROL_TYPE.MemoryFrequency:
                        UpdateMemoryClockData(ref pSaveTunningConfigDatas);
                        break;

                    case VGA_CONTROL_TYPE.GPUVoltage:
                        UpdateGPUVoltageData(ref pSaveTunningConfigDatas);
                        break;

                    case VGA_CONTROL_TYPE.Power:
                        UpdatePowerData(ref pSaveTunningConfigDatas);
                        break;

                    default:
                        throw new IndexOutOfRangeException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses PCI configuration mechanism #1: a dword written to port 0xCF8 selects bus, device,
        /// function and register, and port 0xCFC then returns that register. The scan covers buses
        /// 1 to 255, devices 0 to 15 and functions 0 to 7. It counts each function whose class code
        /// matches and returns register 0 of the first one. Both outputs are zeroed before the
        /// scan, so a throw leaves the caller with zeros.
        /// </summary>
        protected void RetrieveDeviceVendorId(out UInt32 pDeviceVendorId, out UInt32 pCardCount)
        {
            #region Local Variables

            UInt32 u32BusIdx;
            UInt32 u32Device;
            UInt32 u32Function;

            UInt32 u32Result = 0;
            // Bit 31 of the address dword enables the configuration cycle; without it the data
            // port read is not a configuration access.
            UInt32 PCI_Enable = 0x80000000;
            UInt32 u32ID = 0;
            UInt32 u32CardCount = 0;
            // Base class 0x03, subclass 0x00 and programming interface 0x00 packed into 24 bits:
            // the class code of a VGA-compatible display controller.
            const UInt32 u32VgaClassCode = 0x30000;
            UInt32 u32CardID = 0;
            #endregion


            pDeviceVendorId = 0;
            pCardCount = 0;

            try
            {
                for (u32BusIdx = 1; u32BusIdx < 0x100; u32BusIdx++)
                {
                    for (u32Device = 0; u32Device <= 0xF; u32Device++)    // Device
                    {
                        for (u32Function = 0; u32Function <= 0x7; u32Function++)   // Function
                        {
                            // Wrtie Address on PCI Configuration Address
                            u32Result = PCI_Enable;
                            // Bus goes to bits 23-16, device to bits 15-11 and function to bits
                            // 10-8. The offset 8 selects the register holding revision ID and
                            // class code. Example: bus 1, device 0, function 0 gives 0x80010008.
                            u32Result |= (u32BusIdx << 16) | (u32Device << 11) | (u32Function << 8) | 8;
                            Interop.gbtlib.NativeYccMethods.gb_outpd(0xCF8, u32Result);

                            // Read
                            u32ID = Interop.gbtlib.NativeYccMethods.gb_inpd(0xCFc);

                            // Drops the revision ID in the low byte, leaving the 24-bit class code
                            // to compare.
                            u32ID = u32ID >> 8;

                            if (u32ID == u32VgaClassCode)
                            {
                                // Turns register offset 8 back into 0, the vendor/device ID
                                // register of the same function; for example 0x80010008 becomes
                                // 0x80010000.
                                u32Result = u32Result - 8;

                                // Only the first VGA function's ID is read; later matches are
                                // counted but not read.
                                if (u32CardID == 0)
                                {
                                    // Write to IO
                                    Interop.gbtlib.NativeYccMethods.gb_outpd(0xCF8, u32Result);
                                    u32CardID = Interop.gbtlib.NativeYccMethods.gb_inpd(0xCFc);
                                }

                                u32CardCount++;
                            }
                        }
                    }
                }

                pCardCount = u32CardCount;
                pDeviceVendorId = u32CardID;
            }
            catch (Exception)
            {               
                throw;
            }
        }

        /// <summary>
        /// Asks the detected helper for the core clock's default, maximum, minimum and step, plus
        /// its current value. These are packed into one TunningConfigData with a single range, or
        /// null when the range check fails. For Vendor Unknown the locals stay 0, so the step is 0
        /// and the result is null.
        /// </summary>
        private void RetrieveGPUClockData(out TunningConfigData pTunningConfigData)
        {
            int outFrequencyDefault = 0;
            int outFrequencyMax = 0;
            int outFrequencyMin = 0;
            int outStepSize = 0;
            int outCurrentFrequency = 0;

            UInt32 minVal = 0;
            UInt32 incVal = 0;
            UInt32 maxVal = 0;

            try
            {
                pTunningConfigData = null;

                if (Vendor == VGAVendor.nVidia)
                {
                    m_VGAMgr.GetGPUClock_Info(out outFrequencyDefault, out outFrequencyMax, out outFrequencyMin, out outStepSize);
                    m_VGAMgr.GetCurrentCoreClock(out outCurrentFrequency);
                }
                else if (Vendor == VGAVendor.ATi)
                {
                    m_atiVGAMgr.GetGPUClock_Info(out outFrequencyDefault, out outFrequencyMax, out outFrequencyMin, out outStepSize);
                    m_atiVGAMgr.GetCurrentCoreClock(out outCurrentFrequency);
                }


                // Convert.ToUInt32 throws OverflowException on a negative int, so a negative value
                // from the helper surfaces as an exception rather than a null result.
                minVal = Convert.ToUInt32(outFrequencyMin);
                incVal = Convert.ToUInt32(outStepSize);
                maxVal = Convert.ToUInt32(outFrequencyMax);

                // Rejects a zero step or a maximum below the minimum. A minimum equal to the
                // maximum still passes. Example: min 300, step 5, max 1200 passes, while step 0
                // returns null.
                if (minVal < 0 || maxVal < minVal || incVal == 0)
                    return;

                pTunningConfigData = new TunningConfigData();

                pTunningConfigData.ValueRanges.Add(
                    new TunningValueRange()
                    {
                        BaseValue = minVal,
                        Increment = incVal,
                        MaximumValue = maxVal,
                        Precision = 1,
                    }
                );

                pTunningConfigData.CurrentValue = Convert.ToUInt32(outCurrentFrequency);
                pTunningConfigData.DefaultValue = Convert.ToUInt32(outFrequencyDefault);
                // UpdateGPUClockData looks for this id when the value comes back through SetData.
                pTunningConfigData.ApplicationId = APPID_VGA_CORE_FREQ;
                pTunningConfigData.Title = "Core Clock";
                pTunningConfigData.Type = TunningConfigDataType.OC_Graphic;
                pTunningConfigData.IsEditable = true;
            }
            catch (Exception)
            {                
                throw;
            }
        }

        /// <summary>
        /// Same query, validation and packing as the core clock, but for the memory clock and
        /// tagged with the memory clock id.
        /// </summary>
        private void RetrieveMemoryClockData(out TunningConfigData pTunningConfigData)
        {
            int outFrequencyDefault = 0;
            int outFrequencyMax = 0;
            int outFrequencyMin = 0;
            int outStepSize = 0;
            int outCurrentFrequency = 0;
                             
            UInt32 minVal = 0;
            UInt32 incVal = 0;
            UInt32 maxVal = 0;

            try
            {
                pTunningConfigData = null;

                if (Vendor == VGAVendor.nVidia)
                {
                    m_VGAMgr.GetMemoryClock_Info(out outFrequencyDefault, out outFrequencyMax, out outFrequencyMin, out outStepSize);
                    m_VGAMgr.GetCurrentMemoryClock(out outCurrentFrequency);
                }
                else if (Vendor == VGAVendor.ATi)
                {
                    m_atiVGAMgr.GetMemoryClock_Info(out outFrequencyDefault, out outFrequencyMax, out outFrequencyMin, out outStepSize);
                    m_atiVGAMgr.GetCurrentMemoryClock(out outCurrentFrequency);
                }


                minVal = Convert.ToUInt32(outFrequencyMin);
                incVal = Convert.ToUInt32(outStepSize);
                maxVal = Convert.ToUInt32(outFrequencyMax);

                if (minVal < 0 || maxVal < minVal || incVal == 0)
                    return;

                pTunningConfigData = new TunningConfigData();
                
                pTunningConfigData.ValueRanges.Add(
                    new TunningValueRange()
                    {
                        BaseValue = minVal,
                        Increment = incVal,
                        MaximumValue = maxVal,
                        Precision = 1,
                    }
                );

                pTunningConfigData.CurrentValue = Convert.ToUInt32(outCurrentFrequency);
                pTunningConfigData.DefaultValue = Convert.ToUInt32(outFrequencyDefault);
                pTunningConfigData.ApplicationId = APPID_VGA_MEMORY_FREQ;
                pTunningConfigData.Title = "Memory Clock";
                pTunningConfigData.Type = TunningConfigDataType.OC_Graphic;
                pTunningConfigData.IsEditable = true;
            }
            catch (Exception)
            {                
                throw;
            }
        }

        /// <summary>
        /// Queries only the nVidia helper; for ATi the result stays null and GetData adds nothing.
        /// The outFrequency locals hold voltage figures here and go through the same validation and
        /// conversion as the clocks.
        /// </summary>
        private void RetrieveGPUVoltageData(out TunningConfigData pTunningConfigData)
        {
            int outFrequencyDefault = 0;
            int outFrequencyMax = 0;
            int outFrequencyMin = 0;
            int outStepSize = 0;
            int outCurrentFrequency = 0;

            UInt32 minVal = 0;
            UInt32 incVal = 0;
            UInt32 maxVal = 0;

            try
            {
                pTunningConfigData = null;

                if (Vendor == VGAVendor.nVidia)
                {
                    m_VGAMgr.GetCoreVoltage_Info(out outFrequencyDefault, out outFrequencyMax, out outFrequencyMin, out outStepSize);
                    m_VGAMgr.GetCurrentCoreVoltage(out outCurrentFrequency);

                    minVal = Convert.ToUInt32(outFrequencyMin);
                    incVal = Convert.ToUInt32(outStepSize);
                    maxVal = Convert.ToUInt32(outFrequencyMax);

                    if (minVal < 0 || maxVal < minVal || incVal == 0)
                        return;

                    pTunningConfigData = new TunningConfigData();

                    pTunningConfigData.ValueRanges.Add(
                        new TunningValueRange()
                        {
                            BaseValue = minVal,
                            Increment = incVal,
                            MaximumValue = maxVal,
                            Precision = 1,
                        }
                    );

                    pTunningConfigData.CurrentValue = Convert.ToUInt32(outCurrentFrequency);
                    pTunningConfigData.DefaultValue = Convert.ToUInt32(outFrequencyDefault);
                    pTunningConfigData.ApplicationId = APPID_VGA_CORE_VOLTAGE;
                    pTunningConfigData.Title = "Core Voltage";
                    pTunningConfigData.Type = TunningConfigDataType.OC_Graphic;
                    pTunningConfigData.IsEditable = true;

                }
            }
            catch (Exception)
            {                
                throw;
            }
        }

        /// <summary>
        /// Works like the voltage query: nVidia only, null for ATi, same validation. The
        /// outFrequency locals hold power figures here.
        /// </summary>
        private void RetrievePowerData(out TunningConfigData pTunningConfigData)
        {
            int outFrequencyDefault = 0;
            int outFrequencyMax = 0;
            int outFrequencyMin = 0;
            int outStepSize = 0;
            int outCurrentFrequency = 0;

            UInt32 minVal = 0;
            UInt32 incVal = 0;
            UInt32 maxVal = 0;

            try
            {
                pTunningConfigData = null;

                if (Vendor == VGAVendor.nVidia)
                {
                    m_VGAMgr.GetPower_Info(out outFrequencyDefault, out outFrequencyMax, out outFrequencyMin, out outStepSize);
                    m_VGAMgr.GetCurrentPower(out outCurrentFrequency);

                    minVal = Convert.ToUInt32(outFrequencyMin);
                    incVal = Convert.ToUInt32(outStepSize);
                    maxVal = Convert.ToUInt32(outFrequencyMax);

                    if (minVal < 0 || maxVal < minVal || incVal == 0)
                        return;

                    pTunningConfigData = new TunningConfigData();

                    pTunningConfigData.ValueRanges.Add(
                        new TunningValueRange()
                        {
                            BaseValue = minVal,
                            Increment = incVal,
                            MaximumValue = maxVal,
                            Precision = 1,
                        }
                    );

                    pTunningConfigData.CurrentValue = Convert.ToUInt32(outCurrentFrequency);
                    pTunningConfigData.DefaultValue = Convert.ToUInt32(outFrequencyDefault);
                    pTunningConfigData.ApplicationId = APPID_VGA_POWER;
                    pTunningConfigData.Title = "Power";
                    pTunningConfigData.Type = TunningConfigDataType.OC_Graphic;
                    pTunningConfigData.IsEditable = true;

                }                
            }
            catch (Exception)
            {              
                throw;
            }
        }

        /// <summary>
        /// Applies the first entry tagged with the core clock id, converting its CurrentValue to
        /// int for the helper. The break makes later entries with the same id have no effect.
        /// </summary>
        private void UpdateGPUClockData(ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
        {
            int newValue;

            foreach (SaveTunningConfigData d in pSaveTunningConfigDatas)
            {
                if (d.ApplicationId == APPID_VGA_CORE_FREQ)
                {
                    newValue = Convert.ToInt32(d.CurrentValue);

                    if (Vendor == VGAVendor.nVidia)
                    {
                        m_VGAMgr.SetNewCoreClock(newValue);
                    }
                    else if (Vendor == VGAVendor.ATi)
                    {
                        m_atiVGAMgr.SetNewCoreClock(newValue);
                    }                                        
                    break;
                }
            }            
        }

        /// <summary>
        /// Same lookup as the core clock update, keyed on the memory clock id.
        /// </summary>
        private void UpdateMemoryClockData(ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
        {
            int newValue;
            foreach (SaveTunningConfigData d in pSaveTunningConfigDatas)
            {
                if (d.ApplicationId == APPID_VGA_MEMORY_FREQ)
                {
                    newValue = Convert.ToInt32(d.CurrentValue);

                    if (Vendor == VGAVendor.nVidia)
                    {
                        m_VGAMgr.SetNewMemoryClock(newValue);
                    }
                    else if (Vendor == VGAVendor.ATi)
                    {
                        m_atiVGAMgr.SetNewMemoryClock(newValue);
                    }               
                    break;
                }
            }            
        }

        /// <summary>
        /// Matches the voltage id but forwards it only on nVidia; on ATi the matching entry is
        /// consumed with no effect.
        /// </summary>
        private void UpdateGPUVoltageData(ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
        {
            int newValue;
            foreach (SaveTunningConfigData d in pSaveTunningConfigDatas)
            {
                if (d.ApplicationId == APPID_VGA_CORE_VOLTAGE)
                {
                    newValue = Convert.ToInt32(d.CurrentValue);

                    if (Vendor == VGAVendor.nVidia)
                    {
                        m_VGAMgr.SetNewCoreVoltage(newValue);
                    }                    
                    break;
                }
            }
        }

        /// <summary>
        /// Mirrors the voltage update: only the nVidia helper receives the power value.
        /// </summary>
        private void UpdatePowerData(ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
        {
            int newValue;
            foreach (SaveTunningConfigData d in pSaveTunningConfigDatas)
            {
                if (d.ApplicationId == APPID_VGA_POWER)
                {
                    newValue = Convert.ToInt32(d.CurrentValue);

                    if (Vendor == VGAVendor.nVidia)
                    {
                        m_VGAMgr.SetNewPower(newValue);
                    }                    
                    break;
                }
            }
        }     
    }
}
