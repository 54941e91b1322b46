/*
 * Declares read-only product name, fan count, temperature input count and HealthNumber. Get and
 * enable pairs follow for tachometer inputs 1 to 3 and 4 to 5, and each getter returns its flags
 * through out parameters, one per input.
 */
using System;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan
{
    public interface IFanSwitchControl
    {
        string ProductName { get; }

        int FanCount { get; }

        int TemperatureInputCount { get; }

        uint HealthNumber { get; }

        void GetFanTachometerEnableStatus(out Boolean fanTac1Enable, out Boolean fanTac2Enable, out Boolean fanTac3Enable);
        void EnableFanTachometerEnableStatus(Boolean fanTac1Enable, Boolean fanTac2Enable, Boolean fanTac3Enable);
        void GetFanTachometer4And5EnableStatus(out Boolean fanTac4Enable, out Boolean fanTac5Enable);
        void EnableFanTachometer4And5(Boolean fanTac4Enable, Boolean fanTac5Enable);
        void SetupFanTachometers();
        void EnableFSPI4SecondaryEnvironmentController();
        void EnableSmartFanControl4Secondary(Boolean bEnable);
    }
}
