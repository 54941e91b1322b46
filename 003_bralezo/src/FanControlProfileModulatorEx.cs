/*
 * Builds three-stage fan curves for standard, silent and turbo modes by filling three
 * SmartGuardianFanConfig objects passed by reference. Each stage covers a 20-degree band: 20–40,
 * 40–60 or 60–80. A stage's start PWM comes from a duty percentage, and its slope climbs to the
 * next stage's start PWM, or to 255 for the last stage, so the three lines join into one curve.
 * The overloads that take a FanSpeedDataCollection use RetrieveDutyPowerPercetage to pick the
 * first stage's percentage from recorded samples and add fixed steps for the later stages; an
 * empty collection falls back to the constants. CalculatePwm turns percentages into the 0–255
 * scale and CalculateSlope turns two points into a rounded gradient, and no state is kept between
 * calls.
 */
using System;
using Norrano.EnvironemntControl.Sensor;
using Norrano.EnvironemntControl.CoolingDevice.Fan;

namespace bralezo
{
    /// <summary>
    /// The only fields are constants, so one instance can serve any number of calls; each public
    /// method writes the same seven fields on all three configs it receives.
    /// </summary>
    public class FanControlProfileModulatorEx
    {
        #region Constant Variables
        /// <summary>
        /// These are the temperature breakpoints in 20-degree steps; each stage starts at one
        /// breakpoint and reaches full speed at the next, and every stage's fan-off limit is 0.
        /// </summary>
        private const int VAL_TEMPERATURE_ONE = 0; 
        private const int VAL_TEMPERATURE_TWO = 20;
        private const int VAL_TEMPERATURE_THREE = 40;
        private const int VAL_TEMPERATURE_FOUR = 60;
        private const int VAL_TEMPERATURE_FIVE = 80; 
        private const int VAL_TEMPERATURE_SIX = 100;

        /// <summary>
        /// Sets the first stage's percentage in the fixed standard and silent profiles, and is what
        /// RetrieveDutyPowerPercetage returns for an empty collection.
        /// </summary>
        private const int VAL_DUTYPOWER_DEFAULT_START2 = 30;

        /// <summary>
        /// Each value is one stage's start percentage and also the end point of the previous
        /// stage's slope.
        /// </summary>
        private const int VAL_DUTYPOWER_DEFAULT_STANDARD_START2 = 30; 
        private const int VAL_DUTYPOWER_DEFAULT_STANDARD_START3 = 50; 
        private const int VAL_DUTYPOWER_DEFAULT_STANDARD_START4 = 70;

        private const int VAL_DUTYPOWER_DEFAULT_SILENT_START2 = 30;
        private const int VAL_DUTYPOWER_DEFAULT_SILENT_START3 = 40; 
        private const int VAL_DUTYPOWER_DEFAULT_SILENT_START4 = 50;

        /// <summary>
        /// All three are 100, so every turbo stage starts at 255 PWM.
        /// </summary>
        private const int VAL_DUTYPOWER_DEFAULT_TURBO_START2 = 100; 
        private const int VAL_DUTYPOWER_DEFAULT_TURBO_START3 = 100; 
        private const int VAL_DUTYPOWER_DEFAULT_TURBO_START4 = 100; 
        /// <summary>
        /// This is the top of the PWM scale, the factor in CalculatePwm and the end point of every
        /// last-stage slope.
        /// </summary>
        private const int MAX_PWM = 255;
        #endregion 

