/*
 * Passes reads and writes of the $EZVOLT$ voltage items straight to an EasyVoltageData. Supported
 * and DeviceCount come from a separate EasyVoltageHeader that the wrapper builds itself. The data
 * manager constructs its own header, so the two are independent instances.
 */
namespace ezflib
{
    using System.Collections.Generic;

    /// <summary>
    /// Facade over one EasyVoltageHeader and its data manager: the voltage items of the $EZVOLT$
    /// table, read and written as the setup items are.
    /// </summary>
    public class EasyVoltageComWrapper : IEasyVoltage
    {
        private EasyVoltageHeader m_headerParser;
        private EasyVoltageData m_pEasyVoltageDataMgr;

        /// <summary>
        /// Both objects are created even for an unsupported table; the wrapper still works, but
        /// list reads return empty and writes do nothing.
        /// </summary>
        public EasyVoltageComWrapper()
        {
            m_headerParser = new EasyVoltageHeader();
            m_pEasyVoltageDataMgr = new EasyVoltageData();
        }

        public bool Supported
        {
            get { return m_headerParser.Supported; }
        }

        public bool LanguagePackSupported
        {
            get { return m_pEasyVoltageDataMgr.LanguagePackSupported; }
        }

        public uint DeviceCount
        {
            get { return m_headerParser.DeviceDescriptorCount; }
        }

        public void GetCurrentValue(ulong ulDeviceIndex, ref EasyVoltageDeviceDescription pVal)
        {
            m_pEasyVoltageDataMgr.GetCurrentValue(ulDeviceIndex, ref pVal);
        }

        public void GetCurrentValue(ref List<EasyVoltageDeviceDescription> pEasyVoltageDeviceDescriptions)
        {
            m_pEasyVoltageDataMgr.GetCurrentValue(ref pEasyVoltageDeviceDescriptions);
        }

        /// <summary>
        /// A single-item write goes through the data manager's list overload, so each call sends
        /// one SMI request.
        /// </summary>
        public void SetCurrentValue(ulong ulDeviceIndex, ulong newVal)
        {
            m_pEasyVoltageDataMgr.SetCurrentValue(ulDeviceIndex, newVal);
        }

        public void SetCurrentValue(List<EasyCurrentValue> oEasyCurrentValues)
        {
            m_pEasyVoltageDataMgr.SetCurrentValue(oEasyCurrentValues);
        }

        /// <summary>
        /// Titles always come from the data manager's language file; unlike EasyHealthComWrapper,
        /// there is no switch to skip it.
        /// </summary>
        public void GetTitle(ulong stringTokenId, out string pVal)
        {
            m_pEasyVoltageDataMgr.GetTitle(stringTokenId, out pVal);
        }
    }
}
