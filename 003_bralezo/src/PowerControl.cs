/*
 * Reads power-delivery tunables from the EasyVoltageComWrapper device list and writes edited
 * values back to it. Each retrieval asks the wrapper for the full device list and keeps only
 * descriptions whose ApplicationId is in one category's ID set. Each kept description becomes a
 * TunningConfigData through RetrieveConfiguration, which fetches the title through the overridable
 * RetrieveDeviceDescriptionTitle. Writing goes through UpdateSettingData, which reads the device
 * list again so each edited entry is sent with its current position in that list. VoltageControl
 * creates the wrapper on first use and serves voltage IDs only; PowerControl creates it in its
 * constructor and adds frequency and phase categories with its own voltage ID set.
 */
using System;
using System.Collections.Generic;
using ezflib;
using bralezo.DataStructure;

namespace bralezo
{
    /// <summary>
    /// Base voltage reader. Its public methods create m_EasyVoltageMgr when it is null, and they
    /// throw NotSupportedException when the wrapper reports Supported as false, before touching the
    /// caller's list.
    /// </summary>
    public class VoltageControl
    {
        // Voltage ID for RetrieveVoltageData method
        private const byte APPID_CPU_VCORE = 5;
        private const byte APPID_DYNAMIC_VCORE = 6;
        private const byte APPID_CPU_VTT = 7;
        private const byte APPID_CPU_PLL = 8;
        private const byte APPID_SYSTEM_AGENT = 9;

        private const byte APPID_GFX_CORE = 10;
        private const byte APPID_GFX_DVID = 11;

        private const byte APPID_PCH_CORE = 12;
        private const byte APPID_PCH_15V = 13;

        private const byte APPID_DATA_TX_REF_AB = 14;
        private const byte APPID_DRAM_VOLTAGE_AB = 15;
        private const byte APPID_DRAM_TERM_AB = 16;
        private const byte APPID_DATA_REF_AB = 17;
        private const byte APPID_ADDR_REF_AB = 18;

        private const byte APPID_DATA_TX_REF_CD = 19;
        private const byte APPID_DRAM_VOLTAGE_CD = 20;
        private const byte APPID_DRAM_TERM_CD = 21;
        private const byte APPID_DATA_REF_CD = 22;
        private const byte APPID_ADDR_REF_CD = 23;

        /// <summary>
        /// APPID_VCCIN sits outside the 5 to 23 block but belongs to the same voltage set that this
        /// class's RetrieveVoltageData keeps.
        /// </summary>
        private const byte APPID_VCCIN = 93;

        /// <summary>
        /// Shared by every method. The public entry points here, or the PowerControl constructor,
        /// must set it before the protected helpers run, because the helpers use it without a null
        /// check.
        /// </summary>
        protected EasyVoltageComWrapper m_EasyVoltageMgr;

        /// <summary>
        /// Selects which of the two core-voltage entries GetData locks. With 1, the APPID_CPU_VCORE
        /// entry is made read-only; with any other value, including the default 2, the
        /// APPID_DYNAMIC_VCORE entry is.
        /// </summary>
        protected int m_iVCoreDVIDMode = 2; // 1:Fixed, 2:DVID

        public VoltageControl()
        {
        }

