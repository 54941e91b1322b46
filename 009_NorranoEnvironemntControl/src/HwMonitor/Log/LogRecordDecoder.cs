/*
 * Reads a day's CSV log back into HardwareMonitoredDataCollection entries. FindLogRecordDecoder
 * opens the file for a date and counts the header rows up to the first line containing Time. It
 * returns LogRecordDecoderEx for four header rows and LogRecordDecoder for anything else. A
 * decoder first turns the header rows into a template collection with one entry per column,
 * holding type, unit, title and, in the four-row layout, a device ID. Each later row becomes one
 * entry per value column, copying the template's metadata and the row's own timestamp. Any
 * exception while reading leaves the output empty rather than partly filled.
 */
using System;
using System.IO;
using System.Linq;

namespace Norrano.EnvironemntControl.HwMonitor.Log
{
    public class FindLogRecordDecoder : LogFile
    {
        private const string STR_DATETIME_TITLE = "Time";
        /// <summary>
        /// A header of this many rows means type, unit, device-ID and title rows; any other count
        /// is read as the three-row layout.
        /// </summary>
        private const int    VAL_MAX_HEADER_ROW_COUNT = 4;

        /// <summary>
        /// Parses a hyphen-separated year-month-day string. On a parse failure pLogDecoder stays
        /// null, while parts outside calendar range make the DateTime constructor throw.
        /// </summary>
        public virtual void Find(string pickDateTime, out LogRecordDecoder pLogDecoder)
        {
            bool bOk        = false;
            int  iVal       = 0;
            int  iMonthVal  = iVal;
            int  iDayVal    = iVal;
            int  iYearVal   = iVal;
            pLogDecoder     = null;

            bOk = TranslateToYearMonthDay(pickDateTime, out iYearVal, out iMonthVal, out iDayVal);
            if (!bOk) return;

            DateTime pickDate = new DateTime(iYearVal, iMonthVal, iDayVal);
            Find(pickDate, out pLogDecoder);
        }

        /// <summary>
        /// Never yields null. A missing file, an unreadable file or a missing Time row gives a
        /// count of 0, which selects the three-row decoder.
        /// </summary>
        public void Find(DateTime logDatTime, out LogRecordDecoder pLogDecoder)
        {
            int iHeaderRowCount = 0;

            pLogDecoder = null;
            RetrieveRowCount4Header(logDatTime, out iHeaderRowCount);
            switch(iHeaderRowCount)
            {
                case VAL_MAX_HEADER_ROW_COUNT:
                    pLogDecoder = new LogRecordDecoderEx();
                    break;
                case 3:
                default:
                    pLogDecoder = new LogRecordDecoder();
                    break;
            }
        }

        /// <summary>
        /// Counts non-blank lines before the first line that contains Time anywhere. If Time starts
        /// that line, the count is those lines plus one, so type, unit and device-ID rows followed
        /// by "Time,..." give 4. If Time appears later in the line, or no line holds it, the count
        /// is 0.
        /// </summary>
        private void RetrieveRowCount4Header(DateTime pickDateTime, out int pHeaderRowCount)
        {
            string logFilename = string.Empty;
            string textBuffer = string.Empty;
            int    iRowIndex = 0;
            int    iKeywordIndex = 0;
            HardwareMonitoredDataCollection titleSource = null;
            pHeaderRowCount = 0;

            logFilename = RetrieveFileName(pickDateTime);
            if (logFilename.Length == 0) return;
            if ( !File.Exists(logFilename) ) return;

            try
            {
                iRowIndex   = 0;
                titleSource = new HardwareMonitoredDataCollection();
                using (StreamReader reader = new StreamReader(logFilename))
                {
                    do
                    {
                        textBuffer = reader.ReadLine();
                        // At end of file ReadLine gives null, which lands here and then fails the
                        // loop condition, ending the scan.
                        if (string.IsNullOrEmpty(textBuffer)) continue;     // Blank line
                        if (textBuffer.Trim() == "") continue;              // Blank line
                        iKeywordIndex = textBuffer.IndexOf(STR_DATETIME_TITLE);
                        if (iKeywordIndex < 0)                              // Non-matching keyword, Header-row
                        {
                            iRowIndex++;
                            continue;
                        }
                        if (iKeywordIndex > 0)
                        {
                            pHeaderRowCount = 0;
                        }
                        else
                        {
                            pHeaderRowCount = iRowIndex + 1;
                        }
                        break;
                    } while (textBuffer != null);
                }
            }
            catch 
            {
                // A read error is treated as having no recognisable header, which steers Find to
                // the base decoder.
                pHeaderRowCount = 0;
            }
        }
    }