        /// <summary>
        /// The fixed standard curve uses 30/50/70 percent for its stages; the lines meet at 40 and
        /// 60 degrees because each slope ends at the next stage's start PWM.
        /// </summary>
        public void GetStandardModeProfile(ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2, ref SmartGuardianFanConfig fanConfigS3)
        {
            //Duty Power - CPU: 30%, CHIPSET: 50%, SYSTEM: 70% 
            //fanConfigS1
            fanConfigS1.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS1.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_TWO;
            fanConfigS1.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_THREE;
            fanConfigS1.StartPWM = CalculatePwm(VAL_DUTYPOWER_DEFAULT_START2);

            // Every stage in every mode uses DeltaTemperature 3 and TargetZoneBoundary 0; only the
            // temperatures, start PWM and slope differ between stages and modes.
            fanConfigS1.DeltaTemperature = 3;
            fanConfigS1.TargetZoneBoundary = 0;

            // The slope ends at the 50% PWM at 40 degrees, which is exactly where stage two
            // starts.
            fanConfigS1.Slope = CalculateSlope(fanConfigS1.TemperatureLimitValueOfFanStart, fanConfigS1.StartPWM, fanConfigS1.TemperatureLimitValueOfFanFullSpeed, CalculatePwm(VAL_DUTYPOWER_DEFAULT_STANDARD_START3));

            
            //fanConfigS2
            fanConfigS2.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS2.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_THREE; //40
            fanConfigS2.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_FOUR; //60
            fanConfigS2.StartPWM = CalculatePwm(VAL_DUTYPOWER_DEFAULT_STANDARD_START3);

            fanConfigS2.DeltaTemperature = 3;
            fanConfigS2.TargetZoneBoundary = 0;

            fanConfigS2.Slope = CalculateSlope(fanConfigS2.TemperatureLimitValueOfFanStart, fanConfigS2.StartPWM, fanConfigS2.TemperatureLimitValueOfFanFullSpeed, CalculatePwm(VAL_DUTYPOWER_DEFAULT_STANDARD_START4));


            //fanConfigS3
            fanConfigS3.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS3.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_FOUR; //60
            fanConfigS3.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_FIVE; //80
            fanConfigS3.StartPWM = CalculatePwm(VAL_DUTYPOWER_DEFAULT_STANDARD_START4);

            fanConfigS3.DeltaTemperature = 3;
            fanConfigS3.TargetZoneBoundary = 0;

            // For example, with 70% giving 179 PWM, (255 - 179) / (80 - 60) = 3.8 PWM per degree.
            fanConfigS3.Slope = CalculateSlope(fanConfigS3.TemperatureLimitValueOfFanStart, fanConfigS3.StartPWM, fanConfigS3.TemperatureLimitValueOfFanFullSpeed, MAX_PWM);

                     
        }

