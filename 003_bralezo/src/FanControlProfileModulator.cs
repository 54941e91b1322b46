/*
 * Builds two-segment fan curves for three presets, standard, silent and turbo, as pairs of
 * SmartGuardianFanConfig values of the kind the profile classes store. Each segment gets
 * temperature limits, a starting PWM converted from a duty percentage by CalculatePwm, and a slope
 * from CalculateSlope toward the next breakpoint's PWM. The second segment always rises to PWM 255
 * at 60 degrees. The overloads that take a FanSpeedDataCollection replace the fixed duty
 * percentages with one measured by RetrieveDutyPowerPercetage plus a per-mode offset, falling back
 * to the defaults when the collection is empty. The class keeps no state between calls; results go
 * only into the caller's ref arguments.
 */
using System;
using System.Linq;
using bralezo.Sensor;
using bralezo.ECMethods;
using Norrano.EnvironemntControl.Sensor;
using Norrano.EnvironemntControl.CoolingDevice.Fan;

namespace bralezo
{
    public class FanControlProfileModulator
    {
        #region Internal Member
        
        #region Private Constants

        /// <summary>
        /// Temperature breakpoints: 0 is written as the fan-off limit, 20 starts the first segment,
        /// 50 ends it and starts the second, and 60 is where the second reaches PWM 255.
        /// </summary>
        private const int VAL_TEMPERATURE_ONE = 0;
        private const int VAL_TEMPERATURE_TWO = 20;
        private const int VAL_TEMPERATURE_THREE = 50;
        private const int VAL_TEMPERATURE_FOUR = 60;
        private const int VAL_TEMPERATURE_FIVE = 100;

        /// <summary>
        /// Duty percentage RetrieveDutyPowerPercetage returns for an empty sample collection.
        /// </summary>
        private const int VAL_DUTYPOWER_DEFAULT_START2 = 30;

        /// <summary>
        /// Per-mode duty percentages: START2 is the duty at 20 degrees and START3 the duty at 50,
        /// both converted to PWM by CalculatePwm. Turbo uses 100 for both, which gives 255 at each
        /// end and flat slopes of 0.
        /// </summary>
        private const int VAL_DUTYPOWER_DEFAULT_STANDARD_START2 = 30;
        private const int VAL_DUTYPOWER_DEFAULT_STANDARD_START3 = 50;
        private const int VAL_DUTYPOWER_DEFAULT_SILENT_START2 = 30;
        private const int VAL_DUTYPOWER_DEFAULT_SILENT_START3 = 40;
        private const int VAL_DUTYPOWER_DEFAULT_TURBO_START2 = 100;
        private const int VAL_DUTYPOWER_DEFAULT_TURBO_START3 = 100;

        #endregion
        
        #region Private Methods
        /// <summary>
        /// Slope of the line through (x1, y1) and (x2, y2), here the PWM change per degree, rounded
        /// to two decimals.
        /// </summary>
        private float CalculateSlope(float x1, 
                                     float y1, 
                                     float x2, 
                                     float y2) 
        {

            float k = 0.0f;       // Slope
            float roundedK = 0.0f;

            // The all-zero case returns 0 instead of computing 0/0; any other x1 == x2 is not
            // caught, and float division then yields infinity or NaN rather than an exception.
            if (x1 == 0.0f && y1 == 0.0f && x2 == 0.0f && y2 == 0.0f)
            {
                return roundedK;
            }
                
            k = (y2 - y1) / (x2 - x1);

            // Example: from PWM 89 at 20 to 115 at 50, k = 26 / 30 = 0.8667, stored as 0.87;
            // halves round away from zero rather than to even.
            roundedK = (float)Math.Round(k, 2, MidpointRounding.AwayFromZero);   // The default round type is MidpointRounding.ToEven

            return roundedK;
            
        }

