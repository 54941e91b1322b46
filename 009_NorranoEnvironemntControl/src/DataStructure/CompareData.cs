/*
 * Decides whether two alert or fan configurations hold the same settings by comparing their fields
 * one at a time. Each method returns false at the first field that differs and true only once
 * every check passes. The temperature alert overload converts a non-Celsius threshold to Celsius
 * before comparing, and the fan overloads accept a Slope that differs within a small rounded
 * tolerance.
 */
using System;
using System.Linq;
using Norrano.EnvironemntControl.HwMonitor.SystemAlert;
using Norrano.EnvironemntControl.Sensor;

namespace Norrano.EnvironemntControl.DataStructure
{
    /// <summary>
    /// 進行資料的比較工具
    /// 解決檢查物件中，內部屬性完全一致，可是藉由==的比較卻變成為false
    /// </summary>
    public static class CompareData
    {
        /// <summary>
        /// 比較DataConfig與DataConfigEx
        /// </summary>
        /// <param name="dataConfigA"></param>
        /// <param name="dataConfigB"></param>
        /// <returns></returns>
        public static bool CompareDataConfig(
            SystemAlertDataConfig dataConfigA,
            ControlSystemAlertDataConfigEx dataConfigB)
        {
            // bResult stays false for every early return and is set to true only after the last
            // field matches.
            bool bResult = false;

            if (dataConfigA.Type != dataConfigB.Type) //比較設定檔
                return bResult;

            if (dataConfigA.DeviceUUID != dataConfigB.DeviceUUID) //比較設定檔
                return bResult;

            if (dataConfigA.DisplayItem != dataConfigB.DisplayItem) //比較設定檔
                return bResult;

            if (dataConfigA.EnableAudio != dataConfigB.EnableAudio) //比較設定檔
                return bResult;

            // The limit is compared exactly, with no unit conversion, unlike
            // CompareDataConfig4Temperature.
            if (dataConfigA.CurrentLimitValue != dataConfigB.CurrentLimitValue) //比較設定檔
                return bResult;

            bResult = true;

            return bResult;
        }

        /// <summary>
        /// 比較DataConfig與DataConfigEx
        /// </summary>
        /// <param name="dataConfigA"></param>
        /// <param name="dataConfigB"></param>
        /// <returns></returns>
        public static bool CompareDataConfig4Temperature(
            SystemAlertDataConfig dataConfigA,
            ControlSystemAlertDataConfigEx dataConfigB)
        {
            bool bResult = false;
            float nThresholdValue = 0.0f;

            if (dataConfigA.Type != dataConfigB.Type) //比較設定檔
                return bResult;

            if (dataConfigA.DeviceUUID != dataConfigB.DeviceUUID) //比較設定檔
                return bResult;

            if (dataConfigA.DisplayItem != dataConfigB.DisplayItem) //比較設定檔
                return bResult;

            if (dataConfigA.EnableAudio != dataConfigB.EnableAudio) //比較設定檔
                return bResult;

            // Only B's value is converted and rounded to a whole degree with Math.Round's default
            // midpoint rule, while A's value is used exactly; if ToCelsius yields 49.6, then 50 is
            // compared, so A must hold a whole number to match.
            if (TemperatureConvert.IsCelsiusUnit(dataConfigB.Unit)) //在 ℃ 單位之下，數值不用轉換，防止因為計算造成之問題。
                nThresholdValue = dataConfigB.CurrentLimitValue;
            else //在 ℉ 的單位之下，需要將數值轉換回為  ℃ 才能夠比較相同。
                nThresholdValue = Convert.ToSingle(Math.Round(TemperatureConvert.ToCelsius(dataConfigB.CurrentLimitValue)));

            if (dataConfigA.CurrentLimitValue != nThresholdValue) //比較設定檔
                return bResult;

            bResult = true;

            return bResult;
        }

