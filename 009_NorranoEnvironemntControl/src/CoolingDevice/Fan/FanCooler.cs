/*
 * Defines the common shape of the fan regulators. Derived classes set the counts and implement the
 * per-board members against the chip in m_iteMgr, while this base only does arithmetic on
 * SmartGuardianFanConfig objects and never touches hardware. RetrieveProtectValue turns one stored
 * curve into a list of stages that a caller can write one by one.
 * RetrieveProtectValueForExtendedTemperature stretches a single curve. Both read their source only
 * through a fresh object made by Copy.
 */
using System;
using System.Collections.Generic;
using Norrano.EnvironemntControl.Sensor;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan
{
    /// <summary>
    /// Base of the fan regulators: the chip they drive, their counts, the members each regulator
    /// implements for its boards, and the curve maths they share (one SmartGuardian curve spread
    /// over several slope stages, and the full-speed point moved out for extended temperatures).
    /// </summary>
    internal abstract class FanCooler
    {
        #region Constants
        /// <summary>
        /// Wait between two chip searches, in milliseconds.
        /// </summary>
        protected const int VAL_MAX_IT87XXFINDER_RETRY_WAITTIME = 1000;
        /// <summary>
        /// PWM rise that moves the full-speed temperature of an extended curve (VAL_SLOPE_STAGE_STEP
        /// is the rise of each slope stage).
        /// </summary>
        protected const int VAL_DEFAULT_INCREASE_PWM_STEP = 51;
        /// <summary>
        /// Serves as both the ℃ width and the PWM rise of each extra stage, so those stages have
        /// slope 1 until a 255 cap flattens them.
        /// </summary>
        protected const int VAL_SLOPE_STAGE_STEP = 4;
        #endregion

        /// <summary>
        /// Chip access used by the derived regulators; this base neither reads nor assigns it.
        /// </summary>
        protected IT87XX m_iteMgr;

        #region Properties
        /// <summary>
        /// The counts and limits below are set only by derived classes; UsingExtendedTemperature is
        /// the one any caller may set.
        /// </summary>
        public bool IsSupported { get; protected set; }
        public int FanControlCount { get; protected set; }
        public int FanCount { get; protected set; }
        public int TemperatureCount { get; protected set; }
        public int MaxSlopeCount { get; protected set; }
        public int MaxPwmValue { get; protected set; }
        public bool UsingExtendedTemperature { get; set; }
        #endregion

        #region Abstract members
        /// <summary>
        /// The four overloads write a fan control's curve; what slopeIndex and bCalibrateMode
        /// select is left to each derived class.
        /// </summary>
        public abstract void SetProtectValue(int fanControlIndex, ref SmartGuardianFanConfigCollection smartGuardianFanConfigs);
        public abstract void SetProtectValue(int fanControlIndex, int slopeIndex, ref SmartGuardianFanConfigCollection smartGuardianFanConfigs);
        public abstract void SetProtectValue(int fanControlIndex, bool bCalibrateMode, ref SmartGuardianFanConfigCollection smartGuardianFanConfigs);
        public abstract void SetProtectValue(int fanControlIndex, int slopeIndex, bool bCalibrateMode, ref SmartGuardianFanConfigCollection smartGuardianFanConfigs);
        public abstract void GetProtectValue(int fanControlIndex, ref SmartGuardianFanConfigCollection pSmartGuardianFanConfigs);
        public abstract void SetProtectValue(int fanControlIndex, ref SmartGuardianFanConfig smartGuardianFanConfig);
        public abstract void GetProtectValue(int fanControlIndex, ref SmartGuardianFanConfig pSmartGuardianFanConfig);
        public abstract void GetCpuFanSpeed(out float fanSpeed);
        public abstract void GetFanSpeed(int fanIndex, out float fanSpeed);
        public abstract void GetFanSpeed(int fanIndex, bool bSwitchFanIndex, out float fanSpeed);
        public abstract void GetFanDisplayName(int fanIndex, out string pDisplayName);
        public abstract void GetFanControlDisplayName(int fanControlIndex, out string displayName);
        public abstract void SetCalibrationPwm(int fanControlIndex, byte pwmPercentage);
        public abstract void ResetCalibrationPwm();
        public abstract void SetFanSpeedFixedMode(int fanControlIndex, byte pwmPercentage);
        public abstract bool IsRequireSoftwareMonitor(int fanControlIndex);
        public abstract void GetTemperature(int temperatureIndex, out float targetTemperature);
        public abstract void GetTemperatureInputSelection(int fanControlIndex, ref FanTemperatureInput pTemperatureInputSelection);
        public abstract void GetTemperatureDisplayName(int temperatureIndex, out string pDisplayName);
        public abstract void GetHardwareMonitorDatas(ref List<float> pTemperatureDatas, ref List<float> pFanSpeedDatas);
        #endregion

        #region Curve maths
        /// <summary>
        /// Spreads one curve over maxSlopeCount stages: the curve itself, then stages that each
        /// start where the one before reaches full speed, 4 ℃ further and 4 PWM higher (at most
        /// 255).
        /// </summary>
        protected void RetrieveProtectValue(ref SmartGuardianFanConfig originalFanConfig, int maxSlopeCount, ref SmartGuardianFanConfigCollection pSmartGuardianFanConfigs)
        {
            // A null collection is replaced through the ref parameter and an existing one is
            // emptied, so stages from an earlier call never remain.
            if (pSmartGuardianFanConfigs == null)
                pSmartGuardianFanConfigs = new SmartGuardianFanConfigCollection();
            pSmartGuardianFanConfigs.Clear();
            // Zero or a negative count leaves the collection empty.
            if (maxSlopeCount <= 0) return;

            // Stage 0 is the original curve, held as a separate object so later edits to the list
            // leave originalFanConfig alone.
            SmartGuardianFanConfig stage = Copy(originalFanConfig);
            pSmartGuardianFanConfigs.Add(stage);

            // PWM the original curve reaches at its full-speed temperature, where the first extra
            // stage starts. Example: start 40 ℃, full speed 60 ℃, StartPWM 100, slope 2 gives 2 ×
            // 20 + 100 = 140.
            float pwm = originalFanConfig.Slope * (originalFanConfig.TemperatureLimitValueOfFanFullSpeed - originalFanConfig.TemperatureLimitValueOfFanStart) + originalFanConfig.StartPWM;
            for (int i = 1; i < maxSlopeCount; i++)
            {
                // Each extra stage copies the original, so fan-off temperature, delta temperature,
                // target zone and fan speed stay those of the original curve.
                SmartGuardianFanConfig next = Copy(originalFanConfig);
                next.TemperatureLimitValueOfFanStart = stage.TemperatureLimitValueOfFanFullSpeed;
                // Continuing the example: stage 1 runs from 60 to 64 ℃ starting at PWM 140, and
                // stage 2 runs from 64 to 68 ℃ starting at 144.
                next.TemperatureLimitValueOfFanFullSpeed = (byte)Math.Min(255, stage.TemperatureLimitValueOfFanFullSpeed + VAL_SLOPE_STAGE_STEP);
                next.StartPWM = (byte)Math.Min(255, Math.Round(pwm));
                float nextPwm = Math.Min(255, pwm + VAL_SLOPE_STAGE_STEP);
                // Slope is the PWM rise over the ℃ span, 4 / 4 = 1 in the example. Once the
                // temperature cap makes the span zero, the slope is 0 and no division by zero
                // happens; once the PWM cap makes the rise zero, the slope is also 0.
                next.Slope = (next.TemperatureLimitValueOfFanFullSpeed == next.TemperatureLimitValueOfFanStart) ? 0
                    : (nextPwm - pwm) / (next.TemperatureLimitValueOfFanFullSpeed - next.TemperatureLimitValueOfFanStart);
                pSmartGuardianFanConfigs.Add(next);
                // stage and pwm carry this stage's end into the next iteration; each StartPWM is
                // rounded from the unrounded running pwm.
                stage = next;
                pwm = nextPwm;
            }
        }

        /// <summary>
        /// Copies the curve into newFanConfig with its full-speed temperature moved out to where the
        /// same slope has risen by a further VAL_DEFAULT_INCREASE_PWM_STEP (PWM at most 255).
        /// </summary>
        protected void RetrieveProtectValueForExtendedTemperature(ref SmartGuardianFanConfig originalFanConfig, ref SmartGuardianFanConfig newFanConfig)
        {
            // Reading only from this copy keeps the result right even when both ref parameters
            // name the same object.
            SmartGuardianFanConfig copy = Copy(originalFanConfig);
            // Fields are written into the caller's existing object, so newFanConfig must not be
            // null.
            newFanConfig.TemperatureLimitValueOfFanOff = copy.TemperatureLimitValueOfFanOff;
            newFanConfig.TemperatureLimitValueOfFanStart = copy.TemperatureLimitValueOfFanStart;
            newFanConfig.StartPWM = copy.StartPWM;
            newFanConfig.Slope = copy.Slope;
            newFanConfig.DeltaTemperature = copy.DeltaTemperature;
            newFanConfig.TargetZoneBoundary = copy.TargetZoneBoundary;
            newFanConfig.FanSpeed = copy.FanSpeed;
            newFanConfig.TemperatureLimitValueOfFanFullSpeed = copy.TemperatureLimitValueOfFanFullSpeed;
            // A flat curve never reaches a higher PWM, so its full-speed temperature is kept;
            // returning here also avoids dividing by zero below.
            if (copy.Slope == 0) return;

            float fullSpeedPwm = copy.Slope * (copy.TemperatureLimitValueOfFanFullSpeed - copy.TemperatureLimitValueOfFanStart) + copy.StartPWM;
            float targetPwm = Math.Min(255, fullSpeedPwm + VAL_DEFAULT_INCREASE_PWM_STEP);
            // Example: start 40 ℃, full speed 60 ℃, StartPWM 100, slope 2 gives full-speed PWM 140
            // and target 191. The new full speed is (191 − 140) / 2 + 60 = 85.5, truncated to 85.
            // Near the cap the rise shrinks: from 230 the target is only 255.
            newFanConfig.TemperatureLimitValueOfFanFullSpeed = (byte)Math.Min(255, (targetPwm - fullSpeedPwm) / copy.Slope + copy.TemperatureLimitValueOfFanFullSpeed);
        }

        /// <summary>
        /// Field-by-field copy, so the helpers above never share an object with their input.
        /// </summary>
        private static SmartGuardianFanConfig Copy(SmartGuardianFanConfig source)
        {
            return new SmartGuardianFanConfig
            {
                TemperatureLimitValueOfFanOff = source.TemperatureLimitValueOfFanOff,
                TemperatureLimitValueOfFanStart = source.TemperatureLimitValueOfFanStart,
                TemperatureLimitValueOfFanFullSpeed = source.TemperatureLimitValueOfFanFullSpeed,
                StartPWM = source.StartPWM,
                Slope = source.Slope,
                DeltaTemperature = source.DeltaTemperature,
                TargetZoneBoundary = source.TargetZoneBoundary,
                FanSpeed = source.FanSpeed
            };
        }
        #endregion
    }
}
