/*
 * Declares a fan calibration contract keyed by fan control index. Percentages are passed as bytes
 * and conversions come back through out parameters. EnableCalibrateStatus sets a Boolean flag that
 * IsEnableCalibrateStatus reads.
 */
using System;
using Norrano.EnvironemntControl.Sensor;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan
{
    public interface IFanCalibrate
    {
        void SetCalibrationPwm(int fanCtrlIndex, byte pwmPercentage);
        void ResetCalibrationPwm();

        void SetFanSpeedFixedMode(int fanCtrlIndex, byte pwmPercentage);

        void ConvertPwm2Percetage(int dutyCycle, out int dutyCyclePercetage);

        void ConvertPercetage2Pwm(int dutyCyclePercetage, out int dutyCycle);

        void EnableCalibrateStatus(Boolean bEnable);

        Boolean IsEnableCalibrateStatus();
    }
}
