using System;
using System.Linq;

using Microsoft.Win32;
using Norrano.EnvironemntControl.HwMonitor;
using Norrano.EnvironemntControl.Mainboard;
using Norrano.EnvironemntControl.Processor;
using Norrano.WinRegistry;

namespace Norrano.EnvironemntControl.Diagnostics
{
    /// <summary>
    /// Hardware assistance class, to save and compare last boot hardware infokes
    /// </summary>
    abstract internal class HardwareAssistance
    {
        /// <summary>
        /// The baseline values live under HKLM, at &lt;root&gt;\&lt;project name&gt;\Verification.
        /// </summary>
        protected const string REG_SUBKEY_FOLDER = "Verification";
        protected const string REG_DEFAULT_PROJECT_NAME = "ThermalConsole";
        protected const string REG_CPU_SIGNATURE_NAME = "ProcessorSignature";
        protected const string REG_MB_VERSION_NAME = "MoboBiosVersion";
        protected const string REG_MB_MODEL_NAME = "MoboModel";

        protected Motherboard m_mbInfo;
        protected GenericCPU m_genericCpuMgr;
        protected RegistryKeyHandle m_regHandler = null;

        /// <summary>
        /// Property of HardwareAssistance project name
        /// </summary>
        public string ProjectName { get; protected set; }

        /// <summary>
        /// Property of HardwareAssistance registry subkey path
        /// </summary>
        public string SubkeyPath { get; protected set; }

        /// <summary>
        /// Property of HardwareAssistance hardware change status
        /// </summary>
        public HadwareChangeStatus ChangeStatus { get; protected set; }

        #region [ Constructor & Desctructor ]

        /// <summary>
        /// Class constructor
        /// </summary>
        public HardwareAssistance()
        {
            // A new instance starts on the default project name with ChangeStatus set to none.
            InitBaseObjects(REG_DEFAULT_PROJECT_NAME);
        }

        #endregion [ Constructor & Desctructor ]

        #region [ Public methods ]

        /// <summary>
        /// Change project name in order to access information from registry
        /// </summary>
        /// <param name="projectName">Project name</param>
        public virtual void ChangeProjectName(string projectName)
        {
            // An empty name is ignored and the current subkey is kept. A null name throws
            // NullReferenceException.
            if (projectName.Length == 0) return;

            // Switching projects also resets ChangeStatus to none.
            InitBaseObjects(projectName);
        }

        /// <summary>
        /// Re-new model name by application object information of mterboard
        /// </summary>
        public virtual void RenewModelInfo()
        {
            if (m_mbInfo == null)
            {
                m_mbInfo = new Motherboard();
            }

            RenewModelInfo(m_mbInfo.Model);
        }

        /// <summary>
        /// Re-new model name by parameter
        /// </summary>
        /// <param name="mothboardModel">Renew motherboard model from specific string</param>
        public virtual void RenewModelInfo(string mothboardModel)
        {
            // A null or empty model is never written, so the stored model stays as it was.
            if (string.IsNullOrEmpty(mothboardModel)) return;

            // This uses m_regHandler, which the base class leaves null. The derived constructors
            // shown create it.
            m_regHandler.WriteStringValue(RegistryHive.LocalMachine, SubkeyPath, REG_MB_MODEL_NAME, mothboardModel);
        }

        /// <summary>
        /// Determines if there is different between current BIOS version or model name and last boot time
        /// </summary>
        /// <returns>If there is different between current BIOS version or model name and last boot time, returns true, otherwise false</returns>
        public virtual bool IsBiosVersionAndModelDifferent()
        {
            return CheckBiosVersionAndModelDifferent();
        }

        /// <summary>
        /// Determines if there is different between current BIOS version and last boot time
        /// </summary>
        /// <returns>If there is different between current BIOS version and last boot time, returns true, otherwise false</returns>
        public virtual bool IsBiosDifferent()
        {
            return CheckBiosDifferent();
        }

        /// <summary>
        /// Determines if there is different between current model name and last boot time
        /// </summary>
        /// <returns>If there is different between current model name and last boot time, returns true, otherwise false</returns>
        public virtual bool IsModelDifferent()
        {
            return CheckModelDifferent();
        }