        /// <summary>
        /// Converts a duty percentage to a PWM byte on a 0 to 255 scale.
        /// </summary>
        private byte CalculatePwm(int dutyPowerPercetage) 
        {
            double dCalculatedPwm = 0.0d; // Calculation result of PWM
            double dDurtyPowerPercetage = 0.0d;  // Durty power percetage
            double dMaxPWM = 0.0d;               // The maximum of PWM
            double dMaxDutyPowerPercetage = 0.0d; // The maximum of durty power percetage
            byte calculatedPwm = 0;

            

            // Zero returns 0 directly, the same value the formula would give.
            if (dutyPowerPercetage == 0)
            {
                return calculatedPwm;
            }

            dDurtyPowerPercetage = dutyPowerPercetage;
            dMaxPWM = (double)MAX_PWM;
            dMaxDutyPowerPercetage = 100.0d;
            // PWM = 255 / 100 * percentage, capped at 255: 35 gives 89.25, and 120 would give 306,
            // capped to 255, which keeps the byte cast below in range.
            dCalculatedPwm = Math.Min((dMaxPWM / dMaxDutyPowerPercetage) * dDurtyPowerPercetage, dMaxPWM);

            // 89.25 rounds to 89 and 114.75 to 115; halves go away from zero.
            calculatedPwm = (byte)Math.Round(dCalculatedPwm, 0, MidpointRounding.AwayFromZero);

            return calculatedPwm;

        }

		/// <summary>
		/// Scans consecutive sample pairs for the first point where the RPM drop to the next sample
		/// is under FanSpeedSampleRPMDifference.SECOND, at least four samples in and at or below
		/// FanSpeedTargetRPM.MIN. It returns the duty percentage recorded on the sample just before
		/// that point.
		/// </summary>
		private int RetrieveDutyPowerPercetage(ref FanSpeedDataCollection fanSpeedDatas) 
		{
            int pwmPercetage = 0;
            int fanSpeedDataCount = 0;
            int index = 0;
            float diffRpm = 0.0f;

            pwmPercetage = VAL_DUTYPOWER_DEFAULT_START2;

            // An empty collection returns the 30 percent default without indexing.
            if (fanSpeedDatas.Count == 0)
            {
                return pwmPercetage;
            }

            fanSpeedDataCount = fanSpeedDatas.Count;

            // The loop stops one short of the end because each step reads sample i + 1.
            for (int i = 0; i < (fanSpeedDataCount - 1); i++)
			{
                FanSpeedData targetRPM = fanSpeedDatas[i];
                FanSpeedData nextRPM = fanSpeedDatas[i + 1];

                diffRpm = targetRPM.RPM - nextRPM.RPM;

                // i >= 3 skips the first three pairs. Because a match sets index to i - 1, a found
                // index is always at least 2, so index 0 afterwards reliably means nothing
                // matched. Example: a first match at i = 5 compares samples 5 and 6 and selects
                // sample 4.
                if (diffRpm < (float)FanSpeedSampleRPMDifference.SECOND
					&& i >= 3
					&& targetRPM.RPM <= (float)FanSpeedTargetRPM.MIN)
                {
                    // The stable RPM was retrieved
                    index = i - 1;
                    break;
                }
            }

            //Set default value if the index isn't found
            if (index == 0)
            {
                // Without a match, the sample FanSpeedSampleIndex.LAST_2 positions from the end is
                // used.
                index = fanSpeedDataCount - (int)FanSpeedSampleIndex.LAST_2;
            }

            pwmPercetage = (int)fanSpeedDatas[index].PwmPercetage;

          return pwmPercetage;

        }

        #endregion
        
        #endregion

