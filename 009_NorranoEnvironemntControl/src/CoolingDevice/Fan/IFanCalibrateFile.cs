/*
 * Declares per-index storage of FanSpeedDataCollection calibration data: existence checks, read
 * and write by ref, and deletion.
 */
using System;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan
{
    public interface IFanCalibrateFile
    {
        Boolean IsCalibrateFileExist();

        Boolean IsCalibrateFileExist(int fanControlIndex);

        void ReadCalibrateData(int fanControlIndex, ref FanSpeedDataCollection pFanSpeedDatas);

        void WriteCalibrateData(int fanControlIndex, ref FanSpeedDataCollection pFanSpeedDatas);

        void DeleteCalibrateData(int fanControlIndex);
    }
}
