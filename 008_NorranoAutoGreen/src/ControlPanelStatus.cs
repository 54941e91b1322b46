/*
 * Tracks whether the control-panel app is running in two ways: by scanning process names, and by a
 * DWORD flag under the project root key in HKEY_LOCAL_MACHINE, where 1 means running and 0
 * stopped. Reading the flag creates it as 0 when absent, and the constructor performs that read,
 * so any constructed instance leaves the value in place. GetWqlSyntaxForRegisterKeyPath builds a
 * WMI RegistryValueChangeEvent query on that same value so a watcher can react when it changes.
 */
using System;
using System.Linq;

namespace Norrano.AutoGreen
{
    public class ControlPanelStatus
    {
        #region Registry Path Constant Variable
        private const string STR_APP_CTRLPANEL_NAME     = "AutoGreen";
        private const string REG_PROJECT_ROOT_KEY       = "SOFTWARE\\\\Norrano\\\\AppCenter\\\\ApInfo\\\\CloudStation\\\\AutoGreen";
        private const string REG_APP_CTRLPANEL_STATUS   = "AppControlPanelStatus";
        #endregion

        #region WQL Syntax Constant Variable
        // With reference to http://msdn.microsoft.com/en-us/library/aa394404.aspx, 
        // we need to revise the key path from SOFTWARE\Norrano to SOFTWARE\\Norrano
        // to ensure WQL command runing properly, or you would find the specified path was not exist!
        private const string REG_WQL_HIV                = "HKEY_LOCAL_MACHINE";
        /// <summary>
        /// The key REG_PROJECT_ROOT_KEY names, where the flag is written.
        /// </summary>
        private const string REG_WQL_PROJECT_ROOT_KEY   = "SOFTWARE\\\\Norrano\\\\AppCenter\\\\ApInfo\\\\CloudStation\\\\AutoGreen";
        #endregion

        #region Constant Value Variable
        /// <summary>
        /// Only a stored 1 reads as enabled; any other number reads as stopped.
        /// </summary>
        private const uint VAL_STATUS_APP_RUNNING       = 0x1;
        private const uint VAL_STATUS_APP_STOP          = 0x0;
        #endregion

        #region Constructor / Destructor
        public ControlPanelStatus()
        {
            bool            btemp = false;

            this.RetrieveRunningFlag(out btemp);
        }
        #endregion

        #region Inteface Function
        public void GetWqlSyntaxForRegisterKeyPath(out string pWqlSyntax)
        {
            // Hive, key path and value name are all constants, so every instance produces the same
            // query text.
            pWqlSyntax      = string.Format("SELECT * FROM RegistryValueChangeEvent WHERE Hive='{0}' AND KeyPath='{1}' AND ValueName='{2}'", ControlPanelStatus.REG_WQL_HIV, ControlPanelStatus.REG_WQL_PROJECT_ROOT_KEY, ControlPanelStatus.REG_APP_CTRLPANEL_STATUS);
        }

        public bool IsAppRunning()
        {

            bool            lResult     = false;

            // Case-sensitive substring match on process names, so any process whose name contains
            // the app name counts, including this process if its name does.
            foreach (System.Diagnostics.Process proc in System.Diagnostics.Process.GetProcesses())
            {
                if (proc.ProcessName.Contains(ControlPanelStatus.STR_APP_CTRLPANEL_NAME))
                {
                    lResult = true;
                    break;
                }
            }

            return lResult;
        }

        /// <summary>
        /// Reading has a side effect: a missing flag is written as 0 before false is returned.
        /// </summary>
        public bool IsEnableRunningFlag()
        {

            bool            isEnable        = false;

            try
            {
                this.RetrieveRunningFlag(out isEnable);
            }
            catch (System.Exception)
            {
                throw;
            }

            return isEnable;
        }

        public void EnableRunningFlag(bool bEnable)
        {
            try
            {
                this.UpdateRunningFlag(bEnable);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        #endregion

        #region Inner Function
        /// <summary>
        /// Creates the root key only when it is missing.
        /// </summary>
        private void InitRegFolders()
        {

            WinRegistry.RegistryKeyHandle      regKeyHandle    = new WinRegistry.RegistryKeyHandle();
            string          subKey      = string.Empty;


            if (regKeyHandle.IsSubkeyExist(Microsoft.Win32.RegistryHive.LocalMachine, ControlPanelStatus.REG_PROJECT_ROOT_KEY) == false)
            {
                regKeyHandle.CreateSubKey(Microsoft.Win32.RegistryHive.LocalMachine, ControlPanelStatus.REG_PROJECT_ROOT_KEY);
            }
        }
        #endregion

        #region Inner Function - Control Panel App Running Status
        /// <summary>
        /// Reads the DWORD if the value exists, otherwise writes 0 and uses that; the result is
        /// true only for 1.
        /// </summary>
        private void RetrieveRunningFlag(out bool pbEnable)
        {

            WinRegistry.RegistryKeyHandle      regKeyHandle    = new WinRegistry.RegistryKeyHandle();
            uint            pEnable     = 0;
            pbEnable    = false;

            if (regKeyHandle.IsValueNameExist(Microsoft.Win32.RegistryHive.LocalMachine, ControlPanelStatus.REG_PROJECT_ROOT_KEY, ControlPanelStatus.REG_APP_CTRLPANEL_STATUS) == true)
            {
                // Found
                regKeyHandle.ReadDwordValue(Microsoft.Win32.RegistryHive.LocalMachine, ControlPanelStatus.REG_PROJECT_ROOT_KEY, ControlPanelStatus.REG_APP_CTRLPANEL_STATUS, out pEnable);
            }
            else
            {
                // Not Found
                pEnable     = ControlPanelStatus.VAL_STATUS_APP_STOP;
                regKeyHandle.WriteDwordValue(Microsoft.Win32.RegistryHive.LocalMachine, ControlPanelStatus.REG_PROJECT_ROOT_KEY, ControlPanelStatus.REG_APP_CTRLPANEL_STATUS, pEnable);
            }

            pbEnable    = (pEnable == ControlPanelStatus.VAL_STATUS_APP_RUNNING) ? true : false;

        }

        private void UpdateRunningFlag(bool bEnable)
        {
            WinRegistry.RegistryKeyHandle      regKeyHandle    = new WinRegistry.RegistryKeyHandle();
            uint            pEnable     = 0;

            // true is stored as 1 and false as 0, overwriting any previous value.
            pEnable     = (bEnable == true) ? VAL_STATUS_APP_RUNNING : VAL_STATUS_APP_STOP;
            regKeyHandle.WriteDwordValue(Microsoft.Win32.RegistryHive.LocalMachine, ControlPanelStatus.REG_PROJECT_ROOT_KEY, ControlPanelStatus.REG_APP_CTRLPANEL_STATUS, pEnable);
        }
        #endregion
    }

}
