/*
 * Builds file paths for overclock profiles, fan profiles and fan calibration files inside a
 * Profile folder under the process's current working directory. Each file path method resolves the
 * folder, creates it if missing, then joins a name made of a prefix, the index and the xml
 * extension. Only overclock indexes are range-checked, 1 to 5 inclusive; fan indexes go into the
 * name as given.
 */
using System;
using System.IO;

namespace bralezo
{
    class XmlProfileFilePath
    {
        // Profile folder...
        private const string STR_PROFILE_FOLDER_NAME = "Profile";

        // OC Section
        private const string STR_OC_PROFILE_EXTENSION_NAME = "xml";
        /// <summary>
        /// Overclock file names are this prefix followed directly by the slot number.
        /// </summary>
        private const string STR_OC_PROFILE_PREFIX_NAME = "ocProfile";

        // Fan Section
        private const string STR_FAN_PROFILE_EXTENSION_NAME = "xml";
        /// <summary>
        /// Fan profile names use this prefix followed by the fan control index.
        /// </summary>
        private const string STR_FAN_PROFILE_PREFIX_NAME = "FanProfile";
        private const string STR_FAN_CALIBRATE_EXTENSION_NAME = "xml";
        /// <summary>
        /// Calibration names use this prefix followed by the fan control index.
        /// </summary>
        private const string STR_FAN_CALIBRATE_PREFIX_NAME = "FanCalibrate";

        /// <summary>
        /// Inclusive upper and lower bounds of the accepted overclock index.
        /// </summary>
        private const int VAL_MAX_OC_PROFILE = 5;
        private const int VAL_IDX_OC_START_PROFILE = 1;


        /// <summary>
        /// Always 5, the same bound GetOverclockFilePath enforces.
        /// </summary>
        public int MaxOverclockProfileCount
        {
            get
            {
                return VAL_MAX_OC_PROFILE;
            }
        }

        /// <summary>
        /// Returns the folder path without creating the folder, unlike the file path methods.
        /// </summary>
        public void GetPath(out String pProfileDirectoryPath)
        {
            RetrievePath(out pProfileDirectoryPath);
        }

        public void GetOverclockFilePath(int profileIndex, out String pProfileFilePath)
        {
            string profileDierctoryPath = String.Empty;
            String profileName = String.Empty;
            pProfileFilePath = String.Empty;

            // For example, 0 or 6 throws IndexOutOfRangeException before any folder is created.
            if (profileIndex < VAL_IDX_OC_START_PROFILE || profileIndex > VAL_MAX_OC_PROFILE)
            {
                throw new IndexOutOfRangeException();
            }

            // First: Retrieve the directory name...
            RetrievePath(out profileDierctoryPath);

            // If directory is not existed, re-create it...
            if (!Directory.Exists(profileDierctoryPath))
            {
                // Creating the folder here is a side effect of asking for a path, so callers can
                // write to it directly.
                Directory.CreateDirectory(profileDierctoryPath);
            }

            // Second: Assemble the file name
            profileName = String.Format("{0}{1}.{2}", STR_OC_PROFILE_PREFIX_NAME, profileIndex, STR_OC_PROFILE_EXTENSION_NAME);
            // For example, index 3 gives ocProfile3.xml inside the Profile folder.
            pProfileFilePath = Path.Combine(profileDierctoryPath, profileName);
        }

        /// <summary>
        /// Any int is accepted, including negative ones: -1 gives FanProfile-1.xml.
        /// </summary>
        public void GetFanFilePath(int fanControlIndex, out String pProfileFilePath)
        {
            string profileDierctoryPath = String.Empty;
            String profileName = String.Empty;
            pProfileFilePath = String.Empty;

            // First...
            RetrievePath(out profileDierctoryPath);

            // If directory is not existed, re-create it...
            if (!Directory.Exists(profileDierctoryPath))
            {
                Directory.CreateDirectory(profileDierctoryPath);
            }

            // Second...
            profileName = String.Format("{0}{1}.{2}", STR_FAN_PROFILE_PREFIX_NAME, fanControlIndex, STR_FAN_PROFILE_EXTENSION_NAME);
            pProfileFilePath = Path.Combine(profileDierctoryPath, profileName);
        }

        /// <summary>
        /// Works as GetFanFilePath but with the FanCalibrate prefix, so index 2 gives
        /// FanCalibrate2.xml.
        /// </summary>
        public void GetFanCalibrateFilePath(int fanControlIndex, out String pProfileFilePath)
        {
            string profileDierctoryPath = String.Empty;
            String profileName = String.Empty;
            pProfileFilePath = String.Empty;

            // First...
            RetrievePath(out profileDierctoryPath);

            // If directory is not existed, re-create it...
            if (!Directory.Exists(profileDierctoryPath))
            {
                Directory.CreateDirectory(profileDierctoryPath);
            }

            // Second...
            profileName = String.Format("{0}{1}.{2}", STR_FAN_CALIBRATE_PREFIX_NAME, fanControlIndex, STR_FAN_CALIBRATE_EXTENSION_NAME);
            pProfileFilePath = Path.Combine(profileDierctoryPath, profileName);
        }

        // Retrieve Directory Path...
        private void RetrievePath(out String pProfileDirectoryPath)
        {
            // The current working directory is used, not the executable's location, so the folder
            // moves if the process's current directory changes.
            string strExecutionPath = String.Empty;
            pProfileDirectoryPath = String.Empty;

            // First: Retrieve the app execution path
            strExecutionPath = Directory.GetCurrentDirectory();


            // Second: Assembel the profile folder path
            pProfileDirectoryPath = Path.Combine(strExecutionPath, STR_PROFILE_FOLDER_NAME);

        }
    }
}