        /// <summary>
        /// Same band layout as the fixed standard overload, but the stage percentages come from
        /// measured data when any is present.
        /// </summary>
        public void GetStandardModeProfile(ref FanSpeedDataCollection fanSpeedDatas, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2, ref SmartGuardianFanConfig fanConfigS3)
        {
            int dutyPowerPercetageS1 = 0; //PWM=Percentage*255/100;
            int dutyPowerPercetageS2 = 0;
            int dutyPowerPercetageS3 = 0;

            int dutyPowerPercetage = 0;
            int deltaValue = 0;

            // With no samples, the result matches the fixed standard overload exactly.
            if (fanSpeedDatas.Count == 0)
            {
                dutyPowerPercetageS1 = VAL_DUTYPOWER_DEFAULT_STANDARD_START2; //30
                dutyPowerPercetageS2 = VAL_DUTYPOWER_DEFAULT_STANDARD_START3; //50
                dutyPowerPercetageS3 = VAL_DUTYPOWER_DEFAULT_STANDARD_START4; //70
            }
            else
            {
                // The other stages climb in 20-point steps, each clamped to 100: a retrieved 45
                // gives 45, 65, 85, and 90 gives 90, 100, 100.
                dutyPowerPercetage = RetrieveDutyPowerPercetage(ref fanSpeedDatas);
                // The 20 here is used as a percentage step; it only borrows the value of a
                // temperature constant.
                deltaValue = VAL_TEMPERATURE_TWO; //20                

                dutyPowerPercetageS1 = dutyPowerPercetage;
                dutyPowerPercetageS2 = dutyPowerPercetageS1 + deltaValue;
                // The clamp keeps later stages at or below 100 percent, so their CalculatePwm
                // result stays within 0–255.
                if (dutyPowerPercetageS2 > 100) dutyPowerPercetageS2 = 100;
                dutyPowerPercetageS3 = dutyPowerPercetageS2 + deltaValue;
                if (dutyPowerPercetageS3 > 100) dutyPowerPercetageS3 = 100;
            }

            //Duty Power - CPU: 30%, CHIPSET: 50%, SYSTEM: 70% 
            //fanConfigS1
            fanConfigS1.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE; //0;
            fanConfigS1.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_TWO; //20;
            fanConfigS1.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_THREE; //40;
            fanConfigS1.StartPWM = CalculatePwm(dutyPowerPercetageS1);

            fanConfigS1.DeltaTemperature = 3;
            fanConfigS1.TargetZoneBoundary = 0;

            // If stages one and two clamp to the same percentage, this slope becomes 0 and the
            // band stays flat.
            fanConfigS1.Slope = CalculateSlope(fanConfigS1.TemperatureLimitValueOfFanStart, fanConfigS1.StartPWM, fanConfigS1.TemperatureLimitValueOfFanFullSpeed, CalculatePwm(dutyPowerPercetageS2));


            //fanConfigS2
            fanConfigS2.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE; //0;
            fanConfigS2.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_THREE; //40;
            fanConfigS2.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_FOUR; //60;
            fanConfigS2.StartPWM = CalculatePwm(dutyPowerPercetageS2);

            fanConfigS2.DeltaTemperature = 3;
            fanConfigS2.TargetZoneBoundary = 0;

            fanConfigS2.Slope = CalculateSlope(fanConfigS2.TemperatureLimitValueOfFanStart, fanConfigS2.StartPWM, fanConfigS2.TemperatureLimitValueOfFanFullSpeed, CalculatePwm(dutyPowerPercetageS3));


            //fanConfigS3
            fanConfigS3.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE; //0;
            fanConfigS3.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_FOUR; //60;
            fanConfigS3.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_FIVE; //80;
            fanConfigS3.StartPWM = CalculatePwm(dutyPowerPercetageS3);

            fanConfigS3.DeltaTemperature = 3;
            fanConfigS3.TargetZoneBoundary = 0;

            // The last stage always ends at full PWM at 80 degrees, whatever percentage it starts
            // from.
            fanConfigS3.Slope = CalculateSlope(fanConfigS3.TemperatureLimitValueOfFanStart, fanConfigS3.StartPWM, fanConfigS3.TemperatureLimitValueOfFanFullSpeed, MAX_PWM);

        }

        /// <summary>
        /// The fixed silent curve uses the same bands as standard but gentler percentages of
        /// 30/40/50, so each slope is shallower.
        /// </summary>
        public void GetSilentModeProfile(ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2, ref SmartGuardianFanConfig fanConfigS3)
        {
            //Duty Power - CPU: 30%, CHIPSET: 40%, SYSTEM: 50% 
            //fanConfigS1
            fanConfigS1.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS1.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_TWO;
            fanConfigS1.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_THREE;
            fanConfigS1.StartPWM = CalculatePwm(VAL_DUTYPOWER_DEFAULT_START2);

            fanConfigS1.DeltaTemperature = 3;
            fanConfigS1.TargetZoneBoundary = 0;

            fanConfigS1.Slope = CalculateSlope(fanConfigS1.TemperatureLimitValueOfFanStart, fanConfigS1.StartPWM, fanConfigS1.TemperatureLimitValueOfFanFullSpeed, CalculatePwm(VAL_DUTYPOWER_DEFAULT_SILENT_START3));


            //fanConfigS2
            fanConfigS2.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS2.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_THREE; //40
            fanConfigS2.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_FOUR; //60
            fanConfigS2.StartPWM = CalculatePwm(VAL_DUTYPOWER_DEFAULT_SILENT_START3);

            fanConfigS2.DeltaTemperature = 3;
            fanConfigS2.TargetZoneBoundary = 0;

            fanConfigS2.Slope = CalculateSlope(fanConfigS2.TemperatureLimitValueOfFanStart, fanConfigS2.StartPWM, fanConfigS2.TemperatureLimitValueOfFanFullSpeed, CalculatePwm(VAL_DUTYPOWER_DEFAULT_SILENT_START4));


            //fanConfigS3
            fanConfigS3.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS3.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_FOUR; //60
            fanConfigS3.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_FIVE; //80
            fanConfigS3.StartPWM = CalculatePwm(VAL_DUTYPOWER_DEFAULT_SILENT_START4);

            fanConfigS3.DeltaTemperature = 3;
            fanConfigS3.TargetZoneBoundary = 0;

            fanConfigS3.Slope = CalculateSlope(fanConfigS3.TemperatureLimitValueOfFanStart, fanConfigS3.StartPWM, fanConfigS3.TemperatureLimitValueOfFanFullSpeed, MAX_PWM);
        }

