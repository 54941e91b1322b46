/*
 * Stores and reads fan-related counts and a calibration status as DWORDs under one subkey of
 * HKEY_LOCAL_MACHINE. The path is built once per instance from the key path
 * RegistryNorranoKeyPath.Get gives. Each member is a single read or write through the shared
 * RegistryKeyHandle; counts go in as uint and come back as int.
 */
using Microsoft.Win32;
using Norrano.WinRegistry;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan
{
    /// <summary>
    /// The fan, temperature-input and voltage-input counts the tachometer set-up found, and the
    /// calibration status, kept as DWORDs under HKLM SOFTWARE\NORRANO\ThermalConsole; an absent
    /// value reads as 0.
    /// </summary>
    internal class FanRelatedWinRegistry
    {
        private const string REG_SUBKEY_ROOT_FOLDER = "ThermalConsole";
        private const string REG_FAN_COUNT = "FanCount";
        private const string REG_TEMPERATURE_INPUT_COUNT = "TemperatureInputCount";
        private const string REG_VOLTAGE_INPUT_COUNT = "VoltageInputCount";
        private const string REG_CALIBRATE_STATUS = "Calibrate_Status";

        private readonly RegistryKeyHandle m_registryMgr = new RegistryKeyHandle();
        private readonly string m_subkey;

        /// <summary>
        /// The path is fixed here, so every later read and write of this instance uses the same
        /// subkey.
        /// </summary>
        public FanRelatedWinRegistry()
        {
            string companySubkey;
            RegistryNorranoKeyPath.Get(out companySubkey);
            m_subkey = companySubkey + "\\" + REG_SUBKEY_ROOT_FOLDER;
        }

        public void WriteFanCount(int fanCount)
        {
            m_registryMgr.WriteDwordValue(RegistryHive.LocalMachine, m_subkey, REG_FAN_COUNT, (uint)fanCount);
        }

        public void WriteTemperatureInputCount(int temperatureInputCount)
        {
            m_registryMgr.WriteDwordValue(RegistryHive.LocalMachine, m_subkey, REG_TEMPERATURE_INPUT_COUNT, (uint)temperatureInputCount);
        }

        public void WriteVoltageInputCount(int voltageInputCount)
        {
            m_registryMgr.WriteDwordValue(RegistryHive.LocalMachine, m_subkey, REG_VOLTAGE_INPUT_COUNT, (uint)voltageInputCount);
        }

        /// <summary>
        /// The caller's value is replaced, never combined, with the stored uint cast back to int.
        /// </summary>
        public void ReadTemperatureInputCount(ref int pTemperatureInputCount)
        {
            uint value;
            m_registryMgr.ReadDwordValue(RegistryHive.LocalMachine, m_subkey, REG_TEMPERATURE_INPUT_COUNT, out value);
            pTemperatureInputCount = (int)value;
        }

        public void WriteCalibrateStatus(uint status)
        {
            m_registryMgr.WriteDwordValue(RegistryHive.LocalMachine, m_subkey, REG_CALIBRATE_STATUS, status);
        }

        /// <summary>
        /// Unlike the count reader, this returns the stored uint directly.
        /// </summary>
        public uint ReadCalibrateStatus()
        {
            uint value;
            m_registryMgr.ReadDwordValue(RegistryHive.LocalMachine, m_subkey, REG_CALIBRATE_STATUS, out value);
            return value;
        }
    }
}
