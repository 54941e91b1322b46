/*
 * Declares SmartFanConfig profile storage keyed by fan control index. It offers existence checks
 * with an index-free overload, profile creation, and a last-write time returned as an out
 * DateTime. Read and write calls pass the config by ref.
 */
using System;
using Norrano.EnvironemntControl.Sensor;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan
{
    public interface IFanProfile
    {
        Boolean IsProfileExist();

        Boolean IsProfileExist(int fanControlIndex);

        Boolean IsFanConfigChange4Profile(int fanControlIndex, ref SmartFanConfig currentFanConfig);

        void CreateNewProfiles();

        void CreateNewProfile(int fanControlIndex);

        void GetProfileLastWriteTime(int fanControlIndex, out DateTime lastWriteTime);

        void ReadFanConfigFromProfile(int fanControlIndex, ref SmartFanConfig pFanConfig);

        void WriteFanConfigInProfile(int fanControlIndex, ref SmartFanConfig pFanConfig);
    }
}