        private const int MAX_PWM = 255;
        /// <summary>
        /// Builds the standard preset from fixed duties of 30 and 50 percent. Segment one runs from
        /// the START2 PWM at 20 degrees toward the START3 PWM at 50; segment two runs from the
        /// START3 PWM at 50 to 255 at 60.
        /// </summary>
        public void GetStandardModeProfile(ref SmartGuardianFanConfig fanConfigS1,
                                           ref SmartGuardianFanConfig fanConfigS2) 
        {

            #region Set first range profile into fan control structure
            // Set 20~50 temperature range profile
            fanConfigS1.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS1.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_TWO;
            fanConfigS1.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_THREE;
            fanConfigS1.StartPWM = this.CalculatePwm(VAL_DUTYPOWER_DEFAULT_STANDARD_START2);
            fanConfigS1.DeltaTemperature = (byte)StandardSettingFanRes.TEMPERATURE_TOLERANCE; // Resolution of limit temperature
            fanConfigS1.TargetZoneBoundary = (byte)StandardSettingFanRes.TARGET_ZONE_BOUNDARY;      // Zone boundary
            // The slope targets the second segment's StartPWM, so both segments aim at the same
            // PWM at 50 degrees.
            fanConfigS1.Slope = this.CalculateSlope(fanConfigS1.TemperatureLimitValueOfFanStart,
                                                    (float)fanConfigS1.StartPWM,
                                                    fanConfigS1.TemperatureLimitValueOfFanFullSpeed,
                                                    this.CalculatePwm(VAL_DUTYPOWER_DEFAULT_STANDARD_START3)
                                                    );
            #endregion

            #region Set second range profile into fan control structure
            // Set 50~60 temperature range profile
            fanConfigS2.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS2.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_THREE;
            fanConfigS2.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_FOUR;
            fanConfigS2.StartPWM = this.CalculatePwm(VAL_DUTYPOWER_DEFAULT_STANDARD_START3);
            fanConfigS2.DeltaTemperature = (byte)StandardSettingFanRes.TEMPERATURE_TOLERANCE; // Resolution of limit temperature
            fanConfigS2.TargetZoneBoundary = (byte)StandardSettingFanRes.TARGET_ZONE_BOUNDARY;      // Zone boundary
            // The final segment climbs from its StartPWM to MAX_PWM over 10 degrees, so its slope
            // is (255 - StartPWM) / 10.
            fanConfigS2.Slope = this.CalculateSlope(fanConfigS2.TemperatureLimitValueOfFanStart,
                                                    (float)fanConfigS2.StartPWM,
                                                    fanConfigS2.TemperatureLimitValueOfFanFullSpeed,
                                                    (float)MAX_PWM);
			#endregion

        }

        /// <summary>
        /// Measured variant: with samples, the first segment starts at the measured duty and the
        /// boundary duty is 20 points higher; with no samples, the standard defaults of 30 and 50
        /// are used.
        /// </summary>
        public void GetStandardModeProfile(ref FanSpeedDataCollection fanSpeedDatas, 
                                           ref SmartGuardianFanConfig fanConfigS1,
                                           ref SmartGuardianFanConfig fanConfigS2) 
        {

            int pwmPercetage = 0;
            int dutyOffset = 0;
            int startPwm = 0;
            int startPwm2 = 0;

            #region Retrieve pwm percentage from fan speed data collection
            if (fanSpeedDatas.Count == 0)
            {
                startPwm = VAL_DUTYPOWER_DEFAULT_STANDARD_START2;
                startPwm2 = VAL_DUTYPOWER_DEFAULT_STANDARD_START3;
            }
            else
            {
                pwmPercetage = this.RetrieveDutyPowerPercetage(ref fanSpeedDatas);
                // The offset reuses VAL_TEMPERATURE_TWO's value of 20 as a duty-percentage step,
                // not a temperature. Example: a measured 35 percent gives duties 35 and 55, PWM 89
                // and 140, a first slope of 51 / 30 = 1.7 and a second of (255 - 140) / 10 = 11.5.
                dutyOffset = VAL_TEMPERATURE_TWO;
                startPwm = pwmPercetage;
                // Sums above 100 percent are capped to 255 by CalculatePwm; for example, 90 + 20
                // gives 255.
                startPwm2 = pwmPercetage + dutyOffset;
            }
            #endregion
            
            #region Set first range profile into fan control structure
            // Set 20~50 temperature range profile
            fanConfigS1.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS1.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_TWO;
            fanConfigS1.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_THREE;
            fanConfigS1.StartPWM = this.CalculatePwm(startPwm);
            fanConfigS1.DeltaTemperature = (byte)StandardSettingFanRes.TEMPERATURE_TOLERANCE; // Resolution of limit temperature
            fanConfigS1.TargetZoneBoundary = (byte)StandardSettingFanRes.TARGET_ZONE_BOUNDARY;      // Zone boundary
            // Aims at CalculatePwm(startPwm2), the same value the second segment starts from
            // below, so the segments meet at 50 degrees.
            fanConfigS1.Slope = this.CalculateSlope(fanConfigS1.TemperatureLimitValueOfFanStart,
                                                    (float)fanConfigS1.StartPWM,
                                                    fanConfigS1.TemperatureLimitValueOfFanFullSpeed,
                                                    this.CalculatePwm(startPwm2)
                                                    );
            #endregion
            
            #region Set second range profile into fan control structure
            // Set 50~60 temperature range profile
            fanConfigS2.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS2.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_THREE;
            fanConfigS2.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_FOUR;
            fanConfigS2.StartPWM = this.CalculatePwm(startPwm2);
            fanConfigS2.DeltaTemperature = (byte)StandardSettingFanRes.TEMPERATURE_TOLERANCE; // Resolution of limit temperature
            fanConfigS2.TargetZoneBoundary = (byte)StandardSettingFanRes.TARGET_ZONE_BOUNDARY;      // Zone boundary
            fanConfigS2.Slope = this.CalculateSlope(fanConfigS2.TemperatureLimitValueOfFanStart,
                                                    (float)fanConfigS2.StartPWM,
                                                    fanConfigS2.TemperatureLimitValueOfFanFullSpeed,
                                                    (float)MAX_PWM);
			#endregion

        }