        /// <summary>
        /// Determines if create last boot time info to registry
        /// </summary>
        /// <returns>If hardware info is create in registry, returns true, otherwise false</returns>
        public virtual bool IsHardwareRegInfoExist()
        {
            bool bRet = false;

            UInt32 cpuSignature = 0;

            // This method uses its own handler, so it works even when m_regHandler is not set.
            RegistryKeyHandle regHandler = new RegistryKeyHandle();
            try
            {
                regHandler.ReadDwordValue(RegistryHive.LocalMachine, this.SubkeyPath, REG_CPU_SIGNATURE_NAME, out cpuSignature);

                // A stored signature of 0 counts the same as no baseline. Any exception while
                // reading also returns false.
                bRet = cpuSignature == 0 ? false : true;
            }
            catch
            {
                bRet = false;
                return bRet;
            }

            return bRet;
        }

        #endregion [ Public methods ]

        #region [ Common routines ]

        /// <summary>
        /// Check BIOS version and model different to last boot time
        /// </summary>
        /// <returns>If BIOS version or model is different, returns true, otherwise false</returns>
        protected bool CheckBiosVersionAndModelDifferent()
        {
            bool bRet = false;
            bool bBiosDifferent = false;
            bool bModelDifferent = false;

            try
            {
                bBiosDifferent = CheckBiosDifferent();
                bModelDifferent = CheckModelDifferent();

                // Both checks always run. BIOS decides first, and the model matters only when the
                // BIOS version is unchanged.
                bRet = bBiosDifferent == false ? bModelDifferent : true;
            }
            catch
            {
                bRet = false;
                return bRet;
            }

            return bRet;
        }

        /// <summary>
        /// Check BIOS version different to last boot time
        /// </summary>
        /// <returns>If BIOS version is different, returns true, otherwise false</returns>
        protected bool CheckBiosDifferent()
        {
            bool bRet = false;

            // Without motherboard information, the method reports "not different."
            if (m_mbInfo == null) return bRet;

            try
            {
                string biosVersion;
                m_regHandler.ReadStringValue(RegistryHive.LocalMachine, this.SubkeyPath, REG_MB_VERSION_NAME, out biosVersion);

                // The BIOS version comparison is exact and case-sensitive. The model comparison
                // ignores case.
                bRet = m_mbInfo.BiosVersion != biosVersion ? true : false;
            }
            catch
            {
                bRet = false;
                return bRet;
            }

            return bRet;
        }

        /// <summary>
        /// Check model different to last boot time
        /// </summary>
        /// <returns>If model is different, returns true, otherwise false</returns>
        protected bool CheckModelDifferent()
        {
            bool bRet = false;

            if (m_mbInfo == null) return bRet;

            try
            {
                string motherboardModel;
                int ret;

                m_regHandler.ReadStringValue(RegistryHive.LocalMachine, this.SubkeyPath, REG_MB_MODEL_NAME, out motherboardModel);

                // This comparison ignores case and uses the current culture.
                ret = String.Compare(m_mbInfo.Model, motherboardModel, true);
                bRet = ret == 0 ? false : true;
            }
            catch
            {
                bRet = false;
                return bRet;
            }

            return bRet;
        }

        /// <summary>
        /// Member method of HardwareAssistance, Assign base member object information of HardwareAssistance
        /// </summary>
        /// <param name="projectName">Project name</param>
        protected void InitBaseObjects(string projectName)
        {
            // ProjectName must be set before RetrieveSubKey, because the subkey path is built from
            // it.
            this.ProjectName = projectName;
            this.ChangeStatus = HadwareChangeStatus.HwChange_None;

            string subkey = string.Empty;
            RetrieveSubKey(ref subkey);
            this.SubkeyPath = subkey;
        }

        /// <summary>
        /// Memebr method of HardwareAssistance, Retrieve subkey path of OEM root, used for access registry
        /// </summary>
        /// <param name="pSubkey">Subkey path information output</param>
        protected void RetrieveSubKey(ref string pSubkey)
        {
            string subkeyRootPath;
            RegistryNorranoKeyPath.Get(out subkeyRootPath);

            // Example: a root of R with the default project gives R\ThermalConsole\Verification.
            pSubkey = string.Format(@"{0}\{1}\{2}", subkeyRootPath, this.ProjectName, REG_SUBKEY_FOLDER);
        }

        #endregion [ Common routines ]

        #region [ Abstract method ]

        /// <summary>
        /// Create hardware info to registry
        /// </summary>
        public abstract void CreateHardwareRegInfo();

        /// <summary>
        /// Determines if there is different between current hardware info and last boot time
        /// </summary>
        /// <returns>If hardware info is different, returns true, otherwise false</returns>
        public abstract bool IsHardwareDifferent();
        
        /// <summary>
        /// Determines if there is different processor between current hardware info and last boot time
        /// </summary>
        /// <returns>If hardware is different, returns true, otherwise false</returns>
        public abstract bool IsProcessorDifferent();

        #endregion [ Abstract method ]

    }
}
