/*
 * Models an IT8620E or IT8628E environment controller as a subclass of IT87XX, reached through an
 * address/data port pair. The constructor rejects other chip values and stores the port addresses.
 * It then probes registers 0x58 and 0x00 and stops early unless both checks pass; only after that
 * does it set the channel counts and call InitiObjects to fill the register tables. The two public
 * Enable methods switch fan controls 4 and 5 between automatic and manual operation. Each first
 * changes mode bits through a protected Setup method, which reads index 3 or 4 of the PWM register
 * list, and then writes a SmartGuardian configuration to slot 3 or 4.
 */
using System;
using System.Collections.Generic;

namespace Norrano.EnvironemntControl.Sensor
{
    class IT8620 : IT87XX
    {
        #region Constant definitions
        /// <summary>
        /// Register 0x67 is read and rewritten only by SetupFanControl5ToAutomaticOperation. That
        /// method clears its bits 6 and 7 when enabling automatic mode and sets them when disabling
        /// it. It sits in the gap between the first SmartGuardian block (0x60 to 0x66) and the
        /// second (0x68 to 0x6E).
        /// </summary>
        protected const Byte PROCHOT_CONTROL_REGISTER = 0x67;
        #endregion

        #region Constructor
        /// <summary>
        /// On any early return below, the gain, counts and register lists are left as the base
        /// class sets them and InitiObjects does not run. Callers therefore cannot assume the
        /// tables are filled just because construction returned.
        /// </summary>
        public IT8620(
            Chip chip, 
            UInt16 baseAddress, 
            UInt16 gpioAddress, 
            Byte version
            )
        {
            // An unsupported chip throws NotSupportedException before any field is written.
            if (chip != Chip.IT8620E && chip != Chip.IT8628E) throw new NotSupportedException();

            BaseAddress = baseAddress;

            this.chip = chip;

            Version = version;

            // Each port address is the base plus a fixed offset from Isa, truncated to 16 bits by
            // the cast.
            AddressRegister = (UInt16)(baseAddress + Isa.ADDRESS_REGISTER_OFFSET);
            DataRegister = (UInt16)(baseAddress + Isa.DATA_REGISTER_OFFSET);
            GpioAddress = gpioAddress;

            Boolean bReadSucceed;

            // Construction continues only if reading register 0x58 succeeds and yields 0x90.
            Byte chipId = ReadByte(0x58, out bReadSucceed);
            if (!bReadSucceed)
            {
                return;
            }

            if (chipId != 0x90)
            {
                return;
            }

            // Construction also ends if bit 0x10 of register 0x00 is clear or, at the next check,
            // if that read failed; for example 0x11 passes and 0x01 returns.
            Byte configurationRegister = ReadByte(0x00, out bReadSucceed);
            if ((configurationRegister & 0x10) == 0x00)
            {
                return;
            }

            if (!bReadSucceed)
            {
                return;
            }

            // From here the probe has passed. Gain and most counts are fixed values; the
            // tachometer count comes from RetrieveFanTachometerAmount and is copied into both
            // ActualFanControlRegisterCount and FanTachometerCount.
            VoltageGain = 0.012F;
            Has16bitFanCounter = true;

            GpioCount = 0;
            FanControlRegisterCount = 5;
            ActualFanControlRegisterCount = RetrieveFanTachometerAmount();
            FanTachometerCount = ActualFanControlRegisterCount;
            TemperatureCount = 3;
            VoltageCount = 7;
            MaxPwmValue = 0xFF;
            // InitiObjects runs last, after all counts are set.
            InitiObjects();
        }
        #endregion

