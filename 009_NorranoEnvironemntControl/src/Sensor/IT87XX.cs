using System;
using System.Collections.Generic;

namespace Norrano.EnvironemntControl.Sensor
{
    /// <summary>
    /// Environment controller of an ITE Super I/O, reached through its index/data port pair (the
    /// register access of ITH2RamBase). The chip drivers set the counts and the register lists;
    /// this base reads the fans, temperatures and voltages through them, and drives the tachometer
    /// enables (register 0x13 bits 4-6, register 0x0C bits 4-5), the fan control output modes
    /// (register 0x13 bits 0-2) and the SmartGuardian curves.
    /// </summary>
    abstract class IT87XX : ITH2RamBase
    {
        #region Constant definitions
        protected const Byte FAN_MAIN_CONTROL_REGISTER = 0x13;
        protected const Byte FAN_CONTROL_REGISTER_EXTENSION = 0x0C;
        /// <summary>
        /// Tachometer pulses are counted against this clock: RPM = 1350000 / (2 × count).
        /// </summary>
        private const Single VAL_FAN_COUNT_CLOCK = 1350000F;
        #endregion

        #region Properties
        protected Single VoltageGain { get; set; }
        protected Boolean Has16bitFanCounter { get; set; }
        protected int GpioCount { get; set; }
        public int FanControlRegisterCount { get; protected set; }
        public int ActualFanControlRegisterCount { get; protected set; }
        public int FanTachometerCount { get; protected set; }
        public int TemperatureCount { get; protected set; }
        public int VoltageCount { get; protected set; }
        public int MaxPwmValue { get; protected set; }
        #endregion

        #region Register lists the chip drivers fill
        protected List<Single> m_fanSpeeds;
        protected List<Single> m_voltages;
        protected List<Single> m_temperatures;
        protected List<Single> m_controlValues;
        protected List<int> m_fanTachometerReadingLsbRegisters;
        protected List<int> m_fanTachometerReadingMsbRegisters;
        protected List<int> m_pwmControlRegisters;
        protected List<int> m_voltageReadingRegisters;
        protected List<int> m_temperatureReadingRegisters;
        protected List<SmartGuardianAutomaticModeRegister> m_smartGuardianAutomaticModeRegisters;
        #endregion

        #region Readings
        /// <summary>
        /// Reads every fan count (one entry a tachometer, disabled ones 0 RPM), temperature (℃) and
        /// voltage (raw × gain), and the PWM registers.
        /// </summary>
        public void Update()
        {
            if (m_fanSpeeds == null) return;

            Boolean valid;
            m_fanSpeeds.Clear();
            for (int i = 0; i < m_fanTachometerReadingLsbRegisters.Count; i++)
            {
                int count = ReadByte((Byte)m_fanTachometerReadingLsbRegisters[i], out valid)
                          | (ReadByte((Byte)m_fanTachometerReadingMsbRegisters[i], out valid) << 8);
                m_fanSpeeds.Add(ToFanSpeed(count));
            }
            m_temperatures.Clear();
            foreach (int register in m_temperatureReadingRegisters)
                m_temperatures.Add(ReadByte((Byte)register, out valid));
            m_voltages.Clear();
            foreach (int register in m_voltageReadingRegisters)
                m_voltages.Add(ReadByte((Byte)register, out valid) * VoltageGain);
            m_controlValues.Clear();
            foreach (int register in m_pwmControlRegisters)
                m_controlValues.Add(ReadByte((Byte)register, out valid));
        }

        public void GetFanHardwareMonitorDatas(ref List<float> pFanSpeedDatas)
        {
            Copy(m_fanSpeeds, ref pFanSpeedDatas);
        }

        public void GetTemperatureHardwareMonitorDatas(ref List<float> pTemperatureDatas)
        {
            Copy(m_temperatures, ref pTemperatureDatas);
        }

        public void GetVoltageHardwareMonitorDatas(ref List<float> pVoltageDatas)
        {
            Copy(m_voltages, ref pVoltageDatas);
        }

        public void GetHardwareMonitorDatas(ref List<float> pTemperatureDatas, ref List<float> pFanSpeedDatas, ref List<float> pVoltageDatas)
        {
            GetTemperatureHardwareMonitorDatas(ref pTemperatureDatas);
            GetFanHardwareMonitorDatas(ref pFanSpeedDatas);
            GetVoltageHardwareMonitorDatas(ref pVoltageDatas);
        }

        /// <summary>
        /// RPM of a tachometer count; 0 for no count (0) or a stalled fan (0xFFFF).
        /// </summary>
        internal static Single ToFanSpeed(int count)
        {
            return (count == 0 || count == 0xFFFF) ? 0 : VAL_FAN_COUNT_CLOCK / (2 * count);
        }

        internal static void Copy(List<Single> source, ref List<float> pDestination)
        {
            if (pDestination == null) pDestination = new List<float>();
            pDestination.Clear();
            if (source != null) pDestination.AddRange(source);
        }
        #endregion