        /// <summary>
        /// Silent preset with fixed duties of 30 and 40 percent, built like the standard preset but
        /// with SilentSettingFanRes tolerance and boundary values.
        /// </summary>
        public void GetSilentModeProfile(ref SmartGuardianFanConfig fanConfigS1,
                                         ref SmartGuardianFanConfig fanConfigS2) 
        {
            #region Set first range profile into fan control structure
            // Set 20~50 temperature range profile
            fanConfigS1.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS1.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_TWO;
            fanConfigS1.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_THREE;
            fanConfigS1.StartPWM = this.CalculatePwm(VAL_DUTYPOWER_DEFAULT_SILENT_START2);
            fanConfigS1.DeltaTemperature = (byte)SilentSettingFanRes.TEMPERATURE_TOLERANCE; ;      // Resolution of limit temperature
            fanConfigS1.TargetZoneBoundary = (byte)SilentSettingFanRes.TARGET_ZONE_BOUNDARY;      // Zone boundary
            fanConfigS1.Slope = this.CalculateSlope(fanConfigS1.TemperatureLimitValueOfFanStart,
                                                    (float)fanConfigS1.StartPWM,
                                                    fanConfigS1.TemperatureLimitValueOfFanFullSpeed,
                                                    this.CalculatePwm(VAL_DUTYPOWER_DEFAULT_SILENT_START3)
                                                    );
            #endregion

            #region Set second range profile into fan control structure
            // Set 50~60 temperature range profile
            fanConfigS2.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS2.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_THREE;
            fanConfigS2.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_FOUR;
            fanConfigS2.StartPWM = this.CalculatePwm(VAL_DUTYPOWER_DEFAULT_SILENT_START3);
            fanConfigS2.DeltaTemperature = (byte)SilentSettingFanRes.TEMPERATURE_TOLERANCE; ;      // Resolution of limit temperature
            fanConfigS2.TargetZoneBoundary = (byte)SilentSettingFanRes.TARGET_ZONE_BOUNDARY;      // Zone boundary
            fanConfigS2.Slope = this.CalculateSlope(fanConfigS2.TemperatureLimitValueOfFanStart,
                                                    (float)fanConfigS2.StartPWM,
                                                    fanConfigS2.TemperatureLimitValueOfFanFullSpeed,
                                                    (float)MAX_PWM);
			#endregion

        }

