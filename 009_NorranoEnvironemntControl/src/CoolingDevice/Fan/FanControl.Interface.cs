/*
 * Declares reading and writing of fan protection settings per fan control index, either as a whole
 * SmartFanConfig or as SmartGuardianFanConfig entries. The config arguments are passed by ref, so
 * an implementation can replace the caller's object rather than only fill it.
 */
using System;
using System.Collections.Generic;
using Norrano.EnvironemntControl.Sensor;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan
{
    public interface IFanControl
    {
        void SetProtectValue(int fanCtrlIndex, ref SmartFanConfig newFanConfig);

        void SetProtectValue(int fanCtrlIndex, ref SmartFanConfig newFanConfig, int slopeIndex);

        void SetProtectValue(int fanCtrlIndex, Boolean bCalibrateMode, ref SmartFanConfig newFanConfig);

        void SetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig fanConfig);

        void GetProtectValue(int fanCtrlIndex, ref SmartFanConfig pSmartFanConfig);

        void GetProtectValue(int fanCtrlIndex, ref List<SmartGuardianFanConfig> pSmartGuardianFanConfigs);

        void GetProtectValue(int fanCtrlIndex, ref SmartGuardianFanConfig pSmartGuardianFanConfig);
    }
}
