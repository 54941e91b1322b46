/*
 * Declares fan speed and name queries that answer through out parameters, indexed by fan index or,
 * for one name, by fan control index.
 */
using Norrano.EnvironemntControl.Sensor;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan
{
    public interface IFanHardwareMonitor
    {
        void GetCpuFanSpeed(out float fanSpeed);

        void GetFanSpeed(int fanIndex, out float fanSpeed);

        void GetFanSpeed(int fanIndex, bool bSwitchFanIndex, out float fanSpeed);

        void GetDisplayName(int fanIndex, out string displayName);

        void GetFanControlDisplayName(int fanCtrlIndex, out string displayName);
    }
}