        /// <summary>
        /// Data-driven silent curve: later stages add 10 points each instead of 20, for example 45
        /// gives 45, 55, 65 and 95 gives 95, 100, 100.
        /// </summary>
        public void GetSilentModeProfile(ref FanSpeedDataCollection fanSpeedDatas, ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2, ref SmartGuardianFanConfig fanConfigS3)
        {
            int dutyPowerPercetageS1 = 0; //PWM=Percentage*255/100;
            int dutyPowerPercetageS2 = 0;
            int dutyPowerPercetageS3 = 0;

            int dutyPowerPercetage = 0;
            int deltaValue = 0;

            // With no samples, the silent constants give the same stages as the fixed silent
            // overload.
            if (fanSpeedDatas.Count == 0)
            {
                dutyPowerPercetageS1 = VAL_DUTYPOWER_DEFAULT_SILENT_START2; //30
                dutyPowerPercetageS2 = VAL_DUTYPOWER_DEFAULT_SILENT_START3; //40
                dutyPowerPercetageS3 = VAL_DUTYPOWER_DEFAULT_SILENT_START4; //50
            }
            else
            {
                dutyPowerPercetage = RetrieveDutyPowerPercetage(ref fanSpeedDatas);
                deltaValue = 10;

                dutyPowerPercetageS1 = dutyPowerPercetage;
                dutyPowerPercetageS2 = dutyPowerPercetageS1 + deltaValue;
                if (dutyPowerPercetageS2 > 100) dutyPowerPercetageS2 = 100;
                dutyPowerPercetageS3 = dutyPowerPercetageS2 + deltaValue;
                if (dutyPowerPercetageS3 > 100) dutyPowerPercetageS3 = 100;
            }

            //Duty Power - CPU: 30%, CHIPSET: 40%, SYSTEM: 50% 
            //fanConfigS1
            fanConfigS1.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS1.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_TWO;
            fanConfigS1.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_THREE;
            fanConfigS1.StartPWM = CalculatePwm(dutyPowerPercetageS1);

            fanConfigS1.DeltaTemperature = 3;
            fanConfigS1.TargetZoneBoundary = 0;

            fanConfigS1.Slope = CalculateSlope(fanConfigS1.TemperatureLimitValueOfFanStart, fanConfigS1.StartPWM, fanConfigS1.TemperatureLimitValueOfFanFullSpeed, CalculatePwm(dutyPowerPercetageS2));


            //fanConfigS2
            fanConfigS2.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS2.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_THREE; //40
            fanConfigS2.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_FOUR; //60
            fanConfigS2.StartPWM = CalculatePwm(dutyPowerPercetageS2);

            fanConfigS2.DeltaTemperature = 3;
            fanConfigS2.TargetZoneBoundary = 0;

            fanConfigS2.Slope = CalculateSlope(fanConfigS2.TemperatureLimitValueOfFanStart, fanConfigS2.StartPWM, fanConfigS2.TemperatureLimitValueOfFanFullSpeed, CalculatePwm(dutyPowerPercetageS3));


            //fanConfigS3
            fanConfigS3.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS3.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_FOUR; //60;
            fanConfigS3.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_FIVE; //80;
            fanConfigS3.StartPWM = CalculatePwm(dutyPowerPercetageS3);

            fanConfigS3.DeltaTemperature = 3;
            fanConfigS3.TargetZoneBoundary = 0;

            fanConfigS3.Slope = CalculateSlope(fanConfigS3.TemperatureLimitValueOfFanStart, fanConfigS3.StartPWM, fanConfigS3.TemperatureLimitValueOfFanFullSpeed, MAX_PWM);
        }

