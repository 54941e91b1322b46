using System;
using System.IO;
using bralezo.Sensor;
using Norrano.EnvironemntControl.CoolingDevice.Fan;
using FanSpeedDataFile = bralezo.Sensor.FanSpeedDataFile;

namespace bralezo
{
    /// <summary>
    /// Each fan control will generates a profile file for storing calibration data.
    /// </summary>
    /// <remarks>
    /// File folder - Profile\
    /// File name structure - FanCalibrate?.xml
    /// ? - fan control index
    /// </remarks>
    internal class FanControlCalibrateFile
    {
        /// <summary>
        /// Naming convention
        /// </summary>
        #region constants == naming convention
        private const string STR_PROFILE_FOLDER_NAME = "Profile";
        private const string STR_FAN_CALIBRATE_EXTENSION_NAME = "xml";
        private const string STR_FAN_CALIBRATE_PREFIX_NAME = "FanCalibrate";
        #endregion constants

        /// <summary>
        /// Total fan control count in the current system
        /// </summary>
        public int FanControlCount { get; set; }

        /// <summary>
        /// Check if the calibration data file exist
        /// </summary>
        /// <remarks>True - exist, false - not exist</remarks>
        public bool IsCalibrateFileExist()
        {
            // Stays false only if the loop never runs, which the count check below rules out.
            bool isExist = false;

            if (this.FanControlCount == 0)
                throw new IndexOutOfRangeException();

            // Stops at the first missing file, so the result is true only when every fan has a
            // file.
            for (int index = 0; index < this.FanControlCount; index++)
            {
                isExist = this.IsCalibrateFileExist(index);
                if (!isExist)
                    break;
            }

            return isExist;
        }

        /// <summary>
        /// Check if the calibration data file exist
        /// </summary>
        /// <remarks>True - exist, false - not exist</remarks>
        public bool IsCalibrateFileExist(int fanControlIndex)
        {
            string refProfileFilePath = string.Empty;

            if (this.FanControlCount == 0)
                throw new IndexOutOfRangeException();

            // Negative indexes are not rejected here and produce a name such as
            // FanCalibrate-1.xml.
            if (fanControlIndex >= this.FanControlCount)
                throw new IndexOutOfRangeException();

            this.RetrieveProfileFilePath(fanControlIndex, out refProfileFilePath);

            return File.Exists(refProfileFilePath);
        }

        /// <summary>
        /// Read the calibration data from a profile
        /// </summary>
        /// <param name="fanControlIndex">Fan control index</param>
        /// <param name="pFanSpeedDatas">data collection to storage the data</param>
        public void ReadCalibrateData(int fanControlIndex, ref FanSpeedDataCollection pFanSpeedDatas)
        {
            string refProfileFilePath = string.Empty;

            if (this.FanControlCount == 0)
                throw new IndexOutOfRangeException();

            if (fanControlIndex >= this.FanControlCount)
                throw new IndexOutOfRangeException();

            try
            {
                this.RetrieveProfileFilePath(fanControlIndex, out refProfileFilePath);
                
                FanSpeedDataFile fanSpeedDataFile = new FanSpeedDataFile(refProfileFilePath);
                if (!fanSpeedDataFile.FileExist)
                    throw new FileNotFoundException();

                fanSpeedDataFile.Read(ref pFanSpeedDatas);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Write the calibration data to a profile
        /// </summary>
        /// <param name="fanControlIndex">Fan control index</param>
        /// <param name="pFanSpeedDatas">data collection to storage the data</param>
        public void WriteCalibrateData(int fanControlIndex, ref FanSpeedDataCollection pFanSpeedDatas)
        {
            string refProfileFilePath = string.Empty;

            if (this.FanControlCount == 0)
                throw new IndexOutOfRangeException();

            if (fanControlIndex >= this.FanControlCount)
                throw new IndexOutOfRangeException();

            // An empty collection is refused so that no empty calibration file replaces a valid
            // one.
            if (pFanSpeedDatas.Count == 0)
                throw new ArgumentException();

            try
            {
                this.RetrieveProfileFilePath(fanControlIndex, out refProfileFilePath);

                FanSpeedDataFile fanSpeedDataFile = new FanSpeedDataFile(refProfileFilePath);
                fanSpeedDataFile.Write(ref pFanSpeedDatas);

                // The file is hidden after every write; the attribute is set only when missing so
                // other attributes are kept.
                FileAttributes attributes = File.GetAttributes(refProfileFilePath);
                if ((attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    File.SetAttributes(refProfileFilePath, File.GetAttributes(refProfileFilePath) | FileAttributes.Hidden);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Delete the calibration data file
        /// </summary>
        /// <param name="fanControlIndex">Fan control index</param>
        public void DeleteCalibrateData(int fanControlIndex)
        {
            string refProfileFilePath = string.Empty;

            if (this.FanControlCount == 0)
                throw new IndexOutOfRangeException();

            if (fanControlIndex >= this.FanControlCount)
                throw new IndexOutOfRangeException();

            try
            {
                this.RetrieveProfileFilePath(fanControlIndex, out refProfileFilePath);

                if (!File.Exists(refProfileFilePath))
                    return;

                File.Delete(refProfileFilePath);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Retrieve calibration data file path
        /// </summary>
        /// <param name="fanControlIndex">Fan control index</param>
        /// <param name="pProfileFilePath">calibration data file path</param>
        private void RetrieveProfileFilePath(int fanControlIndex, out string pProfileFilePath)
        {
            string refCurrentDirectory = string.Empty;
            string refProfileFolderPath = string.Empty;
            string refFileName = string.Empty;

            pProfileFilePath = string.Empty;

            // The folder is resolved from the current working directory, not the program folder,
            // so changing the working directory moves where files are read and written.
            refCurrentDirectory = Directory.GetCurrentDirectory();
            refProfileFolderPath = Path.Combine(refCurrentDirectory, STR_PROFILE_FOLDER_NAME);
            // Even read and existence checks create the Profile folder if it is absent.
            if (!Directory.Exists(refProfileFolderPath))
            {
                Directory.CreateDirectory(refProfileFolderPath);
            }

            // For index 2 the name is FanCalibrate2.xml.
            refFileName = string.Format("{0}{1}.{2}", STR_FAN_CALIBRATE_PREFIX_NAME, fanControlIndex, STR_FAN_CALIBRATE_EXTENSION_NAME);
            pProfileFilePath = Path.Combine(refProfileFolderPath, refFileName);
        }

        /// <summary>
        /// Retrieve calibration data folder path
        /// </summary>
        /// <param name="pProfilePath">calibration data folder path</param>
        private void RetrieveProfileDirectoryPath(out string pProfilePath)
        {
            string refCurrentDirectory = string.Empty;

            pProfilePath = string.Empty;

            refCurrentDirectory = Directory.GetCurrentDirectory();
            pProfilePath = Path.Combine(refCurrentDirectory, STR_PROFILE_FOLDER_NAME);
        }
    }
}