        /// <summary>
        /// Measured silent variant: the boundary duty is only 10 points above the measured one, and
        /// the 30 and 40 defaults apply when there are no samples.
        /// </summary>
        public void GetSilentModeProfile(ref FanSpeedDataCollection fanSpeedDatas,
                                         ref SmartGuardianFanConfig fanConfigS1,
                                         ref SmartGuardianFanConfig fanConfigS2) 
        {
            int pwmPercetage = 0;
            int dutyOffset = 0;
            int startPwm = 0;
            int startPwm2 = 0;
            #region Retrieve pwm percentage from fan speed data collection
            if (fanSpeedDatas.Count == 0)
            {
                startPwm = VAL_DUTYPOWER_DEFAULT_SILENT_START2;
                startPwm2 = VAL_DUTYPOWER_DEFAULT_SILENT_START3;
            }
            else
            {
                pwmPercetage = this.RetrieveDutyPowerPercetage(ref fanSpeedDatas);
                // Example: a measured 35 percent gives PWM 89 and 115, a first slope of 26 / 30 =
                // 0.87 and a second of (255 - 115) / 10 = 14.
                dutyOffset = 10;
                startPwm = pwmPercetage;
                startPwm2 = pwmPercetage + dutyOffset;
			}
            #endregion

            #region Set first range profile into fan control structure
            // Set 20~50 temperature range profile
            fanConfigS1.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS1.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_TWO;
            fanConfigS1.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_THREE;
            fanConfigS1.StartPWM = this.CalculatePwm(startPwm);
            fanConfigS1.DeltaTemperature = (byte)SilentSettingFanRes.TEMPERATURE_TOLERANCE; ;      // Resolution of limit temperature
            fanConfigS1.TargetZoneBoundary = (byte)SilentSettingFanRes.TARGET_ZONE_BOUNDARY;      // Zone boundary
            fanConfigS1.Slope = this.CalculateSlope(fanConfigS1.TemperatureLimitValueOfFanStart,
                                                    (float)fanConfigS1.StartPWM,
                                                    fanConfigS1.TemperatureLimitValueOfFanFullSpeed,
                                                    this.CalculatePwm(startPwm2)
                                                    );
            #endregion

            #region Set second range profile into fan control structure
            // Set 50~60 temperature range profile
            fanConfigS2.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS2.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_THREE;
            fanConfigS2.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_FOUR;
            fanConfigS2.StartPWM = this.CalculatePwm(startPwm2);
            fanConfigS2.DeltaTemperature = (byte)SilentSettingFanRes.TEMPERATURE_TOLERANCE; ;      // Resolution of limit temperature
            fanConfigS2.TargetZoneBoundary = (byte)SilentSettingFanRes.TARGET_ZONE_BOUNDARY;      // Zone boundary
            fanConfigS2.Slope = this.CalculateSlope(fanConfigS2.TemperatureLimitValueOfFanStart,
                                                    (float)fanConfigS2.StartPWM,
                                                    fanConfigS2.TemperatureLimitValueOfFanFullSpeed,
                                                    (float)MAX_PWM);
			#endregion

        }

        /// <summary>
        /// Turbo preset: both duties are 100 percent, so CalculatePwm returns 255 at 20 and at 50,
        /// both slopes come out 0, and both segments are flat at 255.
        /// </summary>
        public void GetTurboModeProfile(ref SmartGuardianFanConfig fanConfigS1,
                                        ref SmartGuardianFanConfig fanConfigS2) 
        {
            #region Set first range profile into fan control structure
            // Set 20~50 temperature range profile
            fanConfigS1.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS1.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_TWO;
            fanConfigS1.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_THREE;
            fanConfigS1.StartPWM = this.CalculatePwm(VAL_DUTYPOWER_DEFAULT_TURBO_START2);
            fanConfigS1.DeltaTemperature = (byte)TurboSettingFanRes.TEMPERATURE_TOLERANCE;  // Resolution of limit temperature
            fanConfigS1.TargetZoneBoundary = (byte)TurboSettingFanRes.TARGET_ZONE_BOUNDARY;      // Zone boundary
            fanConfigS1.Slope = this.CalculateSlope(fanConfigS1.TemperatureLimitValueOfFanStart,
                                                    (float)fanConfigS1.StartPWM,
                                                    fanConfigS1.TemperatureLimitValueOfFanFullSpeed,
                                                    this.CalculatePwm(VAL_DUTYPOWER_DEFAULT_TURBO_START3)
                                                    );
            #endregion

            #region Set second range profile into fan control structure
            // Set 50~60 temperature range profile
            fanConfigS2.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS2.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_THREE;
            fanConfigS2.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_FOUR;
            fanConfigS2.StartPWM = this.CalculatePwm(VAL_DUTYPOWER_DEFAULT_TURBO_START3);
            fanConfigS2.DeltaTemperature = (byte)TurboSettingFanRes.TEMPERATURE_TOLERANCE;  // Resolution of limit temperature
            fanConfigS2.TargetZoneBoundary = (byte)TurboSettingFanRes.TARGET_ZONE_BOUNDARY;      // Zone boundary
            fanConfigS2.Slope = this.CalculateSlope(fanConfigS2.TemperatureLimitValueOfFanStart,
                                                    (float)fanConfigS2.StartPWM,
                                                    fanConfigS2.TemperatureLimitValueOfFanFullSpeed,
                                                    (float)MAX_PWM);
            #endregion
			
		}

	}

}