        /// <summary>
        /// Turbo runs every stage at 100 percent, so the fan sits at 255 PWM from the first stage's
        /// start temperature onward.
        /// </summary>
        public void GetTurboModeProfile(ref SmartGuardianFanConfig fanConfigS1, ref SmartGuardianFanConfig fanConfigS2, ref SmartGuardianFanConfig fanConfigS3)
        {
            //Duty Power - CPU: 100%, CHIPSET: 100%, SYSTEM: 100% 
            //fanConfigS1
            fanConfigS1.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS1.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_TWO;
            fanConfigS1.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_THREE;
            fanConfigS1.StartPWM = CalculatePwm(VAL_DUTYPOWER_DEFAULT_TURBO_START2);  //100

            fanConfigS1.DeltaTemperature = 3;
            fanConfigS1.TargetZoneBoundary = 0;

            // Start and end PWM are both 255, so (255 - 255) / (40 - 20) gives a slope of 0.
            fanConfigS1.Slope = CalculateSlope(fanConfigS1.TemperatureLimitValueOfFanStart, fanConfigS1.StartPWM, fanConfigS1.TemperatureLimitValueOfFanFullSpeed, CalculatePwm(VAL_DUTYPOWER_DEFAULT_TURBO_START2));


            //fanConfigS2
            fanConfigS2.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS2.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_THREE; //40
            fanConfigS2.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_FOUR; //60
            fanConfigS2.StartPWM = CalculatePwm(VAL_DUTYPOWER_DEFAULT_TURBO_START3);  //100

            fanConfigS2.DeltaTemperature = 3;
            fanConfigS2.TargetZoneBoundary = 0;

            // This is also flat, because stage two already starts at MAX_PWM.
            fanConfigS2.Slope = CalculateSlope(fanConfigS2.TemperatureLimitValueOfFanStart, fanConfigS2.StartPWM, fanConfigS2.TemperatureLimitValueOfFanFullSpeed, MAX_PWM);


            //fanConfigS3
            fanConfigS3.TemperatureLimitValueOfFanOff = VAL_TEMPERATURE_ONE;
            fanConfigS3.TemperatureLimitValueOfFanStart = VAL_TEMPERATURE_FOUR; //60
            fanConfigS3.TemperatureLimitValueOfFanFullSpeed = VAL_TEMPERATURE_FIVE; //80
            fanConfigS3.StartPWM = CalculatePwm(VAL_DUTYPOWER_DEFAULT_TURBO_START4);  //100

            fanConfigS3.DeltaTemperature = 3;
            fanConfigS3.TargetZoneBoundary = 0;

            fanConfigS3.Slope = CalculateSlope(fanConfigS2.TemperatureLimitValueOfFanStart, fanConfigS2.StartPWM, fanConfigS2.TemperatureLimitValueOfFanFullSpeed, MAX_PWM);
        }

        #region Private Method

