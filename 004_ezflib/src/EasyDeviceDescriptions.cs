namespace ezflib
{
    using System.Collections.Generic;

    /// <summary>
    /// One title of a language file.
    /// </summary>
    public class DeviceString
    {
        public int Index { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// One range of values a setup or voltage item accepts.
    /// </summary>
    public class EasyValueRange : EasyVoltageSetting
    {
    }

    /// <summary>
    /// A new current value for the item at DeviceIndex of a table.
    /// </summary>
    public class EasyCurrentValue
    {
        public ulong DeviceIndex { get; set; }
        public ulong CurrentValue { get; set; }
    }

    /// <summary>
    /// One item of the $EZSETUP table.
    /// </summary>
    public class EasySetupDeviceDescription
    {
        public EASY_SETUP_DEVICE_ATTRIBUTE Attribute;
        public ulong StringTokenId { get; set; }
        public ulong DefaultValue { get; set; }
        public ulong CurrentValue { get; set; }
        public ulong DeviceSettingCount { get; set; }
        public string SpecialString { get; set; }
        public string UnitString { get; set; }
        public List<EasyValueRange> ValueRanges { get; private set; }

        public EasySetupDeviceDescription()
        {
            SpecialString = string.Empty;
            UnitString = string.Empty;
            ValueRanges = new List<EasyValueRange>();
        }
    }

    public struct EASY_HEALTH_DEVICE_ATTRIBUTE
    {
        public byte ApplicationId;
        public byte Classification;
    }

    /// <summary>
    /// One record of the $HEALTH$ table.
    /// </summary>
    public class EasyHealthDeviceDescription
    {
        public EASY_HEALTH_DEVICE_ATTRIBUTE Attribute;
        public ulong DeviceName { get; set; }
        public ushort DeviceUUID { get; set; }
        public uint DefaultValue { get; set; }
        public uint CurrentValue { get; set; }
        public uint Resolution { get; set; }
        public uint ThresholdWarningValue { get; set; }
        public uint ThresholdCriticalValue { get; set; }
        public bool bHardwareMonitor { get; set; }
    }

    public struct EASY_VOLTAGE_DEVICE_ATTRIBUTE
    {
        public byte ApplicationId;
        public bool bUnitStringAttached;
        public bool bOptionStringAttached;
        public bool bShowOnly;
    }

    /// <summary>
    /// One item of the $EZVOLT$ table.
    /// </summary>
    public class EasyVoltageDeviceDescription
    {
        public EASY_VOLTAGE_DEVICE_ATTRIBUTE Attribute;
        public ulong StringTokenId { get; set; }
        public ulong DefaultValue { get; set; }
        public ulong CurrentValue { get; set; }
        public string SpecialString { get; set; }
        public string UnitString { get; set; }
        public List<EasyValueRange> ValueRanges { get; private set; }

        public EasyVoltageDeviceDescription()
        {
            SpecialString = string.Empty;
            UnitString = string.Empty;
            ValueRanges = new List<EasyValueRange>();
        }
    }

    /// <summary>
    /// One record of the $SMTFAN$ table.
    /// </summary>
    public class EasySmartDeviceDescription
    {
        public ulong StringTokenId { get; set; }
        public ulong CurrentValue { get; set; }
        public ulong DefaultValue { get; set; }
    }
}