        /// <summary>
        /// Appends voltage entries to the caller's list without clearing it first, so entries
        /// already in the list stay and are also visited by the editability pass below.
        /// </summary>
        public virtual void GetData(POWER_CONTROL_TYPE powerControlType, ref List<TunningConfigData> pTunningConfigDatas)
        {
            if (m_EasyVoltageMgr == null)
                m_EasyVoltageMgr = new EasyVoltageComWrapper();

            if (!m_EasyVoltageMgr.Supported)
                throw new System.NotSupportedException();

            try
            {
                switch (powerControlType)
                {
                    case POWER_CONTROL_TYPE.Voltage:
                        RetrieveVoltageData(ref pTunningConfigDatas);

                        // Entries keep the IsEditable taken from bShowOnly unless one of the two
                        // core IDs is locked here. For example, with the default mode 2, an entry
                        // with ApplicationId 6 becomes read-only while ID 5 keeps its device-given
                        // flag.
                        foreach (TunningConfigData element in pTunningConfigDatas)
                        {
                            switch (element.ApplicationId)
                            {
                                case APPID_CPU_VCORE:
                                    if (m_iVCoreDVIDMode == 1) element.IsEditable = false;  // Fixed
                                    break;

                                case APPID_DYNAMIC_VCORE:
                                    if (m_iVCoreDVIDMode != 1) element.IsEditable = false;    // DVID
                                    break;
                            }
                        }
                        break;

                    // Only the voltage category is served at this level; PowerControl overrides
                    // GetData to handle the other two.
                    case POWER_CONTROL_TYPE.Frequency:
                    case POWER_CONTROL_TYPE.Phase:
                        throw new System.NotImplementedException();

                    // Any value outside the three enum members ends here.
                    default:
                        throw new System.IndexOutOfRangeException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the caller's edited voltage values to the device; only the voltage type is
        /// accepted here, and the list itself is not changed.
        /// </summary>
        public virtual void SetData(POWER_CONTROL_TYPE powerControlType, ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
        {
            if (m_EasyVoltageMgr == null)
                m_EasyVoltageMgr = new EasyVoltageComWrapper();

            if (!m_EasyVoltageMgr.Supported)
                throw new System.NotSupportedException();

            try
            {
                switch (powerControlType)
                {
                    case POWER_CONTROL_TYPE.Voltage:
                        UpdateSettingData(ref pSaveTunningConfigDatas);
                        break;

                    case POWER_CONTROL_TYPE.Frequency:
                    case POWER_CONTROL_TYPE.Phase:
                        throw new System.NotImplementedException();

                    default:
                        throw new System.IndexOutOfRangeException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Raises the APPID_DRAM_VOLTAGE_AB entry to at least 160000 in the caller's list only.
        /// Nothing is sent to the device, so SetData must follow for the new value to take effect.
        /// </summary>
        public void AdjustMemoryVoltageTo16V(ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
        {
            if (m_EasyVoltageMgr == null)
                m_EasyVoltageMgr = new EasyVoltageComWrapper();

            if (!m_EasyVoltageMgr.Supported)
                throw new System.NotSupportedException();

            // An empty list, or one whose first entry is not OC_Voltage, is left untouched. Only
            // the first entry's Type is checked, so a mixed list passes if it starts with a
            // voltage entry.
            if (pSaveTunningConfigDatas.Count == 0)
                return;

            if (pSaveTunningConfigDatas[0].Type != TunningConfigDataType.OC_Voltage)
                return;

            foreach (SaveTunningConfigData element in pSaveTunningConfigDatas)
            {
                // Only the first matching entry is handled, whichever branch runs: 135000 becomes
                // 160000, while 165000 stays. IsEditable is not checked, so a locked entry is
                // raised too, and UpdateSettingData then skips it.
                if (element.ApplicationId == APPID_DRAM_VOLTAGE_AB)
                {
                    if (element.CurrentValue >= 160000)
                        break;
                    else
                        element.CurrentValue = 160000;
                    break;
                }
            }
        }

        //
        // Retrievement of PowerControl related settings
        //

        protected virtual void RetrieveConfiguration(ref EasyVoltageDeviceDescription deviceDescription, ref TunningConfigData pTunningConfigData)
        {
            // Fills one TunningConfigData from a device description. The title comes from the
            // virtual RetrieveDeviceDescriptionTitle, so a subclass can change how titles are
            // fetched.
            string title = string.Empty;

            pTunningConfigData.ApplicationId = deviceDescription.Attribute.ApplicationId;
            RetrieveDeviceDescriptionTitle(deviceDescription.Attribute.ApplicationId, out title);
            pTunningConfigData.Title = title;
            // The hint is built from the fetched title, so it must follow the title assignment.
            pTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", pTunningConfigData.Title);

            // SpecialString and Unit are copied only when the attribute flags mark them as
            // attached; otherwise they keep whatever a new TunningConfigData holds.
            if (deviceDescription.Attribute.bOptionStringAttached)
                pTunningConfigData.SpecialString = deviceDescription.SpecialString;

            if (deviceDescription.Attribute.bUnitStringAttached)
                pTunningConfigData.Unit = deviceDescription.UnitString;

            // Each device range is converted field by field to UInt32. A value outside the UInt32
            // range makes Convert throw OverflowException, which ends the whole retrieval.
            foreach (EasyValueRange element in deviceDescription.ValueRanges)
            {
                TunningValueRange item = new TunningValueRange();

                item.BaseValue = Convert.ToUInt32(element.BaseValue);
                item.Increment = Convert.ToUInt32(element.Increment);
                item.MaximumValue = Convert.ToUInt32(element.MaximumValue);
                item.Precision = Convert.ToUInt32(element.Precision);

                pTunningConfigData.ValueRanges.Add(item);
            }

            // bShowOnly is nagation logic
            pTunningConfigData.IsEditable = (deviceDescription.Attribute.bShowOnly == false ? true : false);
            // Current and default values go through the same UInt32 conversion as the ranges.
            pTunningConfigData.CurrentValue = Convert.ToUInt32(deviceDescription.CurrentValue);
            pTunningConfigData.DefaultValue = Convert.ToUInt32(deviceDescription.DefaultValue);

            // ActiveValue starts as a copy of the device's current value at read time.
            pTunningConfigData.ActiveValue = pTunningConfigData.CurrentValue;
        }

        /// <summary>
        /// Builds one EasyCurrentValue for each editable saved entry whose ApplicationId matches a
        /// device, using that device's index in a freshly read list. All of them are then sent in a
        /// single SetCurrentValue call.
        /// </summary>
        protected virtual void UpdateSettingData(ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
        {
            List<EasyVoltageDeviceDescription> pDeviceDescriptions = new List<EasyVoltageDeviceDescription>();
            List<EasyCurrentValue> pCurrentValues = new List<EasyCurrentValue>();

            try
            {
                // The list is read again here instead of reusing the one from retrieval, so
                // DeviceIndex follows the order the wrapper reports now.
                m_EasyVoltageMgr.GetCurrentValue(ref pDeviceDescriptions);

                for (int index = 0; index < pDeviceDescriptions.Count; index++)
                {
                    EasyVoltageDeviceDescription description = pDeviceDescriptions[index];

                    foreach (SaveTunningConfigData element in pSaveTunningConfigDatas)
                    {
                        // Matching uses ApplicationId only, so the control type the caller passed
                        // does not filter which entries are written, and read-only entries are
                        // skipped. Duplicate IDs in the saved list each produce a value for the
                        // same device index. For example, devices [5, 15, 6] and a saved editable
                        // entry {15, 150000} give one value with DeviceIndex 1 and CurrentValue
                        // 150000.
                        if ((element.ApplicationId == description.Attribute.ApplicationId) && element.IsEditable)
                        {
                            EasyCurrentValue value = new EasyCurrentValue();
                            value.DeviceIndex = (ulong)index;
                            value.CurrentValue = (ulong)element.CurrentValue;

                            pCurrentValues.Add(value);
                        }
                    }
                }

                // When nothing matched, the wrapper is not called at all.
                if (pCurrentValues.Count == 0)
                    return;

                m_EasyVoltageMgr.SetCurrentValue(pCurrentValues);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Resolves the display title for an ApplicationId through the wrapper, widening the byte
        /// ID to ulong.
        /// </summary>
        protected virtual void RetrieveDeviceDescriptionTitle(byte applicationId, out string pVal)
        {
            try
            {
                m_EasyVoltageMgr.GetTitle((ulong)applicationId, out pVal);
            }
            catch (Exception)
            {
                throw;
            }
        }

        //
        // Retrieve setting for Voltage
        //

        private void RetrieveVoltageData(ref List<TunningConfigData> pTunningConfigDatas)
        {
            // Keeps only the 20 voltage IDs declared above and appends them in the order the
            // wrapper lists devices; other IDs are ignored. Because this method is private,
            // PowerControl's calls go to its own RetrieveVoltageData, which uses a different ID
            // set.
            try
            {
                List<EasyVoltageDeviceDescription> pDeviceDescriptions = new List<EasyVoltageDeviceDescription>();
                m_EasyVoltageMgr.GetCurrentValue(ref pDeviceDescriptions);

                foreach(EasyVoltageDeviceDescription element in pDeviceDescriptions)
                {
                    EasyVoltageDeviceDescription deviceDescription = element;
                    TunningConfigData pTunningConfigData = new TunningConfigData();

                    switch (element.Attribute.ApplicationId)
                    {
                        case APPID_CPU_VCORE:
                        case APPID_DYNAMIC_VCORE:
                        case APPID_CPU_VTT:
                        case APPID_CPU_PLL:
                        case APPID_SYSTEM_AGENT:
                        case APPID_GFX_CORE:
                        case APPID_GFX_DVID:
                        case APPID_PCH_CORE:
                        case APPID_PCH_15V:

                        case APPID_DATA_TX_REF_AB:
                        case APPID_DRAM_VOLTAGE_AB:
                        case APPID_DRAM_TERM_AB:
                        case APPID_DATA_REF_AB:
                        case APPID_ADDR_REF_AB:

                        case APPID_DATA_TX_REF_CD:
                        case APPID_DRAM_VOLTAGE_CD:
                        case APPID_DRAM_TERM_CD:
                        case APPID_DATA_REF_CD:
                        case APPID_ADDR_REF_CD:

                        case APPID_VCCIN:
                            // No Type is assigned here, unlike the frequency and phase entries in
                            // PowerControl, so it stays as a new TunningConfigData sets it.
                            RetrieveConfiguration(ref deviceDescription, ref pTunningConfigData);

                            pTunningConfigDatas.Add(pTunningConfigData);
                            
                            break;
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
    /// Adds frequency and phase categories to the base and replaces its voltage ID set. Its GetData
    /// and SetData do not create the wrapper on first use; they rely on the constructor. They also
    /// skip the base's core-voltage editability pass.
    /// </summary>
    public class PowerControl : VoltageControl
    {
        // Frequency ID for RetrieveFrequencyData method
        private const byte APPID_CPU_PWM_FREQUENCY = 38;
        /// <summary>
        /// These frequency IDs, like the phase and voltage IDs below, share no value with each
        /// other or with the base's voltage IDs, so a device lands in at most one category.
        /// </summary>
        private const byte APPID_VTT_PWM_FREQUENCY = 59;
        private const byte APPID_IMC_PWM_FREQUENCY = 58;
        private const byte APPID_DDR1_PWM_FREQUENCY = 60;
        private const byte APPID_DDR2_PWM_FREQUENCY = 61;
        private const byte APPID_GFX_PWM_FREQUENCY = 80;

        // Phase ID for RetrievePhaseData method
        private const byte APPID_CPU_PHASE_CONTROL = 45;
        private const byte APPID_CPU_OVERCURRENT_PROTECTION = 34;
        private const byte APPID_IMC_OVERCURRENT_PROTECTION = 35;
        private const byte APPID_VTT_OVERCURRENT_PROTECTION = 57;
        private const byte APPID_DDR_AB_OVERCURRENT_PROTECTION = 36;
        private const byte APPID_DDR_CD_OVERCURRENT_PROTECTION = 37;
        private const byte APPID_GFX_OVERCURRENT_PROTECTION = 79;

        private const byte APPID_CPU_PWM_THERMAL_PROTECTION = 62;
        private const byte APPID_IMC_PWM_THERMAL_PROTECTION = 187;
        private const byte APPID_VTT_PWM_THERMAL_PROTECTION = 63;
        private const byte APPID_DDR2_PWM_THERMAL_PROTECTION = 64;

        private const byte APPID_GFX_PWM_THERMAL_PROTECTION = 82;

        // Voltage ID for RetrieveVoltageData method
        private const byte APPID_VOLTAGE_VCORE_TURBO_VOLTAGE_RESPONSE = 65;      // VCORE TURBO Voltage response
        private const byte APPID_VOLTAGE_VSA_TURBO_VOLTAGE_RESPONSE = 66;        // VSA TURBO Voltage response
        private const byte APPID_VOLTAGE_VTT_TURBO_VOLTAGE_RESPONSE = 67;        // VTT TURBO Voltage response
        private const byte APPID_VOLTAGE_VDD1_TURBO_VOLTAGE_RESPONSE = 68;       // VDD1 TURBO Voltage response
        private const byte APPID_VOLTAGE_VDD2_TURBO_VOLTAGE_RESPONSE = 69;       // VDD2 TURBO Voltage response

        private const byte APPID_VOLTAGE_GFX_TURBO_VOLTAGE_RESPONSE = 81;

        private const byte APPID_VOLTAGE_LOADLINE_CPU = 27;
        private const byte APPID_VOLTAGE_LOADLINE_IMC = 28;
        private const byte APPID_VOLTAGE_LOADLINE_DDR_AB = 52;
        private const byte APPID_VOLTAGE_LOADLINE_DDR_CD = 53;
        private const byte APPID_VOLTAGE_LOADLINE_VTT = 54;

        private const byte APPID_VOLTAGE_LOADLINE_GFX = 77;

        private const byte APPID_VOLTAGE_OVERPROTECTION_CPU = 29;
        private const byte APPID_VOLTAGE_OVERPROTECTION_IMC = 30;
        private const byte APPID_VOLTAGE_OVERPROTECTION_DDR_AB = 31;
        private const byte APPID_VOLTAGE_OVERPROTECTION_DDR_CD = 32;
        private const byte APPID_VOLTAGE_OVERPROTECTION_VTT = 33;

        private const byte APPID_VOLTAGE_OVERPROTECTION_GFX = 78;


        /// <summary>
        /// Creating the wrapper here lets the overridden GetData, SetData and IsSupport use
        /// m_EasyVoltageMgr without a null check. The base constructor runs first and leaves the
        /// field null, so the check always passes on a new object.
        /// </summary>
        public PowerControl()
        {
            try
            {
                if (m_EasyVoltageMgr == null)
                    m_EasyVoltageMgr = new EasyVoltageComWrapper();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true when any of the three categories yields at least one entry. It asks the
        /// wrapper for the device list three times, does not check Supported itself, and turns any
        /// exception into false instead of passing it on.
        /// </summary>
        public bool IsSupport()
        {
            bool bSupport = false;
            List<TunningConfigData> frequencyDatas = new List<TunningConfigData>();
            List<TunningConfigData> phaseDatas = new List<TunningConfigData>();
            List<TunningConfigData> voltageDatas = new List<TunningConfigData>();

            try
            {
                RetrieveFrequencyData(ref frequencyDatas);
                RetrievePhaseData(ref phaseDatas);
                RetrieveVoltageData(ref voltageDatas);

                // For example, a board reporting only ID 38 gives one frequency entry, so the
                // result is true.
                if ((frequencyDatas.Count > 0) || (phaseDatas.Count > 0) || (voltageDatas.Count > 0))
                {
                    bSupport = true;
                }
            }
            catch (Exception)
            {
                // Don't thoow and end this method by return false. 
                bSupport = false;
            }
            finally
            {
                if (frequencyDatas.Count > 0) frequencyDatas.Clear();
                if (phaseDatas.Count > 0) phaseDatas.Clear();
                if (voltageDatas.Count > 0) voltageDatas.Clear();
            }

            return bSupport;
        }

        /// <summary>
        /// Sends each category to this class's own retrieval. Voltage here means the
        /// turbo-response, load-line and over-protection IDs, not the base's 20 IDs, and no
        /// core-voltage entry is locked.
        /// </summary>
        public override void GetData(POWER_CONTROL_TYPE powerControlType, ref List<TunningConfigData> pTunningConfigDatas)
        {
            if (!m_EasyVoltageMgr.Supported)
                throw new System.NotSupportedException();

            try
            {
                switch (powerControlType)
                {
                    case POWER_CONTROL_TYPE.Frequency:
                        RetrieveFrequencyData(ref pTunningConfigDatas);
                        break;

                    case POWER_CONTROL_TYPE.Phase:
                        RetrievePhaseData(ref pTunningConfigDatas);
                        break;

                    case POWER_CONTROL_TYPE.Voltage:
                        RetrieveVoltageData(ref pTunningConfigDatas);
                        break;

                    // Any value outside the three enum members ends here.
                    default:
                        throw new System.IndexOutOfRangeException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// All three categories share one write path, because UpdateSettingData matches saved
        /// entries by ApplicationId whatever their category.
        /// </summary>
        public override void SetData(POWER_CONTROL_TYPE powerControlType, ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
        {
            if (!m_EasyVoltageMgr.Supported)
                throw new System.NotSupportedException();

            try
            {
                switch (powerControlType)
                {
                    case POWER_CONTROL_TYPE.Frequency:
                    case POWER_CONTROL_TYPE.Phase:
                    case POWER_CONTROL_TYPE.Voltage:
                        UpdateSettingData(ref pSaveTunningConfigDatas);
                        break;

                    default:
                        throw new System.IndexOutOfRangeException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        //
        // Retrievement of PowerControl related settings
        //

        protected override void RetrieveDeviceDescriptionTitle(byte applicationId, out string pVal)
        {
            // Same lookup as the base version without the try block; exceptions from GetTitle
            // reach the caller unchanged either way.
            m_EasyVoltageMgr.GetTitle((ulong)applicationId, out pVal);
        }

        //
        // Retrieve setting for Raw PWM Frequency (Vcore PWM, VDD PWM, VTT PWM, Raw IMC PWM)
        //

        private void RetrieveFrequencyData(ref List<TunningConfigData> pTunningConfigDatas)
        {
            // Keeps the six PWM frequency IDs and tags each entry PP_Frequency.
            try
            {
                List<EasyVoltageDeviceDescription> pDeviceDescriptions = new List<EasyVoltageDeviceDescription>();
                m_EasyVoltageMgr.GetCurrentValue(ref pDeviceDescriptions);

                foreach (EasyVoltageDeviceDescription element in pDeviceDescriptions)
                {
                    EasyVoltageDeviceDescription deviceDescription = element;
                    TunningConfigData pTunningConfigData = new TunningConfigData();

                    switch (element.Attribute.ApplicationId)
                    {
                        case APPID_CPU_PWM_FREQUENCY:
                        case APPID_IMC_PWM_FREQUENCY:
                        case APPID_VTT_PWM_FREQUENCY:
                        case APPID_DDR1_PWM_FREQUENCY:
                        case APPID_DDR2_PWM_FREQUENCY:

                        case APPID_GFX_PWM_FREQUENCY:
                            RetrieveConfiguration(ref deviceDescription, ref pTunningConfigData);
                            // Type is set after RetrieveConfiguration, which does not assign it.
                            pTunningConfigData.Type = TunningConfigDataType.PP_Frequency;
                            pTunningConfigDatas.Add(pTunningConfigData);
                            break;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        //
        // Retrieve setting for Phase Control 
        //

        private void RetrievePhaseData(ref List<TunningConfigData> pTunningConfigDatas)
        {
            // Keeps the phase-control, over-current and thermal-protection IDs and tags each entry
            // PP_Phase.
            try
            {
                List<EasyVoltageDeviceDescription> pDeviceDescriptions = new List<EasyVoltageDeviceDescription>();
                m_EasyVoltageMgr.GetCurrentValue(ref pDeviceDescriptions);

                foreach (EasyVoltageDeviceDescription element in pDeviceDescriptions)
                {
                    EasyVoltageDeviceDescription deviceDescription = element;
                    TunningConfigData pTunningConfigData = new TunningConfigData();

                    switch (element.Attribute.ApplicationId)
                    {
                        case APPID_CPU_PHASE_CONTROL:

                        case APPID_CPU_OVERCURRENT_PROTECTION:
                        case APPID_IMC_OVERCURRENT_PROTECTION:
                        case APPID_VTT_OVERCURRENT_PROTECTION:
                        case APPID_DDR_AB_OVERCURRENT_PROTECTION:
                        case APPID_DDR_CD_OVERCURRENT_PROTECTION:

                        case APPID_GFX_OVERCURRENT_PROTECTION:

                        case APPID_CPU_PWM_THERMAL_PROTECTION:
                        case APPID_IMC_PWM_THERMAL_PROTECTION:
                        case APPID_VTT_PWM_THERMAL_PROTECTION:
                        case APPID_DDR2_PWM_THERMAL_PROTECTION:

                        case APPID_GFX_PWM_THERMAL_PROTECTION:
                            RetrieveConfiguration(ref deviceDescription, ref pTunningConfigData);
                            pTunningConfigData.Type = TunningConfigDataType.PP_Phase;
                            pTunningConfigDatas.Add(pTunningConfigData);
                            break;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        //
        // Retrieve setting for Voltage
        //

        private void RetrieveVoltageData(ref List<TunningConfigData> pTunningConfigDatas)
        {
            // Keeps the turbo-response, load-line and over-protection IDs. Both case groups do the
            // same work and, unlike frequency and phase, leave Type unset.
            try
            {
                List<EasyVoltageDeviceDescription> pDeviceDescriptions = new List<EasyVoltageDeviceDescription>();
                m_EasyVoltageMgr.GetCurrentValue(ref pDeviceDescriptions);

                foreach (EasyVoltageDeviceDescription element in pDeviceDescriptions)
                {
                    EasyVoltageDeviceDescription deviceDescription = element;
                    TunningConfigData pTunningConfigData = new TunningConfigData();

                    switch (element.Attribute.ApplicationId)
                    {
                        case APPID_VOLTAGE_VCORE_TURBO_VOLTAGE_RESPONSE:
                        case APPID_VOLTAGE_VSA_TURBO_VOLTAGE_RESPONSE:
                        case APPID_VOLTAGE_VTT_TURBO_VOLTAGE_RESPONSE:
                        case APPID_VOLTAGE_VDD1_TURBO_VOLTAGE_RESPONSE:
                        case APPID_VOLTAGE_VDD2_TURBO_VOLTAGE_RESPONSE:

                        case APPID_VOLTAGE_GFX_TURBO_VOLTAGE_RESPONSE:
                            RetrieveConfiguration(ref deviceDescription, ref pTunningConfigData);
                            pTunningConfigDatas.Add(pTunningConfigData);
                            break;

                        case APPID_VOLTAGE_LOADLINE_CPU:
                        case APPID_VOLTAGE_LOADLINE_IMC:
                        case APPID_VOLTAGE_LOADLINE_DDR_AB:
                        case APPID_VOLTAGE_LOADLINE_DDR_CD:
                        case APPID_VOLTAGE_LOADLINE_VTT:

                        case APPID_VOLTAGE_LOADLINE_GFX:

                        case APPID_VOLTAGE_OVERPROTECTION_CPU:
                        case APPID_VOLTAGE_OVERPROTECTION_IMC:
                        case APPID_VOLTAGE_OVERPROTECTION_DDR_AB:
                        case APPID_VOLTAGE_OVERPROTECTION_DDR_CD:
                        case APPID_VOLTAGE_OVERPROTECTION_VTT:

                        case APPID_VOLTAGE_OVERPROTECTION_GFX:
                            RetrieveConfiguration(ref deviceDescription, ref pTunningConfigData);
                            pTunningConfigDatas.Add(pTunningConfigData);
                            break;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
