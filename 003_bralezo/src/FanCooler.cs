/*
 * Base for the fan coolers: declares the fan control operations that FanControl forwards to, holds
 * the counts and flags it exposes, and gives subclasses Super I/O port access and fan-curve math.
 * Port access writes a register index to registerPort and then reads or writes the value through
 * valuePort, so both fields must be set as a matching pair before IT87Enter, DetectIT87 or the
 * read helpers are used. DetectIT87 enters configuration mode, identifies the chip, reads two base
 * addresses and leaves, creating m_iteMgr only when every check passes. The Retrieve methods turn
 * one protect-value curve into two or three consecutive segments using the slope helpers.
 */
using System;
using System.Threading;
using bralezo.Sensor;
using Interop.gbtlib;
using Norrano.EnvironemntControl.Sensor;
using Chip = bralezo.Sensor.Chip;
using IT87XX = bralezo.Sensor.IT87XX;

namespace bralezo
{
    /// <summary>
    /// Abstract; FanControl creates a FanRegulator or FanRegulatorEx and holds it as this type.
    /// </summary>
    internal abstract class FanCooler
    {
        /// <summary>
        /// Paired by index with VALUE_PORTS: the register port at index 0 goes with the value port
        /// at index 0. IT87Enter and DetectIT87 compare registerPort against these entries.
        /// </summary>
        protected readonly UInt16[] REGISTER_PORTS = { 0x2E, 0x4E };
        protected readonly UInt16[] VALUE_PORTS = { 0x2F, 0x4F };

        protected const byte CONFIGURATION_CONTROL_REGISTER = 0x02;
        protected const byte DEVCIE_SELECT_REGISTER = 0x07;
        protected const byte CHIP_ID_REGISTER = 0x20;
        protected const byte CHIP_REVISION_REGISTER = 0x21;
        protected const byte BASE_ADDRESS_REGISTER = 0x60;

        protected const int VAL_FIXED_MODE_TEMPERATURE_FULLSPEED = 70;
        /// <summary>
        /// The PWM increase added at the full-speed point when
        /// RetrieveProtectValueForExtendedTemperature computes a new full-speed temperature.
        /// </summary>
        protected const int VAL_DEFAULT_INCREASE_PWM_STEP = 51;

        /// <summary>
        /// Logical device numbers written through Select before that device's base address is read.
        /// </summary>
        protected const byte IT87_ENVIRONMENT_CONTROLLER_LDN = 0x04;
        protected const byte IT87_GPIO_LDN = 0x07;

        protected const byte IT87_CHIP_VERSION_REGISTER = 0x22;
        protected const byte IT87_SHARE_MEMORY_FLASH_INTERFACE_CONFIGURATION_REGISTER = 0x0F;

        /// <summary>
        /// Zero until a subclass assigns them; while registerPort is zero, IT87Enter writes nothing
        /// and DetectIT87 returns false at once.
        /// </summary>
        protected UInt16 registerPort = 0;
        protected UInt16 valuePort = 0;

        /// <summary>
        /// Assigned only by DetectIT87 after a successful detection; otherwise it stays null.
        /// </summary>
        protected IT87XX m_iteMgr = null;

        /// <summary>
        /// Backing values for the public properties below; this class reads them, but none of its
        /// own code assigns them.
        /// </summary>
        protected int m_fanCtrlCount = 0;
        protected int m_fanMaxPwmValue = 0;
        protected bool m_supportFanControl = false;

