using System;

using Microsoft.Win32;
using Norrano.EnvironemntControl.Mainboard;
using Norrano.EnvironemntControl.Processor;
using Norrano.WinRegistry;

namespace Norrano.EnvironemntControl.Diagnostics
{
    /// <summary>
    /// Class Intel Specific implementation of HardwareAssistance, used for compare Intel CPU signature, motherboard model and BIOS version
    /// </summary>
    internal class IntelHardwareAid : HardwareAssistance
    {
        #region [ Constructor & Desctructor ]

        /// <summary>
        /// Class constructor
        /// </summary>
        public IntelHardwareAid()
        {
            // For Intel, IsHardwareDifferent checks only BIOS version and board model. The
            // processor is checked separately through IsProcessorDifferent.
            InitObjects(null);
        }

        #endregion [ Constructor & Desctructor ]

        #region [ Public methods ]

        /// <summary>
        /// Create hardware info to registry. It can determine if there is different between current hardware info and last boot time for CPU Package or not
        /// </summary>
        public override void CreateHardwareRegInfo()
        {
            CreateInfo();
        }

        /// <summary>
        /// Determines if there is different between current BIOS version or motherboard model and last boot time
        /// </summary>
        /// <returns>If hardware info is different, returns true, otherwise false</returns>
        public override bool IsHardwareDifferent()
        {
            bool bRet = false;

            // BIOS is checked before model, so a BIOS change wins in ChangeStatus. If nothing
            // differs, ChangeStatus keeps its earlier value.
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

            return bRet;
        }

        /// <summary>
        /// Determines if there is different processor between current hardware info and last boot time for processor signature
        /// </summary>
        /// <returns>If hardware is different, returns true, otherwise false</returns>
        public override bool IsProcessorDifferent()
        {
            return CheckProcessorDifferent();
        }
        #endregion [ Public methods ]

        #region [ Private methods]

        /// <summary>
        /// Member method of IntelHardwareAid, initial IntelHardwareAid related objects for easy access for information
        /// </summary>
        /// <param name="genericCpu">generic CPU object for CPU base information</param>
        private void InitObjects(GenericCPU genericCpu)
        {
            // A supplied GenericCPU is used as given. Otherwise a new one is created.
            if (genericCpu != null)
            {
                m_genericCpuMgr = genericCpu;
            }
            else
            {
                m_genericCpuMgr = new GenericCPU();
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
        /// Create Intel hardware relevant information to registry
        /// </summary>
        private void CreateInfo()
        {
            UInt32 cpuSignature = 0;

            bool bFound = m_regHandler.IsSubkeyExist(RegistryHive.LocalMachine, this.SubkeyPath);
            if (bFound == false)
            {
                m_regHandler.CreateSubKey(RegistryHive.LocalMachine, this.SubkeyPath);
            }

            if (m_genericCpuMgr != null)
            {

                // The signature is written even though IsHardwareDifferent does not compare it.
                // IsProcessorDifferent reads it back.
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
            string sValue = string.Empty;

            if (m_genericCpuMgr == null) return bRet;

            try
            {
                // A read failure returns false, so a missing baseline signature counts as
                // unchanged.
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