    public class LogRecordDecoder : LogFile
    {
        public LogRecordDecoder() : base()
        {
        }

        /// <summary>
        /// A malformed date string returns without touching the output collection; parts outside
        /// calendar range throw from the DateTime constructor.
        /// </summary>
        public virtual void GetHardwareMonitorDatas(string pickDateTime,  ref HardwareMonitoredDataCollection pHardwareMonitoredDatas)
        {
            bool bOk = false;
            int  iVal = 0;
            int  iMonthVal = iVal;
            int  iDayVal   = iVal;
            int  iYearVal  = iVal;
            
            bOk = TranslateToYearMonthDay(pickDateTime, out iYearVal, out iMonthVal, out iDayVal);
            if (!bOk) return;

            DateTime pickDate = new DateTime(iYearVal, iMonthVal, iDayVal);
            RetrieveHardwareMonitorDatas(pickDate, ref pHardwareMonitoredDatas);
        }

        public virtual void GetHardwareMonitorDatas(DateTime pickDateTime,  ref HardwareMonitoredDataCollection pHardwareMonitoredDatas)
        {
            RetrieveHardwareMonitorDatas(pickDateTime, ref pHardwareMonitoredDatas);
        }

        #region Internal functions
        
        //
        // 日誌內容的格式
        // 第一行是數據類型，第二行是數據的單位，第三行是標題，從第四行開始是當前的日期和各種監控數據
        //
        protected void SplitString4Type(string lineText, ref HardwareMonitoredDataCollection pHardwareMonitoredDatas)
        {
            // Rebuilds the template from scratch with one entry per non-blank comma-separated
            // token, in column order, so later rows map onto entries by position. Names that match
            // no known type become SensorTypes.None; ",Voltage,Fan" gives two entries.
            if (lineText.Length == 0) return;
            if (pHardwareMonitoredDatas == null) return;
            if (pHardwareMonitoredDatas.Count > 0) pHardwareMonitoredDatas.Clear();

            string[] tokens = lineText.Split(new char[] { ',' });
            foreach(string token in tokens)
            {
                // Bypass the blank line 
                if (token.Trim() == "") continue;

                Console.WriteLine(token);
                SensorTypes type = SensorTypes.None;
                type = TranslateToSensorType(token);
                pHardwareMonitoredDatas.Add( new HardwareMonitoredData() { Type = type } );
            }
        }

        /// <summary>
        /// Assigns units to template entries in order. Only the first blank token is skipped; later
        /// blanks become empty units, so ",V,,RPM" gives V, an empty unit and RPM. Tokens beyond
        /// the template count are ignored.
        /// </summary>
        protected void SplitString4Unit(string lineText, ref HardwareMonitoredDataCollection pHardwareMonitoredDatas)
        {
            bool bMatched = true;

            int iDscIndex = 0;

            if (lineText.Length == 0) return;
            if (pHardwareMonitoredDatas == null) return;
            if (pHardwareMonitoredDatas.Count == 0) return;
            
            string[] tokens = lineText.Split(new char[] { ',' });

            foreach (string token in tokens)
            {
                // Bypass the blank line in the first position
                if (token.Trim() == "" && bMatched != false)
                {
                    bMatched = false;
                    continue;
                }
                if (iDscIndex >= pHardwareMonitoredDatas.Count) return;
                Console.WriteLine("SplitString4Unit: unit = {0}", token);
                pHardwareMonitoredDatas[iDscIndex].Unit = token;
                iDscIndex++;
            }
            return;
        }