        #region SmartGuardian curves
        /// <summary>
        /// Reads the automatic-mode block of a fan control; the slope is kept in the control
        /// register's bits 0-6 in eighths, the delta temperature in bits 0-4.
        /// </summary>
        public void GetFanSmartGuardianConfig(int fanControlIndex, ref SmartGuardianFanConfig pConfig)
        {
            SmartGuardianAutomaticModeRegister registers = m_smartGuardianAutomaticModeRegisters[fanControlIndex];
            Boolean valid;
            if (pConfig == null) pConfig = new SmartGuardianFanConfig();
            pConfig.TemperatureLimitValueOfFanOff = ReadByte(registers.TemperatureLimitValueOfOff, out valid);
            pConfig.TemperatureLimitValueOfFanStart = ReadByte(registers.TemperatureLimitValueOfFanStart, out valid);
            pConfig.TemperatureLimitValueOfFanFullSpeed = ReadByte(registers.TemperatureLimitValueOfFullSpeed, out valid);
            pConfig.StartPWM = ReadByte(registers.StartPwm, out valid);
            pConfig.Slope = (ReadByte(registers.Control, out valid) & 0x7F) / 8F;
            pConfig.DeltaTemperature = (Byte)(ReadByte(registers.DeltaTemperature, out valid) & 0x1F);
            pConfig.TargetZoneBoundary = ReadByte(registers.TargetZone, out valid);
            pConfig.FanSpeed = 0;
        }

        public void SetFanSmartGuardianConfig(int fanControlIndex, ref SmartGuardianFanConfig config)
        {
            SmartGuardianAutomaticModeRegister registers = m_smartGuardianAutomaticModeRegisters[fanControlIndex];
            Boolean valid;
            WriteByte(registers.TemperatureLimitValueOfOff, config.TemperatureLimitValueOfFanOff);
            WriteByte(registers.TemperatureLimitValueOfFanStart, config.TemperatureLimitValueOfFanStart);
            WriteByte(registers.TemperatureLimitValueOfFullSpeed, config.TemperatureLimitValueOfFanFullSpeed);
            WriteByte(registers.StartPwm, config.StartPWM);
            Byte control = ReadByte(registers.Control, out valid);
            WriteByte(registers.Control, (Byte)((control & 0x80) | ((int)Math.Round(config.Slope * 8) & 0x7F)));
            Byte delta = ReadByte(registers.DeltaTemperature, out valid);
            WriteByte(registers.DeltaTemperature, (Byte)((delta & 0xE0) | (config.DeltaTemperature & 0x1F)));
            WriteByte(registers.TargetZone, config.TargetZoneBoundary);
        }
        #endregion

        #region Tachometers and fan control modes
        protected int RetrieveFanTachometerAmount()
        {
            bool t1, t2, t3, t4, t5;
            RetrieveFanTachometerEnableStatus(out t1, out t2, out t3);
            GetFanTachometer4And5EnableStatus(out t4, out t5);
            return (t1 ? 1 : 0) + (t2 ? 1 : 0) + (t3 ? 1 : 0) + (t4 ? 1 : 0) + (t5 ? 1 : 0);
        }

        protected void RetrieveFanTachometerEnableStatus(out bool pTachometer1, out bool pTachometer2, out bool pTachometer3)
        {
            Boolean valid;
            Byte value = ReadByte(FAN_MAIN_CONTROL_REGISTER, out valid);
            pTachometer1 = (value & 0x10) != 0;
            pTachometer2 = (value & 0x20) != 0;
            pTachometer3 = (value & 0x40) != 0;
        }

        public void GetFanTachometerEnableStatus(out bool pTachometer1, out bool pTachometer2, out bool pTachometer3)
        {
            RetrieveFanTachometerEnableStatus(out pTachometer1, out pTachometer2, out pTachometer3);
        }

        /// <summary>
        /// Index 0 to 2: tachometers 1 to 3; 3 and 4: tachometers 4 and 5.
        /// </summary>
        public void GetFanTachometerEnableStatus(Byte tachometerIndex, out bool pEnabled)
        {
            bool[] enables = new bool[5];
            RetrieveFanTachometerEnableStatus(out enables[0], out enables[1], out enables[2]);
            GetFanTachometer4And5EnableStatus(out enables[3], out enables[4]);
            pEnabled = tachometerIndex < enables.Length && enables[tachometerIndex];
        }

        public void EnableFanTachometer(bool bTachometer1, bool bTachometer2, bool bTachometer3)
        {
            UpdateBits(FAN_MAIN_CONTROL_REGISTER, 0x70, (bTachometer1 ? 0x10 : 0) | (bTachometer2 ? 0x20 : 0) | (bTachometer3 ? 0x40 : 0));
        }

