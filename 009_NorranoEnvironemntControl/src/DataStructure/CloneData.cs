/*
 * Copies a SmartFanConfig's values into an existing destination one property at a time, so the
 * destination keeps its own FixedModeConfig and SmartModeConfig entry objects and only their
 * values change. It copies nothing when either argument is null, when the two smart-mode lists
 * differ in length, or when the destination has no fixed-mode entry.
 */
using System;
using System.Linq;

namespace Norrano.EnvironemntControl.DataStructure
{
    public static class CloneData
    {
        public static void Copy(Norrano.EnvironemntControl.Sensor.SmartFanConfig destinationData, Norrano.EnvironemntControl.Sensor.SmartFanConfig sourceData)
        {
            if (sourceData == null || destinationData == null)
                return;

            // A length mismatch stops the copy before anything is written, so the destination is
            // never left partly updated by this check.
            if (sourceData.SmartModeConfig.Count != destinationData.SmartModeConfig.Count)
                return;

            if(destinationData.FixedModeConfig == null)
                return;

            // Mode and SwHardwareMonitor are copied first, then the same eight tuning values are
            // copied for the fixed-mode entry and for each smart-mode entry.
            destinationData.Mode = sourceData.Mode;
            destinationData.SwHardwareMonitor = sourceData.SwHardwareMonitor;
            destinationData.FixedModeConfig.DeltaTemperature = sourceData.FixedModeConfig.DeltaTemperature;
            destinationData.FixedModeConfig.FanSpeed = sourceData.FixedModeConfig.FanSpeed;
            destinationData.FixedModeConfig.Slope = sourceData.FixedModeConfig.Slope;
            destinationData.FixedModeConfig.StartPWM = sourceData.FixedModeConfig.StartPWM;
            destinationData.FixedModeConfig.TargetZoneBoundary = sourceData.FixedModeConfig.TargetZoneBoundary;
            destinationData.FixedModeConfig.TemperatureLimitValueOfFanFullSpeed = sourceData.FixedModeConfig.TemperatureLimitValueOfFanFullSpeed;
            destinationData.FixedModeConfig.TemperatureLimitValueOfFanOff = sourceData.FixedModeConfig.TemperatureLimitValueOfFanOff;
            destinationData.FixedModeConfig.TemperatureLimitValueOfFanStart = sourceData.FixedModeConfig.TemperatureLimitValueOfFanStart;

            
            // The loop runs over the destination count, which equals the source count after the
            // check above; a null entry on either side skips that index and leaves the destination
            // entry as it was.
            for (int idx = 0;idx < destinationData.SmartModeConfig.Count; idx++)
            {
                Norrano.EnvironemntControl.Sensor.SmartGuardianFanConfig sourceSmartFanSetting = sourceData.SmartModeConfig[idx];
                if (sourceSmartFanSetting == null)
                    continue;

                Norrano.EnvironemntControl.Sensor.SmartGuardianFanConfig destinationSmartFanSetting = destinationData.SmartModeConfig[idx];
                if (destinationSmartFanSetting == null)
                    continue;

                destinationSmartFanSetting.DeltaTemperature = sourceSmartFanSetting.DeltaTemperature;
                destinationSmartFanSetting.FanSpeed = sourceSmartFanSetting.FanSpeed;
                destinationSmartFanSetting.Slope = sourceSmartFanSetting.Slope;
                destinationSmartFanSetting.StartPWM = sourceSmartFanSetting.StartPWM;
                destinationSmartFanSetting.TargetZoneBoundary = sourceSmartFanSetting.TargetZoneBoundary;
                destinationSmartFanSetting.TemperatureLimitValueOfFanFullSpeed = sourceSmartFanSetting.TemperatureLimitValueOfFanFullSpeed;
                destinationSmartFanSetting.TemperatureLimitValueOfFanOff = sourceSmartFanSetting.TemperatureLimitValueOfFanOff;
                destinationSmartFanSetting.TemperatureLimitValueOfFanStart = sourceSmartFanSetting.TemperatureLimitValueOfFanStart;
            }
        }        
    }
}
