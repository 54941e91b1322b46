/*
 * Gives callers the $HEALTH$ sensor readings and titles by pairing a header with a data manager.
 * The header answers Supported and DeviceCount, and the data manager answers readings and
 * language-pack titles; GetTitle can bypass the language pack.
 */
namespace ezflib
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Facade over one EasyHealthHeader and its data manager: the sensor readings of the $HEALTH$
    /// table and their titles.
    /// </summary>
    public class EasyHealthComWrapper : IEasyHealth
    {
        private EasyHealthHeader m_headerParser;
        private EasyHealthData m_pEasyHealthDataMgr;
        /// <summary>
        /// Fixed at construction; when it is false, GetTitle never consults the data manager.
        /// </summary>
        private bool m_bEnableMultiLanguage;

        /// <summary>
        /// The parameterless constructor turns multi-language titles on.
        /// </summary>
        public EasyHealthComWrapper() : this(true) { }

        /// <summary>
        /// With multi-language titles off, a title is the sensor's UUID in decimal.
        /// </summary>
        public EasyHealthComWrapper(bool bEnableMultiLanguage)
        {
            m_bEnableMultiLanguage = bEnableMultiLanguage;
            m_headerParser = new EasyHealthHeader();
            m_pEasyHealthDataMgr = new EasyHealthData();
        }

        public bool Supported
        {
            get { return m_headerParser.Supported; }
        }

        public bool LanguagePackSupported
        {
            get { return m_pEasyHealthDataMgr.LanguagePackSupported; }
        }

        public uint DeviceCount
        {
            get { return m_headerParser.DeviceDescriptorCount; }
        }

        public void GetCurrentValue(ulong ulDeviceIndex, ref EasyHealthDeviceDescription pEasyHealthDeviceDescription)
        {
            m_pEasyHealthDataMgr.GetCurrentValue(ulDeviceIndex, ref pEasyHealthDeviceDescription);
        }

        public void GetCurrentValue(ref List<EasyHealthDeviceDescription> pEasyHealthDeviceDescriptions)
        {
            m_pEasyHealthDataMgr.GetCurrentValue(ref pEasyHealthDeviceDescriptions);
        }

        public void GetTitle(ushort applicationID, out string pVal)
        {
            if (!m_bEnableMultiLanguage)
            {
                // Example: application id 37 yields "37", whether or not a language pack exists.
                pVal = applicationID.ToString();
                return;
            }
            m_pEasyHealthDataMgr.GetTitle(applicationID, out pVal);
        }
    }
}