        /// <summary>
        /// Assigns titles in order, skipping every blank token and any token that trims to Time,
        /// then stripping double quotes: Time,"CPU","+12V" gives CPU and +12V. A quoted "Time" is
        /// not skipped, because the check runs before quotes are removed.
        /// </summary>
        protected void SplitString4Title(string lineText, ref HardwareMonitoredDataCollection pHardwareMonitoredDatas)
        {
            int iDscIndex = 0;
            if (lineText.Length == 0) return;
            if (pHardwareMonitoredDatas == null) return;
            if (pHardwareMonitoredDatas.Count == 0) return;

            string newToken;
            string[] stringCollection = lineText.Split(new char[] { ',' });

            foreach (string token in stringCollection)
            {
                // Bypass the blank line                
                if (token.Trim() == "") continue;

                // For the first column need to ignore
                if (token.Trim() == "Time") continue;
                if (iDscIndex >= pHardwareMonitoredDatas.Count) return;
                newToken = token.Replace(@"""", string.Empty).Trim();
                pHardwareMonitoredDatas[iDscIndex].Title = newToken;
                iDscIndex++;
            }
            return;
        }

        /// <summary>
        /// Appends one entry per value in the row and does not clear the output, so successive rows
        /// accumulate. The first non-blank token must be a timestamp in the invariant culture's
        /// general date and long time pattern, or ParseExact throws and the rethrow reaches the
        /// caller's catch. Blank cells are skipped without advancing the column, so "t,1.2,,5"
        /// gives 1.2 to column 0 and 5 to column 1.
        /// </summary>
        protected void SplitString4Data(string              lineText, 
                                        ref HardwareMonitoredDataCollection  pTitleSourceDatas,
                                        ref HardwareMonitoredDataCollection  pHardwareMonitoredDatas)
        {
            bool bFirstTime = true;
            int iIndex = 0;
            if (lineText.Length == 0) return;
            if (pTitleSourceDatas == null) return;
            if (pTitleSourceDatas.Count == 0) return;
            if (pHardwareMonitoredDatas == null) return;
            DateTime detectionTime = DateTime.Now;
            try
            {
                string[] stringCollection = lineText.Split(new char[] { ',' });
                foreach (string token in stringCollection)
                {
                    // Blank token is not valid
                    if (token.Trim() == "") continue;
                    // Values beyond the template's column count are dropped.
                    if (iIndex >= pTitleSourceDatas.Count) break;
                    if (bFirstTime)
                    {
                        string format = @"G";
                        detectionTime = DateTime.ParseExact(token, format, System.Globalization.CultureInfo.InvariantCulture);
                        bFirstTime = false;
                        continue;
                    }
                    HardwareMonitoredData data = new HardwareMonitoredData();
                    data.Title = pTitleSourceDatas[iIndex].Title;
                    data.Type  = pTitleSourceDatas[iIndex].Type;
                    data.DeviceUUID  = pTitleSourceDatas[iIndex].DeviceUUID;
                    data.Value = EnvironemntControl.DataStructure.ConvertBaseDataType.ToSingle(token, false);
                    data.Unit  = pTitleSourceDatas[iIndex].Unit;
                    data.DetectionTime = detectionTime;
                    pHardwareMonitoredDatas.Add( data );
                    iIndex++;                       // advance the index to next data item
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Matches the whole token against the names Voltage, Temperature, Frequency, Fan and
        /// Power, ignoring case. Surrounding spaces or any other text give None.
        /// </summary>
        protected SensorTypes TranslateToSensorType(string textToken)
        {
            SensorTypes sType = SensorTypes.None;

            if (textToken.Length == 0) return sType;

            if (String.Compare(textToken, (SensorTypes.Voltage).ToString(), true) == 0)
            {
                sType = SensorTypes.Voltage;
            }
            else if (String.Compare(textToken, (SensorTypes.Temperature).ToString(), true) == 0)
            {
                sType = SensorTypes.Temperature;
            }
            else if (String.Compare(textToken, (SensorTypes.Frequency).ToString(), true) == 0)
            {
                sType = SensorTypes.Frequency;
            }
            else if (String.Compare(textToken, (SensorTypes.Fan).ToString(), true) == 0)
            {
                sType = SensorTypes.Fan;
            }
            else if (String.Compare(textToken, (SensorTypes.Power).ToString(), true) == 0)
            {
                sType = SensorTypes.Power;
            }
            return sType;
        }

        /// <summary>
        /// Clears the output, then walks the non-empty lines: the first three become the type, unit
        /// and title rows, and every later line is a data row. A missing file leaves the output
        /// empty.
        /// </summary>
        private void RetrieveHardwareMonitorDatas(DateTime pickDateTime,  ref HardwareMonitoredDataCollection pHardwareMonitoredDatas)
        {
            if (pHardwareMonitoredDatas == null) return;
            if (pHardwareMonitoredDatas.Count > 0) pHardwareMonitoredDatas.Clear();

            string logFilename = string.Empty;

            logFilename = RetrieveFileName(pickDateTime);
            if (logFilename.Length == 0) return;
            if (!File.Exists(logFilename)) return;

            try
            {
                String ReportLine;
                int iRowIndex = 0;
                HardwareMonitoredDataCollection titleSource = new HardwareMonitoredDataCollection();
                using (StreamReader reader = new StreamReader(logFilename))
                {
                    do
                    {
                        ReportLine = reader.ReadLine();
                        // Only null or empty lines are skipped; a line of spaces still counts as a
                        // header or data row.
                        if (string.IsNullOrEmpty(ReportLine)) continue;             // Blank line
                        if (iRowIndex == 0) 
                        {
                            SplitString4Type(ReportLine, ref titleSource); 
                            ++iRowIndex;
                        }
                        else if (iRowIndex == 1) 
                        { 
                            SplitString4Unit(ReportLine, ref titleSource); 
                            ++iRowIndex;
                        }
                        else if (iRowIndex == 2) 
                        { 
                            SplitString4Title(ReportLine, ref titleSource); 
                            ++iRowIndex;
                        }
                        else 
                        {
                            // The same titleSource is passed for every row, so each data row maps
                            // onto one shared template.
                            SplitString4Data(ReportLine, ref titleSource, ref pHardwareMonitoredDatas);
                        }
                    } while (ReportLine != null);
                }
            }
            catch
            {
                // Any error, such as a malformed timestamp, discards everything read so far, so
                // callers get the whole day or nothing.
                if (pHardwareMonitoredDatas.Count > 0) pHardwareMonitoredDatas.Clear();
            }
        }
         #endregion
    }

    /// <summary>
    /// Handles logs that have a device-ID row between the units and the titles. Both public methods
    /// are overridden so calls reach this class's own private reader; the base reader is private
    /// and would not handle the extra row.
    /// </summary>
    public class LogRecordDecoderEx : LogRecordDecoder
    {
        /// <summary>
        /// Parses the date string the same way as the base method, but routes to this class's
        /// four-header reader.
        /// </summary>
        public override void GetHardwareMonitorDatas(string pickDateTime, ref HardwareMonitoredDataCollection pHardwareMonitoredDatas)
        {
            bool bOk = false;
            int iVal = 0;
            int iMonthVal = iVal;
            int iDayVal = iVal;
            int iYearVal = iVal;
            
            bOk = TranslateToYearMonthDay(pickDateTime, out iYearVal, out iMonthVal, out iDayVal);
            if (!bOk) return;

            DateTime pickDate = new DateTime(iYearVal, iMonthVal, iDayVal);
            RetrieveHardwareMonitorDatas(pickDate, ref pHardwareMonitoredDatas);
        }

        public override void GetHardwareMonitorDatas(DateTime pickDateTime, ref HardwareMonitoredDataCollection pHardwareMonitoredDatas)
        {
            RetrieveHardwareMonitorDatas(pickDateTime, ref pHardwareMonitoredDatas);
        }

        #region Internal functions
        /// <summary>
        /// Works like SplitString4Unit, but stores each token as a 16-bit device ID. A non-numeric
        /// token or one above 65535 makes Convert.ToUInt16 throw, which the reader's catch turns
        /// into an empty result.
        /// </summary>
        private void SplitString4DeviceUUID(string lineText, ref HardwareMonitoredDataCollection pHardwareMonitoredDatas)
        {
            bool bMatched = true;

            int iDscIndex = 0;

            if (lineText.Length == 0) return;
            if (pHardwareMonitoredDatas == null) return;
            if (pHardwareMonitoredDatas.Count == 0) return;
            
            string[] tokens = lineText.Split(new char[] { ',' });

            foreach (string token in tokens)
            {
                // Bypass the blank line in the first position
                if (token.Trim() == "" && bMatched != false)
                {
                    bMatched = false;
                    continue;
                }
                if (iDscIndex >= pHardwareMonitoredDatas.Count) return;
                Console.WriteLine("SplitString4Unit: DeviceUUID = {0}", token);
                pHardwareMonitoredDatas[iDscIndex].DeviceUUID = Convert.ToUInt16(token);
                iDscIndex++;
            }
            return;
        }

        /// <summary>
        /// Same walk as the base reader, but with four header rows: types, units, device IDs, then
        /// titles; everything after them is data.
        /// </summary>
        private void RetrieveHardwareMonitorDatas(DateTime pickDateTime,  ref HardwareMonitoredDataCollection pHardwareMonitoredDatas)
        {
            if (pHardwareMonitoredDatas == null) return;
            if (pHardwareMonitoredDatas.Count > 0) pHardwareMonitoredDatas.Clear();

            string logFilename = string.Empty;

            logFilename = RetrieveFileName(pickDateTime);
            if (logFilename.Length == 0) return;
            if (!File.Exists(logFilename)) return;

            try
            {
                String ReportLine;
                int iRowIndex = 0;
                HardwareMonitoredDataCollection titleSource = new HardwareMonitoredDataCollection();
                using (StreamReader reader = new StreamReader(logFilename))
                {
                    do
                    {
                        ReportLine = reader.ReadLine();
                        if (string.IsNullOrEmpty(ReportLine)) continue;             // Blank line
                        if (iRowIndex == 0) 
                        {
                            SplitString4Type(ReportLine, ref titleSource); 
                            ++iRowIndex;
                        }
                        else if (iRowIndex == 1) 
                        { 
                            SplitString4Unit(ReportLine, ref titleSource); 
                            ++iRowIndex;
                        }
                        else if (iRowIndex == 2) 
                        { 
                            SplitString4DeviceUUID(ReportLine, ref titleSource); 
                            ++iRowIndex;
                        }
                        else if (iRowIndex == 3) 
                        { 
                            SplitString4Title(ReportLine, ref titleSource); 
                            ++iRowIndex;
                        }
                        else 
                        {
                            SplitString4Data(ReportLine, ref titleSource, ref pHardwareMonitoredDatas);
                        }
                    } while (ReportLine != null);
                }
            }
            catch
            {
                if (pHardwareMonitoredDatas.Count > 0) pHardwareMonitoredDatas.Clear();
            }
        }
        #endregion
    }
}
