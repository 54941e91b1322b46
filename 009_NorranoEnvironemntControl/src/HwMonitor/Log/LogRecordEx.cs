/*
 * Writes the same daily CSV log as LogRecord and changes only the header. Between the unit row and
 * the title row it adds a row of each entry's DeviceUUID, giving four header rows instead of
 * three. Throttling, file selection and row appending are inherited unchanged from LogRecord.
 */
using System;
using System.IO;
using System.Text;

using Norrano.EnvironemntControl.Sensor;

namespace Norrano.EnvironemntControl.HwMonitor.Log
{
    public class LogRecordEx : LogRecord 
    {
        #region Constructor
        public LogRecordEx()
            : base()
        {
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Replaces the file content like the base version. OpenExistingLogFile only checks that
        /// the first line is non-empty, so a day file already started with the three-row layout is
        /// reused as it is.
        /// </summary>
        protected override void CreateNewLogFile(ref HardwareMonitoredDataCollection pHardwareMonitoredDatas)
        {
            if (pHardwareMonitoredDatas.Count == 0)
                return;

            using (StreamWriter sw = new StreamWriter(FileName, false, System.Text.Encoding.UTF8))
            {
                sw.Write(",");

                for (Int32 index = 0; index < pHardwareMonitoredDatas.Count; ++index)
                {
                    sw.Write(pHardwareMonitoredDatas[index].Type.ToString());

                    if (index < pHardwareMonitoredDatas.Count - 1)
                        sw.Write(",");
                    else
                        sw.WriteLine();
                }

                sw.Write(",");

                for (int index = 0; index < pHardwareMonitoredDatas.Count; ++index)
                {
                    sw.Write(pHardwareMonitoredDatas[index].Unit);

                    if (index < pHardwareMonitoredDatas.Count - 1)
                        sw.Write(",");
                    else
                        sw.WriteLine();
                }

                // The UUID row also starts with an empty cell so its columns stay under the
                // values; two entries give ",uuid1,uuid2".
                sw.Write(",");

                for (int index = 0; index < pHardwareMonitoredDatas.Count; ++index)
                {
                    sw.Write(pHardwareMonitoredDatas[index].DeviceUUID.ToString());

                    if (index < pHardwareMonitoredDatas.Count - 1)
                        sw.Write(",");
                    else
                        sw.WriteLine();
                }

                sw.Write("Time,");

                for (Int32 index = 0; index < pHardwareMonitoredDatas.Count; ++index)
                {
                    sw.Write('\"');
                    sw.Write(pHardwareMonitoredDatas[index].Title);
                    sw.Write('\"');

                    if (index < pHardwareMonitoredDatas.Count - 1)
                        sw.Write(",");
                    else
                        sw.WriteLine();
                }
            }
        }
        #endregion
    }
}
