namespace ezflib
{
    using System;

    /// <summary>
    /// Keeps the SMI data file: asks the firmware for every table and writes what it answers.
    /// </summary>
    public class EasyTableComWrapper
    {
        private SmiDataFile m_smiDataFile = new SmiDataFile();

        public string FilePath
        {
            get { return m_smiDataFile.FilePath; }
        }

        public bool FileExists
        {
            get { return m_smiDataFile.FileExists; }
        }

        /// <summary>
        /// Queries the four tables live (not from the file) and writes one entry for each.
        /// </summary>
        public void UpdateFile()
        {
            SmiDataCollection smiDatas = new SmiDataCollection();
            smiDatas.Add(ToSmiData("$EZSETUP", new EasySetupHeader(false)));
            smiDatas.Add(ToSmiData("$HEALTH$", new EasyHealthHeader(false)));
            smiDatas.Add(ToSmiData("$SMTFAN$", new EasySmartFanHeader(false)));
            smiDatas.Add(ToSmiData("$EZVOLT$", new EasyVoltageHeader(false)));
            m_smiDataFile.Write(smiDatas);
        }

        /// <summary>
        /// True when the $EZSETUP title file exists for the current language.
        /// </summary>
        public bool IsLanguagePackSupported()
        {
            return new EasySetupData().LanguagePackSupported;
        }

        private static SmiData ToSmiData(string signature, EasyFunctionHeader header)
        {
            SmiData smiData = new SmiData();
            smiData.Signature = signature;
            smiData.Supported = header.Supported;
            smiData.Port = header.SwSmiPort;
            smiData.BufferPhysicalAddress = header.BufferPhysicalAddress;
            return smiData;
        }
    }
}
