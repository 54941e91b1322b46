/*
 * Models an IT8790F or IT8791E controller as an IT87XX subclass. The constructor's switch accepts
 * those two chips and throws NotSupportedException for any other value. It then sets the port
 * addresses and probes registers 0x58 and 0x00. Only if both checks pass does it set gain 0.011,
 * three fan controls, and six voltage and three temperature channels, then call InitiObjects to
 * fill the register tables.
 */
using System;
using System.Collections.Generic;

namespace Norrano.EnvironemntControl.Sensor
{
    class IT8790 : IT87XX
    {
        public IT8790(
            Chip chip,
            UInt16 baseAddress,
            UInt16 gpioAddress,
            Byte version
            )
        {
            Boolean bReadSucceed;

            // Both accepted chips share one case body and so receive identical settings; any other
            // value reaches default and throws before a field is set.
            switch (chip)
            {
                case Chip.IT8791E:
                case Chip.IT8790F:
                    BaseAddress = baseAddress;

                    this.chip = chip;

                    Version = version;

                    // Each port address is the base plus an Isa offset, cast to 16 bits.
                    AddressRegister = (UInt16)(baseAddress + Isa.ADDRESS_REGISTER_OFFSET);
                    DataRegister = (UInt16)(baseAddress + Isa.DATA_REGISTER_OFFSET);
                    GpioAddress = gpioAddress;

                    // Returning here or at the next checks leaves counts and register tables
                    // unset; the read must succeed and yield 0x90.
                    Byte chipId = ReadByte(0x58, out bReadSucceed);

                    if (!bReadSucceed)
                    {
                        return;
                    }

                    if (chipId != 0x90)
                    {
                        return;
                    }

                    // Bit 0x10 of register 0x00 must be set and the read must succeed; for example
                    // 0x30 passes and 0x20 returns.
                    Byte configurationRegister = ReadByte(0x00, out bReadSucceed);
                    if ((configurationRegister & 0x10) == 0x00)
                    {
                        return;
                    }

                    if (!bReadSucceed)
                    {
                        return;
                    }

                    // The gain here is 0.011, against 0.012 in the IT8620 and IT8728 classes.
                    VoltageGain = 0.011F;
                    Has16bitFanCounter = true;

                    GpioCount = 0;
                    FanControlRegisterCount = 3;
                    // The tachometer count from the base method is used for both
                    // ActualFanControlRegisterCount and FanTachometerCount.
                    ActualFanControlRegisterCount = RetrieveFanTachometerAmount();
                    FanTachometerCount = ActualFanControlRegisterCount;
                    TemperatureCount = 3;
                    // Six voltage channels, one for each register 0x20 to 0x25 listed in
                    // InitiObjects.
                    VoltageCount = 6;
                    MaxPwmValue = 0xFF;
                    InitiObjects();
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Creates or empties each list and refills the register tables, so repeated calls leave
        /// the same contents. The fan speed, voltage, temperature and control-value lists start
        /// empty.
        /// </summary>
        private void InitiObjects()
        {
            if (m_fanSpeeds == null)
            {
                m_fanSpeeds = new List<Single>();
            }
            if (m_fanSpeeds.Count > 0)
            {
                m_fanSpeeds.Clear();
            }

            if (m_voltages == null)
            {
                m_voltages = new List<Single>();
            }
            if (m_voltages.Count > 0)
            {
                m_voltages.Clear();
            }

            if (m_temperatures == null)
            {
                m_temperatures = new List<Single>();
            }
            if (m_temperatures.Count > 0)
            {
                m_temperatures.Clear();
            }

            if (m_controlValues == null)
            {
                m_controlValues = new List<Single>();
            }
            if (m_controlValues.Count > 0)
            {
                m_controlValues.Clear();
            }

            if (m_fanTachometerReadingLsbRegisters == null)
            {
                m_fanTachometerReadingLsbRegisters = new List<int>();
            }
            if (m_fanTachometerReadingLsbRegisters.Count > 0)
            {
                m_fanTachometerReadingLsbRegisters.Clear();
            }
            // Five paired LSB and MSB tachometer registers; for example entry 4 pairs 0x82 with
            // 0x83.
            m_fanTachometerReadingLsbRegisters.Add(0x0D);
            m_fanTachometerReadingLsbRegisters.Add(0x0E);
            m_fanTachometerReadingLsbRegisters.Add(0x0F);
            m_fanTachometerReadingLsbRegisters.Add(0x80);
            m_fanTachometerReadingLsbRegisters.Add(0x82);

            if (m_fanTachometerReadingMsbRegisters == null)
            {
                m_fanTachometerReadingMsbRegisters = new List<int>();
            }
            if (m_fanTachometerReadingMsbRegisters.Count > 0)
            {
                m_fanTachometerReadingMsbRegisters.Clear();
            }
            m_fanTachometerReadingMsbRegisters.Add(0x18);
            m_fanTachometerReadingMsbRegisters.Add(0x19);
            m_fanTachometerReadingMsbRegisters.Add(0x1A);
            m_fanTachometerReadingMsbRegisters.Add(0x81);
            m_fanTachometerReadingMsbRegisters.Add(0x83);

            if (m_pwmControlRegisters == null)
            {
                m_pwmControlRegisters = new List<int>();
            }
            if (m_pwmControlRegisters.Count > 0)
            {
                m_pwmControlRegisters.Clear();
            }
            // Three PWM control registers, one per fan control.
            m_pwmControlRegisters.Add(0x15);
            m_pwmControlRegisters.Add(0x16);
            m_pwmControlRegisters.Add(0x17);

            if (m_voltageReadingRegisters == null)
            {
                m_voltageReadingRegisters = new List<int>();
            }
            if (m_voltageReadingRegisters.Count > 0)
            {
                m_voltageReadingRegisters.Clear();
            }
            // Six voltage registers; 0x26 is not listed, which matches VoltageCount 6.
            m_voltageReadingRegisters.Add(0x20);
            m_voltageReadingRegisters.Add(0x21);
            m_voltageReadingRegisters.Add(0x22);
            m_voltageReadingRegisters.Add(0x23);
            m_voltageReadingRegisters.Add(0x24);
            m_voltageReadingRegisters.Add(0x25);

            if (m_temperatureReadingRegisters == null)
            {
                m_temperatureReadingRegisters = new List<int>();
            }
            if (m_temperatureReadingRegisters.Count > 0)
            {
                m_temperatureReadingRegisters.Clear();
            }
            // Three temperature registers, matching TemperatureCount 3.
            m_temperatureReadingRegisters.Add(0x29);
            m_temperatureReadingRegisters.Add(0x2A);
            m_temperatureReadingRegisters.Add(0x2B);

            if (m_smartGuardianAutomaticModeRegisters == null)
            {
                m_smartGuardianAutomaticModeRegisters = new List<SmartGuardianAutomaticModeRegister>();
            }
            if (m_smartGuardianAutomaticModeRegisters.Count > 0)
            {
                m_smartGuardianAutomaticModeRegisters.Clear();
            }
            // Three SmartGuardian blocks of seven consecutive registers from 0x60, 0x68 and 0x70,
            // one per fan control.
            m_smartGuardianAutomaticModeRegisters.Add(
                new SmartGuardianAutomaticModeRegister
                {
                    TemperatureLimitValueOfOff = 0x60,
                    TemperatureLimitValueOfFanStart = 0x61,
                    TemperatureLimitValueOfFullSpeed = 0x62,
                    StartPwm = 0x63,
                    Control = 0x64,
                    DeltaTemperature = 0x65,
                    TargetZone = 0x66
                }
                );

            m_smartGuardianAutomaticModeRegisters.Add(
                new SmartGuardianAutomaticModeRegister
                {
                    TemperatureLimitValueOfOff = 0x68,
                    TemperatureLimitValueOfFanStart = 0x69,
                    TemperatureLimitValueOfFullSpeed = 0x6A,
                    StartPwm = 0x6B,
                    Control = 0x6C,
                    DeltaTemperature = 0x6D,
                    TargetZone = 0x6E
                }
                );

            m_smartGuardianAutomaticModeRegisters.Add(
                new SmartGuardianAutomaticModeRegister
                {
                    TemperatureLimitValueOfOff = 0x70,
                    TemperatureLimitValueOfFanStart = 0x71,
                    TemperatureLimitValueOfFullSpeed = 0x72,
                    StartPwm = 0x73,
                    Control = 0x74,
                    DeltaTemperature = 0x75,
                    TargetZone = 0x76
                }
                );
        }
    }
}