        /// <summary>
        /// Puts fan control 4 into automatic mode and copies SmartGuardian slot 0's settings into
        /// slot 3, or turns automatic mode off and writes a fixed configuration to slot 3. The
        /// configuration is written even when SetupFanControl4ToAutomaticOperation returned early
        /// after a failed read, because that method reports nothing back.
        /// </summary>
        public void EnableFanControl4ToAutomaticOperation(Boolean bEnable)
        {
            try
            {
                SetupFanControl4ToAutomaticOperation(bEnable);

                SmartGuardianFanConfig config = new SmartGuardianFanConfig();

                if (bEnable)
                {
                    // Enabling mirrors slot 0: whatever limits, start PWM and slope it holds are
                    // applied unchanged to slot 3.
                    GetFanSmartGuardianConfig(0, ref config);
                }
                else
                {
                    // Disabling writes off and start limits of 0, a full-speed limit of 130, and
                    // zero for every remaining field.
                    config.TemperatureLimitValueOfFanOff = 0;
                    config.TemperatureLimitValueOfFanStart = 0;
                    config.TemperatureLimitValueOfFanFullSpeed = 130;
                    config.StartPWM = 0;
                    config.Slope = 0;
                    config.DeltaTemperature = 0;
                    config.TargetZoneBoundary = 0;
                    config.FanSpeed = 0;
                }

                // Slot 3 lines up with the fourth automatic-mode block built in InitiObjects,
                // registers 0x78 to 0x7E.
                SetFanSmartGuardianConfig(3, ref config);
            }
            catch
            {
                // The bare rethrow passes any exception from register access to the caller
                // unchanged, with its stack trace.
                throw;
            }
        }

