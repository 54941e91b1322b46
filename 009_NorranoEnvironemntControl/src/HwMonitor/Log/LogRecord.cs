/*
 * Appends throttled rows of sensor values to a daily CSV log file. Log passes straight to
 * WriteLog, which drops empty collections and calls that come too soon after LastLoggedTime.
 * WriteLog then picks the file for the current day through LogFile.RetrieveFileName and writes
 * header rows through CreateNewLogFile when that file is missing or its first line is empty. After
 * that it appends one row holding a timestamp and each entry's value. Day, FileName and
 * LastLoggedTime carry state between calls, and subclasses change the header layout by overriding
 * CreateNewLogFile.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;

namespace Norrano.EnvironemntControl.HwMonitor.Log
{
    public class LogRecord : LogFile
    {
        #region Constructor
        public LogRecord()
        {
            InitMemberVariables();
            CreateLogDirectory();
        }
        #endregion

        #region Properties
        public string FileName
        {
            get;
            protected set;
        }
        public DateTime Day
        {
            get;
            protected set;
        }
        public DateTime LastLoggedTime
        {
            get;
            protected set;
        }
        /// <summary>
        /// Minimum spacing between written rows; WriteLog allows half a second of slack below it.
        /// </summary>
        public TimeSpan LoggingInterval { get; set; }
        #endregion

        #region Methods
        public virtual void Log(ref HardwareMonitoredDataCollection pHardwareMonitoredDatas)
        {
            WriteLog(ref pHardwareMonitoredDatas);
        }

        /// <summary>
        /// An empty FileName counts as no file.
        /// </summary>
        public Boolean IsFileExist()
        {
            Boolean isexist = false;

            if ((FileName).Length == 0)
                return isexist;

            isexist = File.Exists(FileName);

            return isexist;
        }

        /// <summary>
        /// Does nothing when FileName is empty or names a file that is absent.
        /// </summary>
        public void DeleteFile()
        {
            if ((FileName).Length == 0)
                return;

            if (File.Exists(FileName) == false)
                return;

            File.Delete(FileName);
        }
        #endregion

        #region Protected Methods
        protected virtual void WriteLog(ref HardwareMonitoredDataCollection pHardwareMonitoredDatas)
        {
            DateTime currentTime = DateTime.Now;
            // 5,000,000 ticks is 0.5 s, so with a 5 s interval and a last write at 12:00:00, a
            // call at 12:00:04.4 is skipped and one at 12:00:04.6 writes. While LastLoggedTime is
            // DateTime.MinValue, the interval must be at least 0.5 s, or this sum falls below
            // MinValue and throws.
            DateTime remainingLoggingTime = (LastLoggedTime + LoggingInterval) - (new TimeSpan(5000000));

            if (pHardwareMonitoredDatas.Count == 0)
                return;

            if (remainingLoggingTime > currentTime)
                return;

            // The file is chosen again when the date changes or the current file has been removed;
            // Day starts at DateTime.MinValue, so the first write always passes through here.
            if (Day != currentTime.Date || File.Exists(FileName) == false)
            {
                Day = currentTime.Date;
                FileName = LogFile.RetrieveFileName(Day);

                // A file whose first line cannot be read or is empty fails this check and is
                // overwritten with fresh headers.
                if (OpenExistingLogFile() == false)
                    CreateNewLogFile(ref pHardwareMonitoredDatas);
            }

            try
            {
                // FileMode.Append creates the file if needed, and FileShare.ReadWrite lets other
                // readers and writers keep the file open while a row is added.
                using (StreamWriter sw = new StreamWriter(new FileStream(FileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
                {
                    // Time and values use the invariant culture, so the row layout does not change
                    // with the user's locale; values use the round-trip "R" format.
                    sw.Write(currentTime.ToString("G", CultureInfo.InvariantCulture));
                    sw.Write(",");

                    for (Int32 index = 0; index < pHardwareMonitoredDatas.Count; ++index)
                    {
                        sw.Write(pHardwareMonitoredDatas[index].Value.ToString("R", CultureInfo.InvariantCulture));

                        // Commas go between values and a line break follows the last one, so three
                        // values give a row like "t,v1,v2,v3".
                        if (index < pHardwareMonitoredDatas.Count - 1)
                            sw.Write(",");
                        else
                            sw.WriteLine();
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Set in finally, so a failed write still starts a new interval and the next
                // attempt has to wait.
                LastLoggedTime = currentTime;
            }
        }

        protected virtual Boolean OpenExistingLogFile()
        {
            Boolean isexist = false;

            if (File.Exists(FileName) == false)
                return isexist;

            try
            {
                String firstLine = String.Empty;

                using (StreamReader sr = new StreamReader(FileName))
                {
                    firstLine = sr.ReadLine();
                }

                // A null first line (an empty file) and an empty first line both count as not
                // usable.
                if (String.IsNullOrEmpty(firstLine))
                    return isexist;
                else
                    isexist = true;
            }
            catch
            {
                isexist = false;
            }

            return isexist;
        }

        protected virtual void CreateNewLogFile(ref HardwareMonitoredDataCollection pHardwareMonitoredDatas)
        {
            if (pHardwareMonitoredDatas.Count == 0)
                return;

            // Opened with append set to false, so any earlier content of the file is replaced.
            using (StreamWriter sw = new StreamWriter(FileName, false, System.Text.Encoding.UTF8))
            {
                // The type and unit rows start with an empty cell so their columns line up with
                // the third row, which starts with "Time"; two entries give ",TypeA,TypeB", then
                // ",UnitA,UnitB", then "Time,"TitleA","TitleB"".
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

                for (Int32 index = 0; index < pHardwareMonitoredDatas.Count; ++index)
                {
                    sw.Write(pHardwareMonitoredDatas[index].Unit.ToString());

                    if (index < pHardwareMonitoredDatas.Count - 1)
                        sw.Write(",");
                    else
                        sw.WriteLine();
                }

                sw.Write("Time,");

                for (Int32 index = 0; index < pHardwareMonitoredDatas.Count; ++index)
                {
                    // Titles are wrapped in quotes, so a comma inside a title stays in one cell.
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

        #region Private Methods
        void InitObjects()
        {
        }

        void InitMemberVariables()
        {
            // Starting both times at DateTime.MinValue makes the first WriteLog call pass the
            // throttle and select today's file.
            Day = DateTime.MinValue;
            LastLoggedTime = DateTime.MinValue;
            // Default spacing of 5 seconds; FileName meanwhile holds the name for
            // DateTime.MinValue until the first write picks the real day.
            LoggingInterval = new TimeSpan(0, 0, 5);
            FileName = LogFile.RetrieveFileName(Day);
        }
        #endregion
    }
}
