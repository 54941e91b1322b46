/*
 * Front end for the EasySetup interface. At construction it reads the format version from a header
 * parser and picks a data manager: EasySetupData for version 2.0, EasySetupDataEx1 for 2.1, and
 * NotSupportedException for any other version. Supported and DeviceCount come from the wrapper's
 * own header. Titles, language-pack support, and value reads and writes all go to the chosen data
 * manager. The read and write methods print the exception message to the console and then rethrow,
 * so callers still see every failure.
 */
namespace ezflib
{
    using System;
    using System.Collections.Generic;


    public class EasySetupComWrapper : IEasySetup
    {
        /// <summary>
        /// Header used only for the version lookup, Supported and DeviceCount; the data manager
        /// builds its own header instance.
        /// </summary>
        private EasySetupHeader m_headerParser;
        /// <summary>
        /// Set once by InitObject during construction; every data call goes through it.
        /// </summary>
        private EasySetupData m_pEasySetupDataMgr;

        public EasySetupComWrapper()
        {
            try
            {
                m_headerParser = new EasySetupHeader();
                bool bRetVal = false;

                // An unsupported version throws out of InitObject, so construction fails instead
                // of leaving m_pEasySetupDataMgr unset.
                bRetVal = InitObject(ref m_headerParser);
                if (false == bRetVal)
                {
                    return;
                }

            }
            catch (Exception excp)
            {
                throw;
            }
        }

        public bool Supported
        {
            get
            {
                return m_headerParser.Supported;
            }
        }

        /// <summary>
        /// stringTokenId is passed on as the data manager's application ID; an ID with no match in
        /// a loaded table comes back as its decimal text.
        /// </summary>
        public void GetTitle(ushort stringTokenId, out string pVal)
        {
            m_pEasySetupDataMgr.GetTitle(stringTokenId, out pVal);
        }

        public bool LanguagePackSupported
        {
            get
            {
                return m_pEasySetupDataMgr.LanguagePackSupported;
            }
        }


        public uint DeviceCount
        {
            get
            {
                return m_headerParser.DeviceDescriptorCount;
            }
        }

        public void GetCurrentValue(ulong ulDeviceIndex, ref EasySetupDeviceDescription pEasySetupDeviceDescription)
        {
            try
            {
                m_pEasySetupDataMgr.GetCurrentValue(ulDeviceIndex, ref pEasySetupDeviceDescription);

            }
            catch (Exception excp)
            {
                Console.WriteLine(excp.Message);
                throw;
            }
           
        }

        public void GetCurrentValue(ref List<EasySetupDeviceDescription> pEasySetupDeviceDescriptions)
        {
            try
            {
                m_pEasySetupDataMgr.GetCurrentValue(ref pEasySetupDeviceDescriptions);
            }
            catch (Exception excp)
            {
                Console.WriteLine(excp.Message);
                throw;
            }
          
        }

        public void SetCurrentValue(ulong ulDeviceIndex, ulong newValue)
        {
            try
            {
                m_pEasySetupDataMgr.SetCurrentValue(ulDeviceIndex, newValue);
            }
            catch (Exception excp)
            {
                Console.WriteLine(excp.Message);
                throw;
            }

        }

        /// <summary>
        /// The whole list is forwarded in one call, so the manager maps physical memory once for
        /// all entries instead of once per device.
        /// </summary>
        public void SetCurrentValue(List<EasyCurrentValue> oEasyCurrentValues)
        {
            try
            {
                m_pEasySetupDataMgr.SetCurrentValue(oEasyCurrentValues);
            }
            catch (Exception excp)
            {
                Console.WriteLine(excp.Message);
                throw;
            }
        }

        private bool InitObject(ref EasySetupHeader headerParser)
        {
            bool bRetVal = false;
            EASY_FUNCTION_VERSION easyFunctionVersion = new EASY_FUNCTION_VERSION();
            easyFunctionVersion.majorVersion = 0;
            easyFunctionVersion.minorVersion = 0;

            headerParser.GetVersion(out easyFunctionVersion);
            try
            {
                // Major version 2 is the only accepted family: 2.0 selects the base reader, 2.1
                // the subclass, and 2.2 or 3.0 throw NotSupportedException.
                if (2 == easyFunctionVersion.majorVersion)
                {
                    if (0 == easyFunctionVersion.minorVersion)
                    {
                        m_pEasySetupDataMgr = new EasySetupData();
                    }
                    else if (1 == easyFunctionVersion.minorVersion)
                    {
                        m_pEasySetupDataMgr = new EasySetupDataEx1();
                    }
                    else
                    {
                        bRetVal = false;
                        throw new System.NotSupportedException();
                    }
                }
                else
                {
                    bRetVal = false;
                    throw new System.NotSupportedException();
                }
            }
            catch (Exception excp)
            {
                throw;
            }

            return bRetVal;
        }
    }
}