        /// <summary>
        /// Follows the same sequence as the control 4 method, but for fan control 5 and slot 4; its
        /// Setup step also rewrites register 0x67.
        /// </summary>
        public void EnableFanControl5ToAutomaticOperation(Boolean bEnable)
        {
            try
            {
                SetupFanControl5ToAutomaticOperation(bEnable);

                SmartGuardianFanConfig config = new SmartGuardianFanConfig();

                if (bEnable)
                {
                    GetFanSmartGuardianConfig(0, ref config);
                }
                else
                {
                    config.TemperatureLimitValueOfFanOff = 0;
                    config.TemperatureLimitValueOfFanStart = 0;
                    config.TemperatureLimitValueOfFanFullSpeed = 130;
                    config.StartPWM = 0;
                    config.Slope = 0;
                    config.DeltaTemperature = 0;
                    config.TargetZoneBoundary = 0;
                    config.FanSpeed = 0;
                }

                // Slot 4 matches the fifth automatic-mode block, registers 0xA0 to 0xA6.
                SetFanSmartGuardianConfig(4, ref config);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Performs a read-modify-write of PWM control register index 3, which is 0x7F after
        /// InitiObjects. Only bits 2, 6 and 7 change, and nothing is written if the read fails.
        /// </summary>
        protected void SetupFanControl4ToAutomaticOperation(Boolean bEnable)
        {
            Boolean bResult = false;
            Byte registerIndex = 0;
            Byte registerValue = 0;

            // Returns before any register access when no PWM control registers are listed.
            if (m_pwmControlRegisters.Count == 0) return;

            try
            {
                registerIndex = Convert.ToByte(m_pwmControlRegisters[3]);

                registerValue = ReadByte(registerIndex, out bResult);
                if (!bResult)
                {
                    return;
                }

                if (bEnable)
                {
                    // Enabling clears bits 2 and 7 and sets bit 6. The 0xFF mask turns ~0x84 into
                    // the constant 0x7B, so the compound assignment stays within Byte; for example
                    // 0x84 becomes 0x00, then 0x40.
                    registerValue &= (0xFF & ~((1 << 2) | (1 << 7)));
                    registerValue |= (1 << 6);

                    bResult = WriteByte(registerIndex, registerValue);
                }
                else
                {
                    // Disabling sets bits 2 and 7 and clears bit 6; for example 0x40 becomes 0xC4,
                    // then 0x84.
                    registerValue |= ((1 << 2) | (1 << 7));
                    registerValue &= (0xFF & ~(1 << 6));

                    bResult = WriteByte(registerIndex, registerValue);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Performs two read-modify-writes in order: register 0x67 first, then PWM control register
        /// index 4, which is 0xA7 after InitiObjects. Both registers are read before either is
        /// written, so a failed read changes nothing. A failed write to 0x67 stops before the PWM
        /// register is touched.
        /// </summary>
        protected void SetupFanControl5ToAutomaticOperation(Boolean bEnable)
        {
            Boolean bResult = false;
            Byte registerIndex = 0;
            Byte fanControlExtenstionRegisterValue = 0;
            Byte registerValue = 0;
            int iValue = 0;

            if (m_pwmControlRegisters.Count == 0) return;

            try
            {
                fanControlExtenstionRegisterValue = ReadByte(PROCHOT_CONTROL_REGISTER, out bResult);
                if (!bResult)
                {
                    return;
                }

                registerIndex = Convert.ToByte(m_pwmControlRegisters[4]);
                registerValue = ReadByte(registerIndex, out bResult);
                if (!bResult)
                {
                    return;
                }

                if (bEnable)
                {
                    // The byte is widened to int so that ~ can be applied. Clearing bits 6 and 7
                    // leaves at most 0x3F, so Convert.ToByte cannot overflow; for example 0xF5
                    // becomes 0x35.
                    iValue = fanControlExtenstionRegisterValue;
                    iValue &= ~((1 << 6) | (1 << 7));
                    bResult = WriteByte(PROCHOT_CONTROL_REGISTER, Convert.ToByte(iValue));
                    if (!bResult)
                    {
                        return;
                    }

                    // The PWM register then gets the same enable pattern as control 4: bits 2 and
                    // 7 cleared, bit 6 set.
                    registerValue &= (0xFF & ~((1 << 2) | (1 << 7)));
                    registerValue |= (1 << 6);

                    bResult = WriteByte(registerIndex, registerValue);
                    if (!bResult)
                    {
                        return;
                    }
                }
                else
                {
                    iValue = fanControlExtenstionRegisterValue;
                    // Setting bits 6 and 7 keeps the value at most 0xFF, so the conversion fits;
                    // for example 0x35 becomes 0xF5.
                    iValue |= ((1 << 6) | (1 << 7));
                    bResult = WriteByte(PROCHOT_CONTROL_REGISTER, Convert.ToByte(iValue));
                    if (!bResult)
                    {
                        return;
                    }

                    // Unlike control 4, disabling here clears bit 2 along with bit 6 and sets only
                    // bit 7; for example 0x44 becomes 0x00, then 0x80.
                    registerValue &= (0xFF & ~((1 << 2) | (1 << 6)));
                    registerValue |= (1 << 7);
                    bResult = WriteByte(registerIndex, registerValue);
                    if (!bResult)
                    {
                        return;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Creates each list if it is null and clears it otherwise, then refills the register
        /// tables, so calling it again gives the same contents without duplicates. The fan speed,
        /// voltage, temperature and control-value lists are left empty.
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
            // The LSB and MSB tachometer lists hold five entries each and line up by index; for
            // example entry 3 pairs 0x80 with 0x81.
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
            // Six PWM control registers are listed; the Setup methods use index 3 (0x7F) and index
            // 4 (0xA7).
            m_pwmControlRegisters.Add(0x15);
            m_pwmControlRegisters.Add(0x16);
            m_pwmControlRegisters.Add(0x17);
            m_pwmControlRegisters.Add(0x7F);
            m_pwmControlRegisters.Add(0xA7);
            m_pwmControlRegisters.Add(0xAF);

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
            // Six SmartGuardian blocks are added, each seven consecutive registers from its base
            // (0x60, 0x68, 0x70, 0x78, 0xA0, 0xA8). Within a block the order is off limit, start
            // limit, full-speed limit, start PWM, control, delta temperature, target zone.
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
            m_smartGuardianAutomaticModeRegisters.Add(
                new SmartGuardianAutomaticModeRegister
                {
                    TemperatureLimitValueOfOff = 0x78,
                    TemperatureLimitValueOfFanStart = 0x79,
					TemperatureLimitValueOfFullSpeed = 0x7A,
					StartPwm = 0x7B,
					Control = 0x7C,
					DeltaTemperature = 0x7D,
					TargetZone = 0x7E
				}
                );
            m_smartGuardianAutomaticModeRegisters.Add(
                new SmartGuardianAutomaticModeRegister
                {
                    TemperatureLimitValueOfOff = 0xA0,
                    TemperatureLimitValueOfFanStart = 0xA1,
					TemperatureLimitValueOfFullSpeed = 0xA2,
					StartPwm = 0xA3,
					Control = 0xA4,
					DeltaTemperature = 0xA5,
					TargetZone = 0xA6
				}
                );
            m_smartGuardianAutomaticModeRegisters.Add(
                new SmartGuardianAutomaticModeRegister
                {
                    TemperatureLimitValueOfOff = 0xA8,
                    TemperatureLimitValueOfFanStart = 0xA9,
					TemperatureLimitValueOfFullSpeed = 0xAA,
					StartPwm = 0xAB,
					Control = 0xAC,
					DeltaTemperature = 0xAD,
					TargetZone = 0xAE
				}
                );
        }
    }
}
