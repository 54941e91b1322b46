/*
 * Maps calendar dates to daily CSV log files in a Log folder under the application base directory;
 * each name is siv- plus the date in yyyy-MM-dd form. It also converts between those names, date
 * strings, and year, month and day numbers. The constructor fixes the working directory, prefix
 * and extension, and creates the log folder as hidden if it is missing. File paths always come
 * from RetrieveFileName, which uses the base directory directly rather than WorkingDirectory.
 * Derived log readers share the protected parsing helpers.
 */
using System;
using System.IO;
using System.Linq;

namespace Norrano.EnvironemntControl.HwMonitor.Log
{
    public class LogFile
    {
        protected const string STR_FOLDER_NAME        = "Log";
        /// <summary>
        /// The full file name for a date is siv-, then a four-digit year, two-digit month and
        /// two-digit day separated by hyphens, then .csv.
        /// </summary>
        protected const string STR_FILENAME_FORMAT    = "siv-{0:yyyy-MM-dd}.csv";
        protected const string STR_FILENAME_DATE_FORMAT  = "{0:yyyy-MM-dd}";


        protected const string STR_DEFAULT_FILE_EXTENSION  = ".csv"; 
        /// <summary>
        /// Name checks require the file name to start with this exact prefix; a difference in case
        /// makes the check fail.
        /// </summary>
        protected const string STR_DEFAULT_FILE_PREFIX = "siv-";

        public LogFile()
        {
            WorkingDirectory = RetrieveWorkingDirectory();
            FileNamePrefix = STR_DEFAULT_FILE_PREFIX;
            FileNameExtension = STR_DEFAULT_FILE_EXTENSION;

            CreateLogDirectory();
        }

        public string WorkingDirectory
        {
            get; protected set;
        }

        public string FileNamePrefix
        {
            get; protected set;
        }

        public string FileNameExtension
        {
            get; protected set;
        }

        /// <summary>
        /// Looks only at the path built from the date, so a file moved elsewhere or saved with
        /// another prefix is not found.
        /// </summary>
        public bool IsFileExist(DateTime pickDataTime)
        {
            bool bRet = false;

            string fileName = RetrieveFileName(pickDataTime);
            if (fileName.Length == 0) return bRet;

            bRet = File.Exists(fileName);

            return bRet;
        }

        /// <summary>
        /// A missing file is silently ignored; a file held open elsewhere lets File.Delete throw to
        /// the caller.
        /// </summary>
        public void DeleteFile(DateTime pickDataTime)
        {
            string fileName = RetrieveFileName(pickDataTime);
            if (fileName.Length == 0) return;

            if (!File.Exists(fileName)) return;

            File.Delete(fileName);
        }

        public string ToDateString(DateTime pickDateTime)
        {
            return TranslateToDateString(pickDateTime);
        }

        /// <summary>
        /// Returns the text after the siv- prefix when the path has a .csv extension in any case
        /// and starts with that prefix; otherwise it returns empty. The date part is not checked,
        /// so "siv-abc.csv" yields "abc".
        /// </summary>
        public string ToDateString(string fileName)
        {
            string dateText = string.Empty;
            RetrieveDateStringFromFilePath(fileName, ref dateText);
            return dateText;
        }

        public bool ToYearMonthDay(string pickDate, out int pYear, out int pMonth, out int pDay)
        {
            return TranslateToYearMonthDay(pickDate, out pYear, out pMonth, out pDay);
        }

        public static void DateToString(DateTime pickDateTime, out string pDateText)
        {
            pDateText = string.Format(STR_FILENAME_DATE_FORMAT, pickDateTime);
        }

        public static void DateToFilePath(DateTime logDatTime, out string pFilePath)
        {
            pFilePath = string.Empty;
            pFilePath = RetrieveFileName(logDatTime);
        }

        #region internal functions