        /// <summary>
        /// Returns the gradient (y2 - y1) / (x2 - x1) rounded to two decimals, half away from zero.
        /// Callers pass temperatures as x and PWM as y, always 20 degrees apart.
        /// </summary>
        private float CalculateSlope(float x1, float y1, float x2, float y2)
        {
            float deltaValue = 0.0f;
            float result = 0.0f;
            // With all four inputs at zero, the formula would be 0/0 and give NaN, so 0 is
            // returned instead.
            if (x1 == 0.0f && y1 == 0.0f && x2 == 0.0f && y2 == 0.0f) return result;

            deltaValue = (y2 - y1) / (x2 - x1);
            // The rounding is done in double and cast back to float, so the stored slope is the
            // nearest float to a two-decimal value, for example 3.8.
            result = (float)Math.Round(deltaValue, 2, MidpointRounding.AwayFromZero);
            return result;
        }

        /// <summary>
        /// Maps a duty percentage onto 0–255 by scaling by 2.55 and rounding to the nearest whole
        /// step: 30 gives 76.5, which becomes 77, and 100 gives 255.
        /// </summary>
        private byte CalculatePwm(int dutyPowerPercetage)
        {
            //PWM=Percentage*255/100;
            // Zero returns 0 PWM directly, without any arithmetic.
            if (dutyPowerPercetage == 0) return 0;

            // The division is done in double before the multiply so fractional steps are kept
            // until the final rounding; inputs from 0 to 100 keep the result within byte range.
            return (byte)Math.Round((double)MAX_PWM / 100 * dutyPowerPercetage, 0, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Picks a duty percentage from an ordered series of samples. It looks for the first
        /// adjacent pair at index 3 or later whose speed does not fall by 100 RPM or more and whose
        /// first RPM is at most 1000, then returns the percentage of the sample just before that
        /// pair.
        /// </summary>
        private int RetrieveDutyPowerPercetage(ref FanSpeedDataCollection fanSpeedDatas)
        {
            int result = 0;
            int holdingDutyPowerPercetage = 0;
            int totalDataCount = 0;
            int holdingIdx = 0;
            float value = 0.0f;

            result = VAL_DUTYPOWER_DEFAULT_START2; //30
            // The public overloads check Count before calling, so this default only matters to
            // other callers.
            if (fanSpeedDatas.Count == 0) return result;

            // The loop stops one short of the last sample because each step reads the sample after
            // the current one.
            totalDataCount = fanSpeedDatas.Count;
            //Skipping last data to perform checking
            for (int i = 0; i < totalDataCount - 1; i++)            
            {
                FanSpeedData first = fanSpeedDatas[i];
                FanSpeedData next = fanSpeedDatas[i + 1];

                // A positive value means the speed dropped from this sample to the next; a rise
                // gives a negative value and never hits the skip below.
                value = first.RPM - next.RPM;
                // Pairs where speed falls by 100 RPM or more are treated as still settling and
                // passed over.
                if (value >= 100.0f) continue;
                if (i < 3) continue; //to skip first 3 fan speed is 0
                if (first.RPM > 1000.0f) continue; //to skip any fan speed exceeds 1K, normally fan speed is only 500
                
                // Trace with RPMs 0, 0, 0, 800, 750, 600: indexes 0–2 are skipped, at i = 3 the
                // drop is 50 and 800 ≤ 1000, so sample 2 is chosen. Because i is at least 3 here,
                // this index is at least 2.
                holdingIdx = i - 1;
                break;
            }            

            // A value of 0 means no pair passed the filters. In that case the second-to-last
            // sample, or the only sample when there is just one, is used instead.
            if (holdingIdx == 0) holdingIdx = Math.Max(0, totalDataCount - 2);

            // Only the chosen sample's duty percentage is returned; its RPM served just to choose
            // it.
            holdingDutyPowerPercetage = (int)(fanSpeedDatas[holdingIdx].PwmPercetage);

            return holdingDutyPowerPercetage;
        }

        #endregion
    }    
}