        public abstract void SetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfig);
        public abstract void SetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2);
        public abstract void SetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2, ref SmartGuardianFanConfig fanConfigS3);
        public abstract void SetProtectValue(int fanCtrlIndex, bool bCalibrateMode, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2, ref SmartGuardianFanConfig fanConfigS3);

        public abstract void GetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfig);
        public abstract void GetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2);
        public abstract void GetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2, ref SmartGuardianFanConfig fanConfigS3);

        public abstract void GetCpuFanSpeed(out float fanSpeed);
        public abstract void GetFanSpeed(int fanIndex, out float fanSpeed);
        public abstract void GetFanSpeed(int fanIndex, bool bSwitchFanIndex, out float fanSpeed);

        public abstract void GetDisplayName(int fanIndex, out string displayName);
        public abstract void GetFanControlDisplayName(int fanCtrlIndex, out string displayName);

        public abstract void SetCalibrationPwm(int fanCtrlIndex, byte pwmPercentage);
        public abstract void ResetCalibrationPwm();
        public abstract void SetFanSpeedFixedMode(int fanCtrlIndex, byte pwmPercentage);

        public int FanControlCount
        {
            get
            {
                return m_fanCtrlCount;
            }
        }

        public int MaxPwmValue
        {
            get
            {
                return m_fanMaxPwmValue;
            }
        }

        public bool Support
        {
            get
            {
                return m_supportFanControl;
            }
        }

        /// <summary>
        /// Plain auto-property that is false until set; FanControl's constructor sets it to false
        /// on Intel systems.
        /// </summary>
        public bool UsingExtendedTemperature
        {
            get;
            set;
        }

        /// <summary>
        /// FanControl stores this flag in each profile it creates or writes.
        /// </summary>
        public abstract bool IsRequireSoftwareMonitor(int fanCtrlIndex);

        /// <summary>
        /// step is one percent of MaxPwmValue, and the result is floored. With MaxPwmValue 255,
        /// step is 2.55 and a duty cycle of 128 gives 50.196, reported as 50. A zero duty cycle
        /// returns 0 before any division.
        /// </summary>
        public void ConvertPwm2Percetage(int dutyCycle, out int dutyCyclePercetage)
        {
            float step = 0.0f;
            float percetage = 0.0f;
            float maxPwmValue = 0.0f;

            dutyCyclePercetage = 0;

            if (dutyCycle == 0)
            {
                return;
            }

            maxPwmValue = (float)(MaxPwmValue);

            step = (maxPwmValue / 100);

            percetage = (dutyCycle / step);

            dutyCyclePercetage = (int)Math.Floor(percetage);
        }

        /// <summary>
        /// Multiplies by the same one-percent step and floors the result: at MaxPwmValue 255, 50
        /// percent gives 127.5, reported as 127, and 100 percent gives 255. Zero returns 0
        /// directly.
        /// </summary>
        public void ConvertPercetage2Pwm(int dutyCyclePercetage, out int dutyCycle)
        {
            float step = 0.0f;
            float pwm = 0.0f;
            float maxPwmValue = 0.0f;

            dutyCycle = 0;

            if (dutyCyclePercetage == 0)
            {
                return;
            }

            maxPwmValue = (float)(MaxPwmValue);

            step = (maxPwmValue / 100);

            pwm = (dutyCyclePercetage * step);

            dutyCycle = (int)Math.Floor(pwm);
        }

        /// <summary>
        /// Writes a four-byte sequence to the register port. The first three bytes are the same for
        /// both known ports, and only the last byte differs. A registerPort that matches neither
        /// entry writes nothing.
        /// </summary>
        protected void IT87Enter()
        {
            if ((registerPort == REGISTER_PORTS[0]) || (registerPort == REGISTER_PORTS[1]))
            {
                if (registerPort == REGISTER_PORTS[0])
                {
                    NativeYccMethods.gb_outp(registerPort, 0x87);
                    NativeYccMethods.gb_outp(registerPort, 0x01);
                    NativeYccMethods.gb_outp(registerPort, 0x55);
                    NativeYccMethods.gb_outp(registerPort, 0x55);
                }
                else
                {
                    NativeYccMethods.gb_outp(registerPort, 0x87);
                    NativeYccMethods.gb_outp(registerPort, 0x01);
                    NativeYccMethods.gb_outp(registerPort, 0x55);
                    NativeYccMethods.gb_outp(registerPort, 0xAA);
                }
            }
        }

        /// <summary>
        /// Writes 0x02 to the register port, which selects register 0x02 in the same way ReadByte
        /// selects a register, and then writes 0x02 through the value port.
        /// </summary>
        protected void IT87Exit()
        {
            NativeYccMethods.gb_outp(registerPort, 0x02);
            NativeYccMethods.gb_outp(valuePort, 0x02);
        }

        /// <summary>
        /// Runs only on the first register port; any other port returns false without touching
        /// hardware.
        /// </summary>
        protected bool DetectIT87()
        {
            bool bRet = false;

            UInt16 address1 = 0;
            UInt16 address2 = 0;
            byte flashInterfaceConfigurationReg = 0;

            UInt16 gpioAddress1 = 0;
            UInt16 gpioAddress2 = 0;

            Chip chipModel = Chip.Unknown;

            if ((registerPort != REGISTER_PORTS[0]))
            {
                return bRet;
            }

            IT87Enter();

            UInt16 chipId = 0;

            // ReadWord uses register 0x20 as the high byte and 0x21 as the low byte. For example,
            // reads of 0x86 and 0x20 give 0x8620, which maps to IT8620F below.
            chipId = ReadWord(CHIP_ID_REGISTER);

            switch (chipId)
            {
                case 0x8620: chipModel = Chip.IT8620F; break;
                case 0x8716: chipModel = Chip.IT8716F; break;
                case 0x8718: chipModel = Chip.IT8718F; break;
                case 0x8720: chipModel = Chip.IT8720F; break;
                case 0x8721: chipModel = Chip.IT8721F; break;
                case 0x8728: chipModel = Chip.IT8728F; break;
                case 0x8726: chipModel = Chip.IT8726F; break;
                case 0x8771: chipModel = Chip.IT8771E; break;
                case 0x8772: chipModel = Chip.IT8772E; break;
                case 0x8712: chipModel = Chip.IT8712F; break;
            }


            // Unknown IDs return false. An ID of 0 or 0xFFFF returns without calling IT87Exit,
            // while any other unknown ID exits configuration mode first.
            if (chipModel == Chip.Unknown)
            {
                if ((chipId == 0) || (chipId == 0xFFFF))
                {
                    return bRet;
                }

                IT87Exit();

                return bRet;
            }

            // The environment-controller base address is read twice, 1 ms apart, and both reads
            // must agree for the address to be accepted.
            Select(IT87_ENVIRONMENT_CONTROLLER_LDN);

            address1 = ReadWord(BASE_ADDRESS_REGISTER);

            Thread.Sleep(1);

            address2 = ReadWord(BASE_ADDRESS_REGISTER);

            // Only the low four bits of register 0x22 are kept, and they are passed to IT87XX.
            flashInterfaceConfigurationReg = (byte)(ReadByte(IT87_CHIP_VERSION_REGISTER) & 0x0F);

            // After switching logical device, the GPIO base address is read the same way, twice
            // from register 0x62.
            Select(IT87_GPIO_LDN);

            gpioAddress1 = ReadWord(0x62);

            Thread.Sleep(1);

            gpioAddress2 = ReadWord(0x62);

            // Configuration mode is left before validation, so the exit happens whether or not the
            // addresses pass.
            IT87Exit();

            // An address passes when both reads match, it is at least 0x0100, and masking with
            // 0xF007 leaves zero, meaning the top four and bottom three bits are clear. So 0x0290
            // passes, 0x0295 fails on its low bits, and 0x00F0 fails the minimum.
            if (address1 != address2 || (address1 < 0x0100) || ((address1 & 0xF007) != 0)) return bRet;
            if (gpioAddress1 != gpioAddress2 || (gpioAddress1 < 0x0100) || ((gpioAddress1 & 0xF007) != 0)) return bRet;

            // Reached only when both addresses pass; IT87XX receives the chip model, both base
            // addresses and the masked register value.
            m_iteMgr = new IT87XX(chipModel, address1, gpioAddress1, flashInterfaceConfigurationReg);

            bRet = true;

            return bRet;
        }

        /// <summary>
        /// The register index must go out on registerPort before the value is read from valuePort;
        /// DetectIT87 and ReadWord rely on this order.
        /// </summary>
        protected byte ReadByte(byte register)
        {
            NativeYccMethods.gb_outp(registerPort, register);
            return NativeYccMethods.gb_inp(valuePort);
        }

        /// <summary>
        /// Makes two separate byte reads: register as the high byte, then register + 1 as the low
        /// byte.
        /// </summary>
        protected UInt16 ReadWord(byte register)
        {
            return (UInt16)(ReadByte(register) << 8 | ReadByte((byte)(register + 1)));
        }

        /// <summary>
        /// Writes the logical device number into register 0x07, the value of
        /// DEVCIE_SELECT_REGISTER, before the following reads.
        /// </summary>
        protected void Select(byte logicalDeviceNumber)
        {
            NativeYccMethods.gb_outp(registerPort, 0x07);
            NativeYccMethods.gb_outp(valuePort, logicalDeviceNumber);
        }

        /// <summary>
        /// Returns 0 both for a vertical line (equal x), which avoids dividing by zero, and for a
        /// flat line (equal y). Otherwise it is rise over run: from (40, 100) to (60, 160) the
        /// slope is 3.
        /// </summary>
        protected void CalculateSlope(float x1, float y1, float x2, float y2, out float pSlope)
        {
            float deltaPwm = 0;

            pSlope = 0;

            if (x2 == x1)
            {
                return;
            }

            if (y2 == y1)
            {
                return;
            }

            deltaPwm = (float)((y2 - y1) / (x2 - x1));

            pSlope = deltaPwm;
        }

        /// <summary>
        /// Gives the point on the line through (x1, y1) at x2, returning y1 when the slope is 0.
        /// With slope 3 from (40, 100), an x2 of 60 gives 160.
        /// </summary>
        protected void CalculatePwm(float slope, float x1, float y1, float x2, out float pY2)
        {
            pY2 = 0;

            if (slope == 0)
            {
                pY2 = y1;

                return;
            }

            pY2 = (float)(slope * (x2 - x1) + y1);
        }

        /// <summary>
        /// The inverse of CalculatePwm: it finds the x at which the PWM has risen by
        /// extendedPwmValue, with the target capped at 255. With slope 3 from (60, 160) and 51, the
        /// target is 211 and x is 77. From (60, 230) the target caps at 255 and x is about 68.3. A
        /// slope of 0 returns x1.
        /// </summary>
        protected void CalculateExtendedTemperature(float slope, float x1, float y1, float extendedPwmValue, out float pX2)
        {
            float tempY2 = 0;

            pX2 = 0;

            if (slope == 0)
            {
                pX2 = x1;

                return;
            }

            tempY2 = y1 + extendedPwmValue;

            if (tempY2 > 255)
            {
                tempY2 = 255;
            }
            
            pX2 = (float)((tempY2 - y1) / slope + x1);
        }

        /// <summary>
        /// Copies the curve, then moves its full-speed temperature to the point where the PWM would
        /// be 51 higher. For example, start temperature 40 at PWM 100, slope 3 and full speed 60
        /// give PWM 160 at full speed and a new full-speed temperature of 77.
        /// </summary>
        protected void RetrieveProtectValueForExtendedTemperature(ref SmartGuardianFanConfig originalFanConfig, ref SmartGuardianFanConfig newFanConfig)
        {
            float startPwm = 0;
            float newTempStopFanFullSpeed = 0;

            CalculatePwm(originalFanConfig.Slope, 
                originalFanConfig.TemperatureLimitValueOfFanStart, 
                originalFanConfig.StartPWM, 
                originalFanConfig.TemperatureLimitValueOfFanFullSpeed, 
                out startPwm);

            CalculateExtendedTemperature(originalFanConfig.Slope,
                originalFanConfig.TemperatureLimitValueOfFanFullSpeed,
                startPwm,
                VAL_DEFAULT_INCREASE_PWM_STEP,
                out newTempStopFanFullSpeed);

            // Unlike the other Retrieve methods, this one also copies FanSpeed.
            newFanConfig.TemperatureLimitValueOfFanOff = originalFanConfig.TemperatureLimitValueOfFanOff;
            newFanConfig.TemperatureLimitValueOfFanStart = originalFanConfig.TemperatureLimitValueOfFanStart;
            newFanConfig.TemperatureLimitValueOfFanFullSpeed = originalFanConfig.TemperatureLimitValueOfFanFullSpeed;
            newFanConfig.StartPWM = originalFanConfig.StartPWM;
            newFanConfig.Slope = originalFanConfig.Slope;
            newFanConfig.DeltaTemperature = originalFanConfig.DeltaTemperature;
            newFanConfig.TargetZoneBoundary = originalFanConfig.TargetZoneBoundary;
            newFanConfig.FanSpeed = originalFanConfig.FanSpeed;
            // Replaces the full-speed limit copied above; the byte cast truncates the float, so
            // 68.3 becomes 68.
            newFanConfig.TemperatureLimitValueOfFanFullSpeed = (byte)(newTempStopFanFullSpeed);
        }

        /// <summary>
        /// Splits one curve in two. S1 is the original rising segment, and S2 is a flat segment
        /// that starts at the full-speed temperature with the PWM the curve reaches there. Fields
        /// not assigned here, such as FanSpeed, keep the caller's values.
        /// </summary>
        protected void RetrieveProtectValue(ref SmartGuardianFanConfig originalFanConfig, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2)
        {
            double pwmS2ExtendValue = 0;

            fanConfigS1.TemperatureLimitValueOfFanOff = originalFanConfig.TemperatureLimitValueOfFanOff;
            fanConfigS1.TemperatureLimitValueOfFanStart = originalFanConfig.TemperatureLimitValueOfFanStart;
            fanConfigS1.TemperatureLimitValueOfFanFullSpeed = originalFanConfig.TemperatureLimitValueOfFanFullSpeed;
            fanConfigS1.StartPWM = originalFanConfig.StartPWM;
            fanConfigS1.Slope = originalFanConfig.Slope;
            fanConfigS1.DeltaTemperature = originalFanConfig.DeltaTemperature;
            fanConfigS1.TargetZoneBoundary = originalFanConfig.TargetZoneBoundary;

            fanConfigS2.TemperatureLimitValueOfFanOff = originalFanConfig.TemperatureLimitValueOfFanOff;
            fanConfigS2.TemperatureLimitValueOfFanStart = originalFanConfig.TemperatureLimitValueOfFanFullSpeed;
            fanConfigS2.TemperatureLimitValueOfFanFullSpeed = originalFanConfig.TemperatureLimitValueOfFanFullSpeed;
            fanConfigS2.Slope = 0;
            fanConfigS2.DeltaTemperature = originalFanConfig.DeltaTemperature;
            fanConfigS2.TargetZoneBoundary = originalFanConfig.TargetZoneBoundary;
            // The PWM at the full-speed temperature: slope 3 over 40 to 60, starting from 100,
            // gives 160, while slope 10 would give 300, which the cap below turns into 255.
            pwmS2ExtendValue = (originalFanConfig.Slope * (originalFanConfig.TemperatureLimitValueOfFanFullSpeed - originalFanConfig.TemperatureLimitValueOfFanStart) + originalFanConfig.StartPWM);
            // The value is capped at 255 before it is rounded and cast to byte.
            fanConfigS2.StartPWM = (byte)Math.Round(Math.Min(pwmS2ExtendValue, 255));
        }

        /// <summary>
        /// Three-segment form: S1 and S2 are built as in the two-segment overload, and S3 is an
        /// identical flat segment, so both later segments hold the PWM reached at full speed.
        /// </summary>
        protected void RetrieveProtectValue(ref SmartGuardianFanConfig originalFanConfig, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2, ref SmartGuardianFanConfig fanConfigS3)
        {
            double pwmS2ExtendValue = 0;

            try
            {
                //SF2
                fanConfigS1.TemperatureLimitValueOfFanOff = originalFanConfig.TemperatureLimitValueOfFanOff;
                fanConfigS1.TemperatureLimitValueOfFanStart = originalFanConfig.TemperatureLimitValueOfFanStart;
                fanConfigS1.TemperatureLimitValueOfFanFullSpeed = originalFanConfig.TemperatureLimitValueOfFanFullSpeed;
                fanConfigS1.StartPWM = originalFanConfig.StartPWM;
                fanConfigS1.Slope = originalFanConfig.Slope;
                fanConfigS1.DeltaTemperature = originalFanConfig.DeltaTemperature;
                fanConfigS1.TargetZoneBoundary = originalFanConfig.TargetZoneBoundary;

                //SF3
                fanConfigS2.TemperatureLimitValueOfFanOff = originalFanConfig.TemperatureLimitValueOfFanOff;
                fanConfigS2.TemperatureLimitValueOfFanStart = originalFanConfig.TemperatureLimitValueOfFanFullSpeed;
                fanConfigS2.TemperatureLimitValueOfFanFullSpeed = originalFanConfig.TemperatureLimitValueOfFanFullSpeed;
                fanConfigS2.Slope = 0;
                fanConfigS2.DeltaTemperature = originalFanConfig.DeltaTemperature;
                fanConfigS2.TargetZoneBoundary = originalFanConfig.TargetZoneBoundary;
                pwmS2ExtendValue = (originalFanConfig.Slope * (originalFanConfig.TemperatureLimitValueOfFanFullSpeed - originalFanConfig.TemperatureLimitValueOfFanStart) + originalFanConfig.StartPWM);
                fanConfigS2.StartPWM = (byte)Math.Round(Math.Min(pwmS2ExtendValue, 255));

                //SF4
                fanConfigS3.TemperatureLimitValueOfFanOff = originalFanConfig.TemperatureLimitValueOfFanOff;
                fanConfigS3.TemperatureLimitValueOfFanStart = originalFanConfig.TemperatureLimitValueOfFanFullSpeed;
                fanConfigS3.TemperatureLimitValueOfFanFullSpeed = originalFanConfig.TemperatureLimitValueOfFanFullSpeed;
                fanConfigS3.Slope = 0;
                fanConfigS3.DeltaTemperature = originalFanConfig.DeltaTemperature;
                fanConfigS3.TargetZoneBoundary = originalFanConfig.TargetZoneBoundary;
                // Reuses the S2 computation, so S2 and S3 always get the same StartPWM.
                fanConfigS3.StartPWM = (byte)Math.Round(Math.Min(pwmS2ExtendValue, 255));
            }
            catch (Exception)
            {
                throw;
            }
        }

        //it init the dynamic fan speed control.
        protected void RetrieveProtectValueEx(ref SmartGuardianFanConfig originalFanConfig, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2, ref SmartGuardianFanConfig fanConfigS3)
        {
            int increaseTempStep = 0;
            float pwmExtendValue = 0;
            float pwmExtendS2Value = 0;
            float pwmExtendS3Value = 0;
            float newSlope = 0;

            try
            {
                //SF2
                fanConfigS1.TemperatureLimitValueOfFanOff = originalFanConfig.TemperatureLimitValueOfFanOff;
                fanConfigS1.TemperatureLimitValueOfFanStart = originalFanConfig.TemperatureLimitValueOfFanStart;
                fanConfigS1.TemperatureLimitValueOfFanFullSpeed = originalFanConfig.TemperatureLimitValueOfFanFullSpeed;
                fanConfigS1.StartPWM = originalFanConfig.StartPWM;
                fanConfigS1.Slope = originalFanConfig.Slope;
                fanConfigS1.DeltaTemperature = originalFanConfig.DeltaTemperature;
                fanConfigS1.TargetZoneBoundary = originalFanConfig.TargetZoneBoundary;

                // Adds temperature steps of 4 past full speed: S2 runs from full speed to full
                // speed + 4, and S3 from there to full speed + 8. With full speed 60, S2 covers 60
                // to 64 and S3 covers 64 to 68.
                increaseTempStep = originalFanConfig.TemperatureLimitValueOfFanFullSpeed + 4;

                //SF3
                fanConfigS2.TemperatureLimitValueOfFanOff = originalFanConfig.TemperatureLimitValueOfFanOff;
                fanConfigS2.TemperatureLimitValueOfFanStart = originalFanConfig.TemperatureLimitValueOfFanFullSpeed;
                fanConfigS2.TemperatureLimitValueOfFanFullSpeed = (byte)increaseTempStep;
                fanConfigS2.DeltaTemperature = originalFanConfig.DeltaTemperature;
                fanConfigS2.TargetZoneBoundary = originalFanConfig.TargetZoneBoundary;

                // The PWM the original curve reaches at full speed, for example 160 for slope 3
                // from PWM 100 at 40 with full speed at 60.
                pwmExtendValue = (originalFanConfig.Slope * (originalFanConfig.TemperatureLimitValueOfFanFullSpeed - originalFanConfig.TemperatureLimitValueOfFanStart) + originalFanConfig.StartPWM);

                fanConfigS2.StartPWM = (byte)Math.Round(Math.Min(pwmExtendValue, 255));

                // S2 ends 4 PWM higher, capped at 255, so in the uncapped case its slope is 4 over
                // 4, which is 1: from 160 at 60 up to 164 at 64.
                pwmExtendS2Value = pwmExtendValue + 4;

                if (pwmExtendS2Value > 255)
                {
                    pwmExtendS2Value = 255;
                }

                // The start point uses the unrounded float PWM, not the byte stored in StartPWM.
                CalculateSlope(fanConfigS2.TemperatureLimitValueOfFanStart,
                            pwmExtendValue,
                            fanConfigS2.TemperatureLimitValueOfFanFullSpeed,
                            pwmExtendS2Value,
                            out newSlope);
                fanConfigS2.Slope = newSlope;

                //SF4

                fanConfigS3.TemperatureLimitValueOfFanOff = originalFanConfig.TemperatureLimitValueOfFanOff;
                fanConfigS3.TemperatureLimitValueOfFanStart = (byte)(increaseTempStep);

                increaseTempStep += 4;
                fanConfigS3.TemperatureLimitValueOfFanFullSpeed = (byte)(increaseTempStep);
                fanConfigS3.DeltaTemperature = originalFanConfig.DeltaTemperature;
                fanConfigS3.TargetZoneBoundary = originalFanConfig.TargetZoneBoundary;

                // S3 starts where S2 ends, 164 in the example, again capped at 255.
                pwmExtendS3Value = pwmExtendValue + 4;

                if (pwmExtendS3Value > 255)
                {
                    pwmExtendS3Value = 255;
                }

                fanConfigS3.StartPWM = (byte)Math.Round(pwmExtendS3Value);

                // S3 climbs from its start PWM to 255 over 4 temperature steps: from 164 at 64 to
                // 255 at 68 gives a slope of 22.75. A start already at 255 gives slope 0 through
                // CalculateSlope's equal-y rule.
                CalculateSlope(fanConfigS3.TemperatureLimitValueOfFanStart,
                            fanConfigS3.StartPWM,
                            fanConfigS3.TemperatureLimitValueOfFanFullSpeed,
                            255,
                            out newSlope);
                fanConfigS3.Slope = newSlope;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