        protected void CreateLogDirectory()
        {
            string logFolder;
            // Falls back to the default folder when no working directory is set, and stops if that
            // also comes back empty.
            if (WorkingDirectory == null || WorkingDirectory.Length == 0)
            {
                logFolder = RetrieveWorkingDirectory();
                if (logFolder.Length == 0) return;
                WorkingDirectory = logFolder;
            }
            else
            {
                logFolder = WorkingDirectory;
            }
            if (!Directory.Exists(logFolder))
            {
                // Hidden is applied only to a folder this call creates; an existing folder keeps
                // its attributes.
                DirectoryInfo di = Directory.CreateDirectory(logFolder);
                // Setting the attributes is Hidden + Directory
                di.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
                Console.WriteLine("The directory was created successfully at {0}.",
                                   Directory.GetCreationTime(logFolder));
            }
        }

        protected string TranslateToDateString(DateTime date)
        {
            return string.Format(STR_FILENAME_DATE_FORMAT, date);
        }

        /// <summary>
        /// Splits on hyphens and needs exactly three integer parts; "12-3-4" gives 12, 3, 4 and
        /// true. Values are not range-checked, so "1-13-40" also returns true. On failure, outputs
        /// already parsed keep their values: "12-ab-4" returns false with year 12. A null string
        /// throws on Length.
        /// </summary>
        protected bool TranslateToYearMonthDay(string pickDate,
                                    out int pYear, out int pMonth, out int pDay)
        {
            bool bok = false;
            bool bRet = false;
            int iCovertedValue = 0;
            
            pYear = pMonth = pDay = 0;

            if (pickDate.Length == 0) return bok;
            string[] tokens = pickDate.Split(new char[] { '-' });
            if (tokens.Count() == 0) return bok;                            // No matching criteria
            if (tokens.Count() != 3) return bok;                            // "-" should be 2, the splitting count is 3 as well

            bRet = int.TryParse(tokens[0], out iCovertedValue);
            if (!bRet) return bok;
            pYear = iCovertedValue;

            bRet = int.TryParse(tokens[1], out iCovertedValue);
            if (!bRet) return bok;
            pMonth = iCovertedValue;

            bRet = int.TryParse(tokens[2], out iCovertedValue);
            if (!bRet) return bok;
            pDay = iCovertedValue;

            bok = true;

            return bok;
        }

        protected static string RetrieveWorkingDirectory()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, STR_FOLDER_NAME);
        }

        /// <summary>
        /// Independent of WorkingDirectory and FileNamePrefix, so changing those does not move
        /// where files are looked up.
        /// </summary>
        protected static string RetrieveFileName(DateTime date)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, 
                                STR_FOLDER_NAME, 
                                string.Format(STR_FILENAME_FORMAT, date));                      // Format yyyy-MM-dd
        }

        /// <summary>
        /// Accepts a path whose extension equals .csv, ignoring case, and whose name starts with
        /// siv-, matching case. "siv-x.CSV" passes; "SIV-x.csv" does not.
        /// </summary>
        protected bool CheckFileNameFormat(string filePath)
        {
            bool bMatched = false;

            if (filePath.Length == 0) return bMatched;
            string fileExtName = Path.GetExtension(filePath);
            if (fileExtName.Length == 0) return bMatched;
            if (String.Compare(fileExtName, STR_DEFAULT_FILE_EXTENSION, true) != 0)
            {
                return bMatched;
            }
            string fileNameWithoutExt = Path.GetFileNameWithoutExtension(filePath);
            if (fileNameWithoutExt.Length == 0) return bMatched;
            if (fileNameWithoutExt.IndexOf(STR_DEFAULT_FILE_PREFIX) != 0) return bMatched;

            bMatched = true;

            return bMatched;
        }

        protected void RetrieveDateStringFromFilePath(string filePath, ref string pDateText)
        {
            if (!CheckFileNameFormat(filePath)) return;
            // A null buffer is left null. Once the format check passes, any earlier text is
            // replaced, at least by empty text.
            if (pDateText == null) return;
            pDateText = string.Empty;
            string fileNameWithoutExt = Path.GetFileNameWithoutExtension(filePath);
            if (fileNameWithoutExt.Length == 0) return;

            int iIndex = fileNameWithoutExt.IndexOf(STR_DEFAULT_FILE_PREFIX);
            if (iIndex != 0) return;
            pDateText = fileNameWithoutExt.Substring(STR_DEFAULT_FILE_PREFIX.Length);
        }
        #endregion
    }
}
