using System;

using Microsoft.Win32;
using Norrano.EnvironemntControl.Mainboard;
using Norrano.EnvironemntControl.Processor;
using Norrano.WinRegistry;

namespace Norrano.EnvironemntControl.Diagnostics
{
    /// <summary>
    /// Class AMD Specific implementation of HardwareAssistance, used for compare AMD CPU signature, motherboard model and BIOS version
    /// </summary>
    internal class AmdHardwareAid : HardwareAssistance
    {
        #region [ Constructor & Desctructor ]

        /// <summary>
        /// Class constructor
        /// </summary>
        public AmdHardwareAid()
        {
            // The AMD check order is processor, then BIOS version, then board model.
            InitObjects(null);
        }

        #endregion [ Constructor & Desctructor ]

        #region [ Public methods ]

        /// <summary>
        /// Create hardware info to registry. It can determine if there is different between current hardware info and last boot time for CPU family or not
        /// </summary>
        public override void CreateHardwareRegInfo()
        {
            CreateInfo();
        }

        /// <summary>
        /// Determines if there is different between current hardware info and last boot time for CPU family or not
        /// </summary>
        /// <returns>If hardware info is different, returns true, otherwise false</returns>
        public override bool IsHardwareDifferent()
        {
            bool bRet = false;

            // The order decides ChangeStatus. A processor change is reported even if the BIOS also
            // changed.
            bRet = CheckProcessorDifferent();
            if (bRet)
            {
                this.ChangeStatus = HadwareChangeStatus.HwChange_Processor;
                return bRet;
            }

            bRet = CheckBiosDifferent();
            if (bRet)
            {
                this.ChangeStatus = HadwareChangeStatus.HwChange_BiosVersion;
                return bRet;
            }

            bRet = CheckModelDifferent();
            if (bRet)
            {
                this.ChangeStatus = HadwareChangeStatus.HwChange_MotherboardModel;
                return bRet;
            }

            // When nothing differs, ChangeStatus is not reset and keeps its earlier value.
            return bRet;
        }

        /// <summary>
        /// Determines if there is different processor between current hardware info and last boot time
        /// </summary>
        /// <returns>If hardware is different, returns true, otherwise false</returns>
        public override bool IsProcessorDifferent()
        {
            return CheckProcessorDifferent();
        }
        #endregion [ Public methods ]

        #region [ Private methods]

        /// <summary>
        /// Member method of AmdHardwareAid, initial AmdHardwareAid related objects for easy access for information
        /// </summary>
        /// <param name="genericCpu">AMD generic CPU object for CPU base information</param>
        private void InitObjects(GenericCPU genericCpu)
        {
            // This tests the field, not the parameter. During construction the field is still
            // null, so a new GenericCPU is created.
            if (m_genericCpuMgr == null)
            {
                m_genericCpuMgr = new GenericCPU();
            }
            else
            {
                m_genericCpuMgr = genericCpu;
            }

            if (m_mbInfo == null)
            {
                m_mbInfo = new Motherboard();
            }

            if (m_regHandler == null)
            {
                m_regHandler = new RegistryKeyHandle();
            }
        }

        /// <summary>
        /// Create AMD hardware relevant information to registry
        /// </summary>
        private void CreateInfo()
        {
            UInt32 cpuSignature = 0;

            // The subkey is created before any value is written to it. Writing under HKLM needs
            // administrative rights.
            bool bFound = m_regHandler.IsSubkeyExist(RegistryHive.LocalMachine, this.SubkeyPath);
            if (bFound == false)
            {
                m_regHandler.CreateSubKey(RegistryHive.LocalMachine, this.SubkeyPath);
            }

            if (m_genericCpuMgr != null)
            {

                // These writes set the baseline that the Check methods later compare against.
                cpuSignature = m_genericCpuMgr.ProcessorSignature;

                m_regHandler.WriteDwordValue(RegistryHive.LocalMachine, this.SubkeyPath, REG_CPU_SIGNATURE_NAME, cpuSignature);
            }

            if (m_mbInfo != null)
            {
                m_regHandler.WriteStringValue(RegistryHive.LocalMachine, this.SubkeyPath, REG_MB_VERSION_NAME, m_mbInfo.BiosVersion);
                m_regHandler.WriteStringValue(RegistryHive.LocalMachine, this.SubkeyPath, REG_MB_MODEL_NAME, m_mbInfo.Model);
            }
        }

        /// <summary>
        /// Check CPU signature information different to last boot time
        /// </summary>
        /// <returns>If CPU signature information is different, returns true, otherwise false</returns>
        private bool CheckProcessorDifferent()
        {
            bool bRet = false;
            UInt32 cpuSignature = 0;

            if (m_genericCpuMgr == null) return bRet;

            try
            {
                // Any exception while reading returns false, so an absent baseline signature
                // counts as unchanged.
                m_regHandler.ReadDwordValue(RegistryHive.LocalMachine, this.SubkeyPath, REG_CPU_SIGNATURE_NAME, out cpuSignature);

                bRet = m_genericCpuMgr.ProcessorSignature == cpuSignature ? false : true;
                if (bRet) return bRet;
            }
            catch
            {
                bRet = false;
                return bRet;
            }

            return bRet;
        }

        #endregion [ Private methods]
    }
}
