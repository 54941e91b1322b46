/*
 * Maps a temperature to a fan PWM value from a SmartFanConfig and converts PWM values to and from
 * percentages of a maximum PWM. Fixed mode uses the single fixed-mode entry; smart mode picks one
 * entry from the list by start temperature. Every entry computes StartPWM plus Slope times the
 * degrees above its start temperature.
 */
using System;

using Norrano.EnvironemntControl.Sensor;

namespace Norrano.EnvironemntControl.DataStructure
{
    /// <summary>
    /// 用來轉換SmartFanConfig中在Fixed與SmartFanMode的轉換時所需要的數值計算
    /// </summary>
    public static class ConvertSmartFanConfig
    {                
        /// <summary>
        /// Turns the temperature into the PWM value of the fan control config.
        /// </summary>
        /// <param name="temperature">The temperature.</param>
        /// <param name="fanControlConfig">The fan control config.</param>
        /// <returns></returns>
        public static float ToPwm(float temperature, ref SmartFanConfig fanControlConfig)
        {
            float pwmValue = 0.0f;

            // Any mode other than fixed or smart returns 0.
            switch (fanControlConfig.Mode)
            {
                case FanConfigMode.RpmFixedMode:
                    SmartGuardianFanConfig fixedModeConfig = fanControlConfig.FixedModeConfig;
                    pwmValue = TranslatePwm(temperature, ref fixedModeConfig); 
                    break;
                case FanConfigMode.SmartFanMode:
                    SmartGuardianFanConfigCollection smartModeConfig = fanControlConfig.SmartModeConfig;
                    pwmValue = TranslatePwm(temperature, ref smartModeConfig);
                    break;
                default:
                    pwmValue = 0.0f;
                    break;
            }

            return pwmValue;
        }

        /// <summary>
        /// 將Pwm數值轉成為Percentage
        /// </summary>
        /// <returns></returns>
        public static float ToPercetage(float maxPwmValue, float pwmValue)
        {
            float maximizingProcess = 0.0f;
            float dispatchRatio = 0.0f;

            float result = 0.0f;

            // A zero maximum returns 0 and avoids dividing by zero; a zero PWM returns 0 directly.
            if (maxPwmValue == 0.0f)
                return result;

            if (pwmValue == 0.0f)
                return result;

            maximizingProcess = maxPwmValue; //PWM數值的最大值
            dispatchRatio = maximizingProcess / 100.0f; //將最大值切割成為100等分
            
            // For a maximum of 255 and a PWM of 128, the ratio is 2.55 and the result is 50.196,
            // which is stored as 50.2.
            result = pwmValue / dispatchRatio;

            result = Convert.ToSingle(Math.Round(result, 2, MidpointRounding.AwayFromZero)); //取得小數二位

            return result;
        }

        /// <summary>
        /// 將Percentage數值轉換回為PWM的數值
        /// </summary>
        /// <param name="fanWorkloadPercetage"></param>
        /// <returns></returns>
        public static float ToPwm(float maxPwmValue, float fanWorkloadPercetage)
        {
            float maximizingProcess = 0.0f;
            float dispatchRatio = 0.0f;

            float result = 0.0f;

            if (maxPwmValue == 0.0f)
                return result;

            if (fanWorkloadPercetage == 0.0f)
                return result;

            maximizingProcess = maxPwmValue; //PWM數值的最大值
            dispatchRatio = maximizingProcess / 100.0f; //將最大值切割成為100等分

            // The result is rounded to a whole PWM step, so 40 percent of 255 gives 102; a round
            // trip can drift, because 50.2 percent gives 128.01 and becomes 128.
            result = Convert.ToSingle(Math.Round(fanWorkloadPercetage * dispatchRatio));

            return result;
        }

        /// <summary>
        /// Translates the PWM.
        /// </summary>
        /// <param name="temperature">The temperature.</param>
        /// <param name="fixedModeConfig">The fixed mode config.</param>
        /// <returns></returns>
        private static float TranslatePwm(float temperature, ref SmartGuardianFanConfig fixedModeConfig)
        {
            float result = 0.0f;

            float startPwm = 0.0f;
            float currentPwm = 0.0f;

            float x = 0.0f, x0 = 0.0f;
            float slope = 0.0f;

            x = temperature;
            x0 = fixedModeConfig.TemperatureLimitValueOfFanStart;
            startPwm = fixedModeConfig.StartPWM;
            currentPwm = startPwm;

            // The temperature must be strictly above the start limit; at or below it the entry's
            // StartPWM is returned unchanged. With a start of 40, StartPWM 100 and Slope 2, a
            // temperature of 50 gives 2 * 10 + 100 = 120.
            if (temperature > fixedModeConfig.TemperatureLimitValueOfFanStart)
            {
                slope = fixedModeConfig.Slope;
                // A zero or negative slope returns StartPWM whatever the temperature.
                if (slope > 0.0f) //冷卻速度趨勢
                    result = slope * (x - x0) + currentPwm; //獲得目前的新PWM
                else
                    result = currentPwm; //使用原有PWM
            }
            else
            {                
                result = currentPwm; //使用原有PWM
            }

            return result;
        }

        /// <summary>
        /// Translates the PWM.
        /// </summary>
        /// <param name="temperature">The temperature.</param>
        /// <param name="smartModeConfig">The smart mode config.</param>
        /// <returns></returns>
        private static float TranslatePwm(float temperature, ref SmartGuardianFanConfigCollection smartModeConfig)
        {
            float result = 0.0f;

            bool bLoaded = false;

            // An empty list returns 0 PWM.
            if (smartModeConfig.Count == 0)
                return result;

            //等於或大於FanStart的溫度物件
            for (int idx = smartModeConfig.Count - 1; idx >= 0; --idx)
            {
                // Scanning backward selects the highest-index entry whose start is at or below the
                // temperature; with starts 30, 50 and 70 and a temperature of 60, the entry
                // starting at 50 is used. At exactly 50 that entry is chosen, but it returns its
                // plain StartPWM because its own test is strict.
                SmartGuardianFanConfig config = smartModeConfig[idx];
                 if (temperature >= config.TemperatureLimitValueOfFanStart)
                 {
                     //Translate to specifiy PWM data
                     result = TranslatePwm(temperature, ref config);
                     bLoaded = true;
                     break;
                 }
            }

            //不在任何有效的溫度設定裡面，因此，使用第一個在Smart Mode的Pwm值計算獲得。
            if (!bLoaded)
            {
                // A temperature below every start limit falls back to the first entry, and that
                // entry then returns its own StartPWM, since the temperature is not above its
                // start.
                SmartGuardianFanConfig config = smartModeConfig[0];
                result = TranslatePwm(temperature, ref config);
            }            

            return result;
        }      
    }
}
