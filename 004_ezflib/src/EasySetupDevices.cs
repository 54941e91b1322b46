/*
 * Holds data for setup device settings, with no behavior of its own. A voltage setting carries
 * precision, base, increment and maximum values. A device description combines a string token id,
 * attribute flags, default and current values, a setting count and optional special and unit
 * strings. SETUP_SETTING repeats the four voltage fields as a struct with fixed field order.
 */
using System;
using System.Runtime.InteropServices;
using ezflib ;

namespace ezflib
{
    /// <summary>
    /// 控制电压对象类
    /// </summary>
    public class EasyVoltageSetting
    {
        public ulong Precision { get; set; }
        public ulong BaseValue { get; set; }
        public ulong Increment { get; set; }
        public ulong MaximumValue { get; set; }
    }

    // ---------------[EASY SETUP Device Descrpition Porperties]--------------
    public struct EASY_SETUP_DEVICE_ATTRIBUTE
    {
        public byte cApplicationId;
        public byte cClassification;
        public bool bModified;
        public bool bUnitStringAttached;
        public bool bSpecialStringAttached;
        public bool bAutoOption;
        public bool bSpecialIndexBase33MHZ;
        public bool bIndexBaseValue;
        public bool bNormalOptionExistence;
        public bool bExternalReferenceBit;
    }

    public struct EASY_SETUP_DEVICE_DESCRIPTION
    {
        public UInt64 stringTokenId;
        public EASY_SETUP_DEVICE_ATTRIBUTE sAttribute;
        public UInt64 ulDefaultValue;
        public UInt64 ulCurrentValue;
        public UInt64 ulDeviceSettingCount;
        public string strSpecialString;
        public string strUnitString;
    }

    public struct EASY_SMARTFAN_DEVICE_DESCRIPTION
    {
        public UInt64 stringToken;
    }

    /// <summary>
    /// Sequential layout keeps the fields in declaration order, so the four 8-byte fields fill 32
    /// bytes: precision at offset 0 and maximum at offset 24.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SETUP_SETTING
    {
        public  UInt64 dwPrecision;
        public UInt64 dwBaseValue;
        public  UInt64 dwIncrement;
        public  UInt64 dwMaximumValue;
    }
}