        public void GetFanTachometer4And5EnableStatus(out bool pTachometer4, out bool pTachometer5)
        {
            Boolean valid;
            Byte value = ReadByte(FAN_CONTROL_REGISTER_EXTENSION, out valid);
            pTachometer4 = (value & 0x10) != 0;
            pTachometer5 = (value & 0x20) != 0;
        }

        public void EnableFanTachometer4And5(bool bTachometer4, bool bTachometer5)
        {
            UpdateBits(FAN_CONTROL_REGISTER_EXTENSION, 0x30, (bTachometer4 ? 0x10 : 0) | (bTachometer5 ? 0x20 : 0));
        }

        public void GetFanControlOutputModeSelection(out FanControlOutputModeSelection pControl1, out FanControlOutputModeSelection pControl2, out FanControlOutputModeSelection pControl3)
        {
            GetFanControlOutputModeSelection(0, out pControl1);
            GetFanControlOutputModeSelection(1, out pControl2);
            GetFanControlOutputModeSelection(2, out pControl3);
        }

        /// <summary>
        /// Controls 1 to 3: register 0x13 bits 0-2 set for SmartGuardian mode. Controls 4 and 5
        /// (IT8620): their PWM register in automatic operation (bit 6 set, bit 7 clear).
        /// </summary>
        public void GetFanControlOutputModeSelection(Byte fanControlIndex, out FanControlOutputModeSelection pMode)
        {
            Boolean valid;
            bool automatic = (fanControlIndex < 3)
                ? (ReadByte(FAN_MAIN_CONTROL_REGISTER, out valid) & (1 << fanControlIndex)) != 0
                : (ReadByte((Byte)m_pwmControlRegisters[fanControlIndex], out valid) & 0xC0) == 0x40;
            pMode = automatic ? FanControlOutputModeSelection.SmartGuardianMode : FanControlOutputModeSelection.OnOffMode;
        }

        /// <summary>
        /// The temperature input a fan control follows: bits 0-1 of its PWM register select
        /// TMPIN1 (system), TMPIN2 (PCH) or TMPIN3 (processor).
        /// </summary>
        public void GetTemperatureInputSelection(int fanControlIndex, ref FanTemperatureInput pTemperatureInput)
        {
            Boolean valid;
            pTemperatureInput = ToTemperatureInput(ReadByte((Byte)m_pwmControlRegisters[fanControlIndex], out valid) & 0x03);
        }

        /// <summary>
        /// Input code 0 system, 1 PCH, 2 processor.
        /// </summary>
        internal static FanTemperatureInput ToTemperatureInput(int inputCode)
        {
            switch (inputCode)
            {
                case 0: return FanTemperatureInput.SYSTEM;
                case 1: return FanTemperatureInput.PCH;
                case 2: return FanTemperatureInput.CPU;
                default: return FanTemperatureInput.Unknown;
            }
        }

        public void GetTemperatureInputSelection(int fanControlIndex, Boolean bPhysicalInput, ref FanTemperatureInput pTemperatureInput)
        {
            GetTemperatureInputSelection(fanControlIndex, ref pTemperatureInput);
        }

        /// <summary>
        /// Sets (or clears) register 0x13 bits 0-2: fan controls 1 to 3 in SmartGuardian mode.
        /// </summary>
        public void EnableSmartGuardianMode(bool bEnable)
        {
            UpdateBits(FAN_MAIN_CONTROL_REGISTER, 0x07, bEnable ? 0x07 : 0x00);
        }

        protected void UpdateBits(Byte register, int mask, int bits)
        {
            Boolean valid;
            Byte value = ReadByte(register, out valid);
            if (valid)
                WriteByte(register, (Byte)((value & ~mask) | (bits & mask)));
        }
        #endregion
    }

    /// <summary>
    /// Offsets of the environment controller's index and data ports from its base address.
    /// </summary>
    static class Isa
    {
        public const Byte ADDRESS_REGISTER_OFFSET = 0x05;
        public const Byte DATA_REGISTER_OFFSET = 0x06;
    }

    /// <summary>
    /// Register access of a controller behind an index/data port pair; an offset names register
    /// 0x30 + offset, and a word is read MSB first.
    /// </summary>
    class SuperIO
    {
        protected const Byte VAL_REGISTER_OFFSET_BASE = 0x30;

        protected Byte ReadByte(UInt32 indexPort, UInt32 dataPort, Byte offset)
        {
            Interop.gbtlib.NativeYccMethods.gb_outp((UInt16)indexPort, (Byte)(VAL_REGISTER_OFFSET_BASE + offset));
            return Interop.gbtlib.NativeYccMethods.gb_inp((UInt16)dataPort);
        }

        protected UInt16 ReadWord(UInt32 indexPort, UInt32 dataPort, Byte offset)
        {
            return (UInt16)((ReadByte(indexPort, dataPort, offset) << 8) | ReadByte(indexPort, dataPort, (Byte)(offset + 1)));
        }
    }
}
