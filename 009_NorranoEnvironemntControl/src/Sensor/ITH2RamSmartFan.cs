using System;
using System.Collections.Generic;

namespace Norrano.EnvironemntControl.Sensor
{
    /// <summary>
    /// The smart fan controller that the secondary chip (IT8790F, IT8791E) keeps in its H2RAM
    /// window (0xFF000000 | address bits &lt;&lt; 16, + 0x0A00), for three fan controls and three
    /// tachometers. Window layout: 0x10 + 2n fan counts (RPM = 1350000 / (2 × count)); 0x18 + n
    /// temperatures (℃); 0x20 + 24c + 8s the curve of control c, slope stage s (off, start and
    /// full-speed temperatures, start PWM, slope in eighths, delta temperature, target zone);
    /// 0x70 + c fixed mode (1) or curve (0); 0x74 + c the fixed PWM; 0x78 + c the temperature input
    /// (0 system, 1 PCH, 2 processor); 0x7C the calibration PWM (0 none).
    /// </summary>
    class ITH2RamSmartFan : ITH2RamBase
    {
        #region Constant definitions
        const Int32 MAX_EC_SPACE_BUFFER_SIZE = 255;
        const Int32 EC_SPACE_OFFSET_BASE = 0x0A00;
        const Int32 OFFSET_FAN_COUNT = 0x10;
        const Int32 OFFSET_TEMPERATURE = 0x18;
        const Int32 OFFSET_CURVE = 0x20;
        const Int32 CURVE_STAGE_SIZE = 8;
        const Int32 MAX_SLOPE_STAGE = 3;
        const Int32 OFFSET_FIXED_MODE = 0x70;
        const Int32 OFFSET_FIXED_PWM = 0x74;
        const Int32 OFFSET_TEMPERATURE_INPUT = 0x78;
        const Int32 OFFSET_CALIBRATION_PWM = 0x7C;
        #endregion

        private readonly List<float> m_fanSpeeds = new List<float>();
        private readonly List<float> m_temperatures = new List<float>();

        public int FanControlRegisterCount { get; protected set; }
        public int FanTachometerCount { get; protected set; }

        /// <summary>
        /// Checks the vendor (register 0x58 = 0x90) and the H2RAM capability (register 0x00 bit 4),
        /// then keeps the window mapped; Supported tells whether it is.
        /// </summary>
        public ITH2RamSmartFan(Chip chip, UInt16 baseAddress, UInt16 gpioAddress, UInt16 h2ramAddressBits, Byte version)
        {
            if ((chip != Chip.IT8790F) && (chip != Chip.IT8791E)) throw new NotSupportedException();

            this.chip = chip;
            this.BaseAddress = baseAddress;
            this.GpioAddress = gpioAddress;
            this.Version = version;
            this.AddressRegister = (UInt16)(baseAddress + ADDRESS_REGISTER_OFFSET);
            this.DataRegister = (UInt16)(baseAddress + DATA_REGISTER_OFFSET);

            Boolean valid;
            if (ReadByte(VENDOR_ID_REGISTER, out valid) != ITE_VENDOR_ID || !valid) return;
            if ((ReadByte(CONFIGURATION_REGISTER, out valid) & 0x10) == 0 || !valid) return;

            H2RamAddressBits = h2ramAddressBits;
            H2RamBaseAddress = (0xFF000000 | ((UInt32)h2ramAddressBits << 16)) + EC_SPACE_OFFSET_BASE;
            EnableShareMemory(true, MAX_EC_SPACE_BUFFER_SIZE);

            FanControlRegisterCount = 3;
            FanTachometerCount = 3;
            Supported = H2RamPhysicalAddress != 0;
        }

        public void Update()
        {
            Boolean valid;
            m_fanSpeeds.Clear();
            m_temperatures.Clear();
            for (int i = 0; i < FanTachometerCount; i++)
            {
                int count = ReadByteEx(OFFSET_FAN_COUNT + 2 * i, out valid) | (ReadByteEx(OFFSET_FAN_COUNT + 2 * i + 1, out valid) << 8);
                m_fanSpeeds.Add(IT87XX.ToFanSpeed(count));
                m_temperatures.Add(ReadByteEx(OFFSET_TEMPERATURE + i, out valid));
            }
        }

