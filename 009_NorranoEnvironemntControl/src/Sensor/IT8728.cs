/*
 * Models an IT8728F controller as an IT87XX subclass with three fan controls. The constructor
 * rejects any other chip and sets the port addresses. After the register 0x58 and 0x00 probes
 * pass, it fixes the gain and counts and calls InitiObjects, which fills three-entry PWM and
 * SmartGuardian tables. The fan counts come from two sources:
 * RetrieveFanTachometerAmountWithoutFollowSelection counts three enable flags for
 * ActualFanControlRegisterCount, while the base RetrieveFanTachometerAmount sets
 * FanTachometerCount, so the two values can differ.
 */
using System;
using System.Collections.Generic;

namespace Norrano.EnvironemntControl.Sensor
{
    class IT8728 : IT87XX
    {
        public IT8728(
            Chip chip,
            UInt16 baseAddress,
            UInt16 gpioAddress,
            Byte version
            )
        {
            Boolean bReadSucceed;

            // Any chip other than IT8728F throws NotSupportedException before a field is written.
            if (chip != Chip.IT8728F) throw new NotSupportedException();

            BaseAddress = baseAddress;

            this.chip = chip;

            Version = version;

            // Each port address is the base plus an Isa offset, cast to 16 bits.
            AddressRegister = (UInt16)(baseAddress + Isa.ADDRESS_REGISTER_OFFSET);
            DataRegister = (UInt16)(baseAddress + Isa.DATA_REGISTER_OFFSET);
            GpioAddress = gpioAddress;

            // Construction stops, leaving counts and tables unset, unless register 0x58 reads
            // successfully and yields 0x90.
            Byte chipId = ReadByte(0x58, out bReadSucceed);

            if (!bReadSucceed)
            {
                return;
            }

            if (chipId != 0x90)
            {
                return;
            }

            // Construction also stops if bit 0x10 of register 0x00 is clear or that read failed;
            // for example 0x10 passes and 0x00 returns.
            Byte configurationRegister = ReadByte(0x00, out bReadSucceed);
            if ((configurationRegister & 0x10) == 0x00)
            {
                return;
            }

            if (!bReadSucceed)
            {
                return;
            }

            VoltageGain = 0.012F;
            Has16bitFanCounter = true;

            GpioCount = 0;
            // Three fan controls, matching the three PWM registers and three SmartGuardian blocks
            // added in InitiObjects.
            FanControlRegisterCount = 3;
            // ActualFanControlRegisterCount counts the enabled tachometers directly, whereas
            // FanTachometerCount comes from the base method, so the two values need not match.
            ActualFanControlRegisterCount = RetrieveFanTachometerAmountWithoutFollowSelection();
            FanTachometerCount = RetrieveFanTachometerAmount();
            TemperatureCount = 3;
            VoltageCount = 7;
            MaxPwmValue = 0xFF;
            InitiObjects();
        }

        /// <summary>
        /// Creates or empties each list, then refills the register tables, so repeated calls give
        /// the same contents. The fan speed, voltage, temperature and control-value lists stay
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
            // Five LSB and five MSB tachometer registers, paired by index; for example 0x0D pairs
            // with 0x18.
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
            // Only three PWM control registers are listed, so only indexes 0 to 2 exist in this
            // table.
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
            // Seven voltage registers, 0x20 to 0x26, matching VoltageCount 7.
            m_voltageReadingRegisters.Add(0x20);
            m_voltageReadingRegisters.Add(0x21);
            m_voltageReadingRegisters.Add(0x22);
            m_voltageReadingRegisters.Add(0x23);
            m_voltageReadingRegisters.Add(0x24);
            m_voltageReadingRegisters.Add(0x25);
            m_voltageReadingRegisters.Add(0x26);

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

            // Three SmartGuardian blocks of seven consecutive registers, based at 0x60, 0x68 and
            // 0x70, one per fan control.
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

        /// <summary>
        /// Counts how many of the three enable flags from RetrieveFanTachometerEnableStatus are
        /// true, giving a result from 0 to 3; for example true, false, true yields 2. Exceptions
        /// pass up unchanged through the bare rethrow.
        /// </summary>
        private int RetrieveFanTachometerAmountWithoutFollowSelection()
        {
            int fanTachometerCount = 0;
            bool bFanTachometerEnable1 = false;
            bool bFanTachometerEnable2 = false;
            bool bFanTachometerEnable3 = false;

            try
            {
                RetrieveFanTachometerEnableStatus(
                    out bFanTachometerEnable1,
                    out bFanTachometerEnable2,
                    out bFanTachometerEnable3
                    );

                if (bFanTachometerEnable1)
                {
                    fanTachometerCount++;
                }

                if (bFanTachometerEnable2)
                {
                    fanTachometerCount++;
                }

                if (bFanTachometerEnable3)
                {
                    fanTachometerCount++;
                }
            }
            catch
            {
                throw;
            }

            return fanTachometerCount;
        }
    }
}