        /// <summary>
        /// 比較DataConfig與DataConfigEx
        /// </summary>
        /// <param name="dataConfigA"></param>
        /// <param name="dataConfigB"></param>
        /// <returns></returns>
        public static bool CompareDataConfig(
            SmartGuardianFanConfig dataConfigA,
            SmartGuardianFanConfig dataConfigB)
        {
            bool bResult = false;

            // The two FixedModeConfig-style entries must match exactly on every limit, while
            // FanSpeed is not compared at all.
            float firstDifference = 0.0f; //第一组差异的值

            if (dataConfigA.DeltaTemperature != dataConfigB.DeltaTemperature) //比較設定檔
                return bResult;

            if (dataConfigA.StartPWM != dataConfigB.StartPWM) //比較設定檔
                return bResult;

            if (dataConfigA.TargetZoneBoundary != dataConfigB.TargetZoneBoundary) //比較設定檔
                return bResult;

            if (dataConfigA.TemperatureLimitValueOfFanFullSpeed != dataConfigB.TemperatureLimitValueOfFanFullSpeed) //比較設定檔
                return bResult;

            if (dataConfigA.TemperatureLimitValueOfFanOff != dataConfigB.TemperatureLimitValueOfFanOff) //比較設定檔
                return bResult;

            if (dataConfigA.TemperatureLimitValueOfFanStart != dataConfigB.TemperatureLimitValueOfFanStart) //比較設定檔
                return bResult;

            // The absolute difference is rounded to two decimals and must not exceed 0.16; for
            // example, slopes 1.00 and 1.15 give 0.15 and still count as equal, while 1.00 and
            // 1.20 give 0.20 and do not.
            if (dataConfigA.Slope != dataConfigB.Slope) //比較設定檔
            {
                if (dataConfigA.Slope > dataConfigB.Slope)
                    firstDifference = dataConfigA.Slope - dataConfigB.Slope;
                else
                    firstDifference = dataConfigB.Slope - dataConfigA.Slope;

                //將其差異值做到小數二位
                firstDifference = (float)Math.Round(firstDifference, 2, MidpointRounding.AwayFromZero);

                if (firstDifference > 0.16) //比較設定檔, 防止因為浮點數在轉換上面的差異，因此，給予值一個定義範圍。
                    return bResult;
            }

            bResult = true;

            return bResult;
        }

        /// <summary>
        /// 比較DataConfig與DataConfigEx
        /// </summary>
        /// <param name="dataConfigA"></param>
        /// <param name="dataConfigB"></param>
        /// <returns></returns>
        public static bool CompareDataConfig(
            SmartGuardianFanConfigCollection dataConfigA,
            SmartGuardianFanConfigCollection dataConfigB)
        {
            bool bResult = false;

            float firstDifference = 0.0f; //第一组差异的值

            // An empty first list always counts as unequal, even when the second list is empty
            // too.
            if (dataConfigA.Count == 0)
                return bResult;

            if (dataConfigA.Count != dataConfigB.Count)
                return bResult;

            // Entries are paired by index, so the same settings in a different order compare as
            // unequal; DeltaTemperature and TargetZoneBoundary are not checked in this overload.
            for (int idx = 0; idx < dataConfigA.Count; idx++)
            {
                SmartGuardianFanConfig configA = dataConfigA[idx];
                SmartGuardianFanConfig configB = dataConfigB[idx];

                if (configA.StartPWM != configB.StartPWM) //比較設定檔
                    return bResult;

                if (configA.TemperatureLimitValueOfFanFullSpeed != configB.TemperatureLimitValueOfFanFullSpeed) //比較設定檔
                    return bResult;

                if (configA.TemperatureLimitValueOfFanOff != configB.TemperatureLimitValueOfFanOff) //比較設定檔
                    return bResult;

                if (configA.TemperatureLimitValueOfFanStart != configB.TemperatureLimitValueOfFanStart) //比較設定檔
                    return bResult;

                // Here the tolerance is 0.1, and any slope difference also requires A's full-speed
                // limit to equal B's start limit; since both limits already matched above, a
                // differing slope passes only when the start and full-speed limits are equal. For
                // example, entries starting at 40 and reaching full speed at 60 with slopes 1.0
                // and 1.05 compare as unequal.
                if (configA.Slope != configB.Slope) //比較設定檔
                {
                    if (configA.Slope > configB.Slope)
                        firstDifference = configA.Slope - configB.Slope;
                    else
                        firstDifference = configB.Slope - configA.Slope;

                    //將其差異值做到小數二位
                    firstDifference = (float)Math.Round(firstDifference, 2, MidpointRounding.AwayFromZero);

                    //在USB Power Board上面的參數ToLerance=0.16
                    //而在一般聲卡上，ToLerance=0.1，為了確認操作的方便，測軌值為0.1, 則本段程式不可拿掉。
                    //且如果拿掉程式，那在USB Power Board上，原先的有關Slope的Tolerance就會失效
                    //導致TempA是啟動，電壓值=1.5V，可是TempB仍然維持電壓值=0V, 結果造成散熱不正確的情況。
                    if (firstDifference > 0.1) //比較設定檔, 防止因為浮點數在轉換上面的差異，因此，給予值一個定義範圍。
                        return bResult;

                    //在USB Power Board上會有此種比較的存在
                    if (configA.TemperatureLimitValueOfFanFullSpeed != configB.TemperatureLimitValueOfFanStart) //比較設定檔
                        return bResult;
                }
            }

            // Reached only when every index passed, so equal non-empty lists return true.
            bResult = true;

            return bResult;
        }
    }
}