        public void GetFanHardwareMonitorDatas(ref List<float> pFanSpeedDatas)
        {
            IT87XX.Copy(m_fanSpeeds, ref pFanSpeedDatas);
        }

        public void GetTemperatureHardwareMonitorDatas(ref List<float> pTemperatureDatas)
        {
            IT87XX.Copy(m_temperatures, ref pTemperatureDatas);
        }

        public void GetFanSmartGuardianConfig(int fanControlIndex, int slopeCount, ref SmartGuardianFanConfigCollection pConfigs)
        {
            Boolean valid;
            pConfigs.Clear();
            for (int stage = 0; stage < Math.Min(slopeCount, MAX_SLOPE_STAGE); stage++)
            {
                Int32 offset = CurveOffset(fanControlIndex, stage);
                pConfigs.Add(new SmartGuardianFanConfig
                {
                    TemperatureLimitValueOfFanOff = ReadByteEx(offset, out valid),
                    TemperatureLimitValueOfFanStart = ReadByteEx(offset + 1, out valid),
                    TemperatureLimitValueOfFanFullSpeed = ReadByteEx(offset + 2, out valid),
                    StartPWM = ReadByteEx(offset + 3, out valid),
                    Slope = ReadByteEx(offset + 4, out valid) / 8F,
                    DeltaTemperature = ReadByteEx(offset + 5, out valid),
                    TargetZoneBoundary = ReadByteEx(offset + 6, out valid)
                });
            }
        }

        /// <summary>
        /// Writes the curve's stages and puts the control back on its curve.
        /// </summary>
        public void SetFanSmartGuardianConfig(int fanControlIndex, ref SmartGuardianFanConfigCollection configs)
        {
            for (int stage = 0; stage < Math.Min(configs.Count, MAX_SLOPE_STAGE); stage++)
            {
                SmartGuardianFanConfig config = configs[stage];
                Int32 offset = CurveOffset(fanControlIndex, stage);
                WriteByteEx(offset, config.TemperatureLimitValueOfFanOff);
                WriteByteEx(offset + 1, config.TemperatureLimitValueOfFanStart);
                WriteByteEx(offset + 2, config.TemperatureLimitValueOfFanFullSpeed);
                WriteByteEx(offset + 3, config.StartPWM);
                WriteByteEx(offset + 4, (Byte)Math.Min(255, Math.Round(config.Slope * 8)));
                WriteByteEx(offset + 5, config.DeltaTemperature);
                WriteByteEx(offset + 6, config.TargetZoneBoundary);
            }
            WriteByteEx(OFFSET_FIXED_MODE + fanControlIndex, 0);
        }

        /// <summary>
        /// Fixed mode: the control drives its fan at pwmValue.
        /// </summary>
        public void SetFanSmartGuardianConfig(int fanControlIndex, int pwmValue)
        {
            WriteByteEx(OFFSET_FIXED_PWM + fanControlIndex, (Byte)pwmValue);
            WriteByteEx(OFFSET_FIXED_MODE + fanControlIndex, 1);
        }

        public void GetTemperatureInputSelection(int fanControlIndex, ref FanTemperatureInput pTemperatureInput)
        {
            Boolean valid;
            pTemperatureInput = IT87XX.ToTemperatureInput(ReadByteEx(OFFSET_TEMPERATURE_INPUT + fanControlIndex, out valid));
        }

        public void SetCalibrationPwm(Byte startPwm)
        {
            WriteByteEx(OFFSET_CALIBRATION_PWM, startPwm);
        }

        public void ResetCalibrationPwm()
        {
            WriteByteEx(OFFSET_CALIBRATION_PWM, 0);
        }

        private static Int32 CurveOffset(int fanControlIndex, int stage)
        {
            return OFFSET_CURVE + (MAX_SLOPE_STAGE * fanControlIndex + stage) * CURVE_STAGE_SIZE;
        }
    }
}
