/*
 * Keeps an in-memory copy of AutoGreen settings. Most are DWORD or string values under one HKLM
 * key, the Bluetooth device and logon data come through BluetoothDeviceRelation, and the
 * password-on-wakeup flag comes from the power configuration. The constructor and Refresh call
 * RenewMemberVariables, which creates the key if needed, then loads every property and writes a
 * default for each missing value. Each public Read/Write pair calls a private Retrieve/Update
 * helper and then copies the value into the matching property. Because the copy happens after the
 * call, a failed registry access leaves the property unchanged. The run-after-logon flag is also
 * mirrored into a run-once entry that launches an executable next to this assembly.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.DirectoryServices.AccountManagement;
using System.IO;
using Microsoft.Win32;
using Norrano.AutoGreen;
using Norrano.WinRegistry;

namespace Norrano.AutoGreen
{
    /// <summary>
    /// This class means to read configuration information of AutoGreen.
    /// </summary>
    public class AutoGreenConfig
    {
        #region The constant declaration list

        // some constant strings
        private const string STR_REG_PROJECT_NAME = "AutoGreen";
        /// <summary>
        /// UpdateRunOnceConfig combines this file name with the directory of the executing
        /// assembly, so the executable has to sit in the same folder as this assembly.
        /// </summary>
        private const string STR_FILENAME_AGCALL_EXE = "RunOnceTask.exe";

        // constant strings for functions to do with AppInfo entry in the registry.
        private const string REG_PROJECT_ROOT_KEY               = @"SOFTWARE\Norrano\AppCenter\ApInfo\CloudStation\AutoGreen";
        /// <summary>
        /// Value names stored under REG_PROJECT_ROOT_KEY in the local machine hive. All of them are
        /// DWORDs except REG_APP_USER_NAME, which is read and written as a string.
        /// </summary>
        private const string REG_MODE_NAME                      = "EnergySavingMode";
        private const string REG_DEVICE_SCAN_TIME               = "DeviceScanTime";
        private const string REG_DEVICE_RESCAN_TIMES            = "DeviceRescanTimes";
        private const string REG_BT_AUTOLOGON                   = "BTAutoLogonFlag";
        private const string REG_BT_REQUIRE_PASSWORD_ON_WAKEUP  = "BTRequirePasswordOnWakeup";
        private const string REG_APP_RUN_LOGON_FLAG             = "AppRunAfterLogonFlag";
        private const string REG_APP_USER_NAME                  = "AppUserName";
        private const string REG_TIMEOUT_MULTIPLIER_FOR_INITSCAN = "TimeoutMultiplier4InitScan";
        private const string REG_TIMEOUT_MULTIPLIER_FOR_REFRESHSCAN = "TimeoutMultiplier4RefreshScan";
        
        // Other constants
        private const uint VAL_DEFAULT_SCAN_TIME = 2u;
        /// <summary>
        /// The scan-time and rescan defaults also act as lower bounds: UpdateDeviceScanTime and
        /// UpdateDeviceRescanTimes raise any smaller value to them, so a request of 0 or 1 is
        /// stored as 2. The two multiplier defaults below are only written when their value is
        /// missing and are never enforced as minimums.
        /// </summary>
        private const uint VAL_DEFAULT_RESCAN_TIMES = 2u;
        private const uint VAL_DEFAULT_TIMEOUT_MULTIPLIER_4INITSCAN 
                                 = 3u;
        private const uint VAL_DEFAULT_TIMEOUT_MULTIPLIER_4REFRESHSCAN 
                                 = 5u;
        /// <summary>
        /// Flags are stored as DWORDs and decoded by exact comparison with VAL_FLAG_ENABLE, so a
        /// stored 1 reads as true and any other number, for example 2, reads as false.
        /// </summary>
        private const uint VAL_FLAG_ENABLE = 1u;
        private const uint VAL_FLAG_DISABLE = 0u;
        
        #endregion

        /// <summary>
        /// Shared by every Retrieve and Update helper. It has to be non-null before any of them
        /// runs, which the constructor and RenewMemberVariables both ensure.
        /// </summary>
        private RegistryKeyHandle m_regMgr = null;
        
        /// <summary>
        /// constructor
        /// </summary>
        public AutoGreenConfig()
        {
            // The handle must exist before RenewMemberVariables, because that method reads every
            // setting through it.
            if (m_regMgr == null) m_regMgr = new RegistryKeyHandle();
            // Loads all properties right away. Any registry, Bluetooth relation or power
            // configuration exception raised during the load propagates out of the constructor.
            RenewMemberVariables();
        }

        /// <summary>
        /// energy saving mode
        /// </summary>
        public EnergySavingMode Mode { get; protected set; }

        /// <summary>
        /// bluetooth device name of AutoGreen job
        /// </summary>
        public string BTDeviceName { get; protected set; }

        /// <summary>
        /// bluetooth device mac address of AutoGreen job
        /// </summary>
        public string BTDeviceMacAddress { get; protected set; }

        /// <summary>
        /// scan procedure time for initial scan
        /// </summary>
        public uint DeviceScanTime  { get; protected set; }

        /// <summary>
        /// rescan times under Energysaving mode
        /// </summary>
        public uint DeviceRescanTimes { get; protected set; }

        /// <summary>
        /// The flag to represent whether or not to run AG program after user log on
        /// </summary>
        public bool RunAfterUserLogonFlag { get; protected set; }

        /// <summary>
        /// The flag to represent whether or not to execute auto log on function
        /// </summary>
        public bool AutoLogonFlag { get; protected set; }

        /// <summary>
        /// The flag to represent whether or not to password protect when computer wakes from sleep mode
        /// </summary>
        public bool RequirePasswordOnWakeupFlag { get; protected set; }

        /// <summary>
        /// multiplier of timeout value to do initail scan
        /// </summary>
        public uint TimeoutMultiplier4InitScan { get; protected set; }

        /// <summary>
        /// multiplier of timeout value to do scan refreshly
        /// </summary>
        public uint TimeoutMultiplier4RefreshScan { get; protected set; }

        /// <summary>
        /// user name
        /// </summary>
        public string UserName { get; protected set; }

        /// <summary>
        /// Reloads every property, with the same side effects as construction: missing values get
        /// defaults written, the password flag is overwritten from the power configuration, and the
        /// run-once entry is re-synced.
        /// </summary>
        public void Refresh()
        {
            RenewMemberVariables();
        }

        /// <summary>
        /// The caller must pass a non-null string, because RetrieveUserName throws
        /// ArgumentNullException on null. UserName changes only if the read completes.
        /// </summary>
        public void ReadUserName(ref string pUserName)
        {
            try
            {
                RetrieveUserName(ref pUserName);
                UserName = pUserName;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// An empty name makes UpdateUserName throw ArgumentException before anything is written,
        /// and UserName keeps its old value.
        /// </summary>
        public void WriteUserName(string userName)
        {
            try
            {
                UpdateUserName(userName);
                UserName = userName;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// If the mode value is missing, RetrieveMode writes 0 and returns (EnergySavingMode)0.
        /// </summary>
        public void ReadMode(ref EnergySavingMode pMode)
        {
            try
            {
                RetrieveMode(ref pMode);
                Mode = pMode;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void WriteMode(EnergySavingMode mode )
        {
            // Compares against the cached Mode property rather than the registry. If the stored
            // value may have changed elsewhere, call ReadMode or Refresh first, or an equal
            // request will write nothing.
            if (mode == Mode) return;

            try
            {
                UpdateMode(mode);
                Mode = mode;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void DeleteBluetoothDeviceInfo(string btDeviceMacAddress)
        {
            BluetoothDeviceRelation btdr = new BluetoothDeviceRelation();
            // The BluetoothDeviceRelation is created before this check, and a null address fails
            // on the Length access. BTDeviceName and BTDeviceMacAddress are not cleared here; they
            // keep their values until the next ReadBluetoothDeviceInfo or Refresh.
            if (btDeviceMacAddress.Length == 0) throw new ArgumentException();
            try
            {
                btdr.DeleteBluetoothDeviceInfoByMacAddress(btDeviceMacAddress);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Device name and address come from BluetoothDeviceRelation, not from this class's
        /// registry key. Both properties are set only after that call returns.
        /// </summary>
        public void ReadBluetoothDeviceInfo(ref string pbtDeviceName, ref string pbtDeviceMacAddress)
        {
            try
            {
                RetrieveBluetoothDeviceInfo(ref pbtDeviceName, ref pbtDeviceMacAddress);
                BTDeviceName = pbtDeviceName;
                BTDeviceMacAddress = pbtDeviceMacAddress;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Both properties are assigned only after BluetoothDeviceRelation accepts the write, so a
        /// failed write leaves the cached pair intact.
        /// </summary>
        public void WriteBluetoothDeviceInfo(string btDeviceName, string btDeviceMacAddress)
        {
            try
            {
                UpdateBluetoothDeviceInfo(btDeviceName, btDeviceMacAddress);
                BTDeviceName = btDeviceName;
                BTDeviceMacAddress = btDeviceMacAddress;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// If the value is missing, 2 is written and returned. A stored value is returned as-is,
        /// even if it is below the floor that writes apply.
        /// </summary>
        public void ReadDeviceScanTime(ref uint pDeviceScanTime)
        {
            try
            {
                RetrieveDeviceScanTime(ref pDeviceScanTime);
                DeviceScanTime = pDeviceScanTime;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The registry receives the clamped value, but DeviceScanTime is set to the raw argument.
        /// For example, WriteDeviceScanTime(0) stores 2 while the property becomes 0 until the next
        /// read.
        /// </summary>
        public void WriteDeviceScanTime(uint deviceScanTime)
        {
            try
            {
                UpdateDeviceScanTime(deviceScanTime);
                DeviceScanTime = deviceScanTime;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// If the value is missing, 2 is written and returned. A stored value below 2 is returned
        /// unchanged.
        /// </summary>
        public void ReadDeviceRescanTimes(ref uint pRescanTimes)
        {
            try
            {
                RetrieveDeviceRescanTimes(ref pRescanTimes);
                DeviceRescanTimes = pRescanTimes;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// As with the scan time, the registry gets the clamped value and the property gets the
        /// argument: a call with 1 stores 2 but sets DeviceRescanTimes to 1.
        /// </summary>
        public void WriteDeviceRescanTimes(uint rescanTimes)
        {
            try
            {
                UpdateDeviceRescanTimes(rescanTimes);
                DeviceRescanTimes = rescanTimes;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Each multiplier is defaulted on its own when missing (3 for the initial scan, 5 for the
        /// refresh scan), and both properties update together after both reads succeed.
        /// </summary>
        public void ReadTimeoutMultiplier(ref uint pTimeoutMultiplier4InitScan, ref uint pTimeoutMultiplier4RefreshScan)
        {
            try
            {
                RetrieveTimeoutMultiplier(ref pTimeoutMultiplier4InitScan, ref pTimeoutMultiplier4RefreshScan);
                TimeoutMultiplier4InitScan = pTimeoutMultiplier4InitScan;
                TimeoutMultiplier4RefreshScan = pTimeoutMultiplier4RefreshScan;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Neither multiplier is validated, so a zero is stored and cached exactly as given.
        /// </summary>
        public void WriteTimeoutMultiplier(uint timeoutMultiplier4InitScan, uint timeoutMultiplier4RefreshScan)
        {
            try
            {
                UpdateTimeoutMultiplier(timeoutMultiplier4InitScan, timeoutMultiplier4RefreshScan);
                TimeoutMultiplier4InitScan = timeoutMultiplier4InitScan;
                TimeoutMultiplier4RefreshScan = timeoutMultiplier4RefreshScan;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void ReadLogonConfig(string userName, ref string pUserPassword)
        {
            BluetoothDeviceRelation btdr = new BluetoothDeviceRelation();
            // The user name must be non-empty and the password reference non-null; an empty string
            // is accepted for the password. A null userName fails on the Length access.
            if (userName.Length == 0) throw new ArgumentException();
            if (pUserPassword == null) throw new ArgumentNullException();

            btdr.ReadLogonConfig(userName, ref pUserPassword);
        }

        public void WriteLogonConfig(string userName, string userPassword)
        {
            BluetoothDeviceRelation btdr = new BluetoothDeviceRelation();
            // Both strings must be non-empty. Storage is left entirely to BluetoothDeviceRelation,
            // and this class caches nothing about logon data.
            if ((userName.Length == 0) || (userPassword.Length == 0)) 
                throw new ArgumentException();

            btdr.WriteLogonConfig(userName, userPassword);
        }

        public bool IsLogonConfigExist(string userName)
        {
            BluetoothDeviceRelation btdr = new BluetoothDeviceRelation();
            // Rejects an empty name before asking BluetoothDeviceRelation whether logon data is
            // stored for that user.
            if (userName.Length == 0) throw new ArgumentException();

            return btdr.IsLogonConfigExist(userName);
        }

        public bool IsBluetoothDeviceInfoExist(string userName)
        {
            BluetoothDeviceRelation btdr = new BluetoothDeviceRelation();

            // Unlike the other user-name methods, this one does no argument check and passes the
            // name straight through.
            return btdr.IsBluetoothDeviceInfoExist(userName);
        }

        /// <summary>
        /// Reads the registry flag each time instead of returning the cached property. If the value
        /// is missing, 0 is written and the result is false.
        /// </summary>
        public bool IsEnableRunAfterUserLogon()
        {
            bool flag = false;
            try
            {
                RetrieveRunAfterUserLogonFlag(ref flag);
                RunAfterUserLogonFlag = flag;
            }
            catch (Exception)
            {
                throw;
            }
            return flag;
        }

        public void EnableRunAfterUserLogon(bool bEnable)
        {
            try
            {
                // The order matters. The registry flag and property are updated first, then the
                // run-once entry, so if UpdateRunOnceConfig throws, the new flag is already stored
                // and cached.
                UpdateRunAfterUserLogonFlag(bEnable);
                RunAfterUserLogonFlag = bEnable;

                UpdateRunOnceConfig(bEnable);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Only reads the flag. Unlike EnableRunAfterUserLogon and RenewMemberVariables, it leaves
        /// the run-once entry as it is.
        /// </summary>
        public void ReadRunAfterUserLogonFlag(ref bool pbEnable)
        {
            try
            {
                RetrieveRunAfterUserLogonFlag(ref pbEnable);
                RunAfterUserLogonFlag = pbEnable;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the stored auto-logon flag; if the value is missing, 0 is written and the result
        /// is false.
        /// </summary>
        public bool IsEnableAutoLogon()
        {
            bool flag = false;
            try
            {
                RetrieveAutoLogonFlag(ref flag);
                AutoLogonFlag = flag;
            }
            catch (Exception)
            {
                throw;
            }
            return flag;
        }

        public void EnableAutoLogon(bool bEnable)
        {
            try
            {
                // Only the registry flag and the property change here; no other logon setting is
                // touched by this class.
                UpdateAutoLogonFlag(bEnable);
                AutoLogonFlag = bEnable;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void ReadAutoLogonFlag(ref bool pbEnable)
        {
            try
            {
                RetrieveAutoLogonFlag(ref pbEnable);
                AutoLogonFlag = pbEnable;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public bool IsEnableRequirePasswordOnWakeup()
        {
            bool flag = false;
            // The power configuration is the source here, not the registry. The result is written
            // back to the registry so that ReadRequirePasswordOnWakeupFlag returns it later, which
            // means this query also performs a write.
            PowerSchemes.PowerCfg powerCfgMgr = new Norrano.AutoGreen.PowerSchemes.PowerCfg();
            try
            {
                flag = powerCfgMgr.IsRequirePasswordOnWakeup();
                UpdateRequirePasswordOnWakeupFlag(flag);
                RequirePasswordOnWakeupFlag = flag;
            }
            catch (Exception)
            {
                throw;
            }
            return flag;
        }

        public void EnableRequirePasswordOnWakeup(bool bEnable)
        {
            try
            {
                // Writes the registry copy and the property only; the power configuration is not
                // changed. The next IsEnableRequirePasswordOnWakeup or Refresh replaces this value
                // with the power setting.
                UpdateRequirePasswordOnWakeupFlag(bEnable);
                RequirePasswordOnWakeupFlag = bEnable;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void ReadRequirePasswordOnWakeupFlag(ref bool pbEnable)
        {
            try
            {
                // Returns the registry copy, which can differ from the live power setting until
                // IsEnableRequirePasswordOnWakeup or Refresh syncs it.
                RetrieveRequirePasswordOnWakeupFlag(ref pbEnable);
                RequirePasswordOnWakeupFlag = pbEnable;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The locals are pre-initialised because they are passed by ref. userName starts as
        /// String.Empty because RetrieveUserName rejects null.
        /// </summary>
        protected void RenewMemberVariables()
        {
            EnergySavingMode mode = EnergySavingMode.Disable;
            uint deviceScanTime = 0;
            uint rescanTimes = 0;
            string btDeviceName = String.Empty;
            string btDeviceMacAddress = String.Empty;
            bool runAfterUserLogonFlag = false;
            string userName = String.Empty;
            bool requirePasswordOnWakeupFlag = false;
            uint timeoutMultiplier4InitScan = 0;
            uint timeoutMultiplier4RefreshScan = 0;

            // rebuild registry key for AG job
            if (m_regMgr == null) m_regMgr = new RegistryKeyHandle();
            // The key must exist before any Retrieve helper runs, because each of them writes a
            // default value under it when its value is missing.
            if (!m_regMgr.IsSubkeyExist(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY))
                m_regMgr.CreateSubKey(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY);

            // read energy saving mode from registry
            RetrieveMode(ref mode);
            Mode = mode;

            // read bluetooth device information
            RetrieveBluetoothDeviceInfo(ref btDeviceName, ref btDeviceMacAddress);
            BTDeviceName = btDeviceName;
            BTDeviceMacAddress = btDeviceMacAddress;

            // read scan time from registry
            RetrieveDeviceScanTime(ref deviceScanTime);
            DeviceScanTime = deviceScanTime;

            // read rescan times from registry
            RetrieveDeviceRescanTimes(ref rescanTimes);
            DeviceRescanTimes = rescanTimes;

            // read flag to control whether or not to run AG program after user log on
            RetrieveRunAfterUserLogonFlag(ref runAfterUserLogonFlag);
            RunAfterUserLogonFlag = runAfterUserLogonFlag;
            // Re-syncs the run-once entry with the stored flag on every load: it is written when
            // the flag is 1 and deleted otherwise.
            UpdateRunOnceConfig(runAfterUserLogonFlag);

            // read user name
            RetrieveUserName(ref userName);

            // confirm whether the user name is empty.  if it's empty, will read value from Windows account
            if (userName.Length == 0)
            {
                // An empty stored name is replaced by the current Windows account name and
                // persisted, so the next load finds a stored value.
                userName = Environment.UserName;
                UpdateUserName(userName);
            }

            UserName = userName;

            // read flag to control whether or not to password protect to when wake up from Energy Saving mode
            PowerSchemes.PowerCfg powerCfgMgr = new Norrano.AutoGreen.PowerSchemes.PowerCfg();
            // The live power setting wins over the stored flag and is copied into the registry.
            requirePasswordOnWakeupFlag = powerCfgMgr.IsRequirePasswordOnWakeup();
            UpdateRequirePasswordOnWakeupFlag(requirePasswordOnWakeupFlag);
            RequirePasswordOnWakeupFlag = requirePasswordOnWakeupFlag;

            // read timeout  multiplier
            RetrieveTimeoutMultiplier(ref timeoutMultiplier4InitScan, ref timeoutMultiplier4RefreshScan);
            TimeoutMultiplier4InitScan = timeoutMultiplier4InitScan;
            TimeoutMultiplier4RefreshScan = timeoutMultiplier4RefreshScan;
        }

        /// <summary>
        /// Public helper. It rejects a null reference and replaces the caller's value with what
        /// ReadStringValue returns. Unlike the DWORD helpers, it writes no default when the value
        /// is missing.
        /// </summary>
        public void RetrieveUserName(ref string pUserName)
        {
            if (pUserName == null) throw new ArgumentNullException();

            pUserName = String.Empty;
            try
            {
                string configValue;

                m_regMgr.ReadStringValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_APP_USER_NAME, out configValue);
                pUserName = configValue;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Public helper that writes straight to the registry without updating UserName; the public
        /// WriteUserName updates both.
        /// </summary>
        public void UpdateUserName(string userName)
        {
            if (userName.Length == 0) throw new ArgumentException();

            try
            {
                m_regMgr.WriteStringValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_APP_USER_NAME, userName);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// If the value is missing, 0 is written and returned as the mode. A stored number is cast
        /// without a range check, so an unknown number yields an enum value with no named member.
        /// </summary>
        private void RetrieveMode(ref EnergySavingMode pMode)
        {
            uint configValue = 0;

            pMode = EnergySavingMode.Disable;
            if (m_regMgr.IsValueNameExist(
                RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_MODE_NAME))
            {
                m_regMgr.ReadDwordValue(
                    RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_MODE_NAME, out configValue );
            }
            else
            {
                m_regMgr.WriteDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_MODE_NAME, configValue);
            }
            pMode = (EnergySavingMode)configValue;
        }

        private void UpdateMode(EnergySavingMode newMode)
        {
            uint configValue = 0;

            // The mode is stored as its underlying number, which RetrieveMode casts back.
            configValue = (uint)newMode;
            m_regMgr.WriteDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_MODE_NAME, configValue);
        }

        /// <summary>
        /// A fresh BluetoothDeviceRelation is created per call, so no device state is held by this
        /// class between calls.
        /// </summary>
        private void RetrieveBluetoothDeviceInfo(ref string pbtDeviceName, ref string pbtDeviceMacAddress)
        {
            BluetoothDeviceRelation btdr = new BluetoothDeviceRelation();

            btdr.ReadBluetoothDeviceInfo( ref pbtDeviceName, ref pbtDeviceMacAddress);
        }

        private void UpdateBluetoothDeviceInfo(string btDeviceName, string btDeviceMacAddress)
        {
            BluetoothDeviceRelation btdr = new BluetoothDeviceRelation();

            btdr.WriteBluetoothDeviceInfo(btDeviceName, btDeviceMacAddress);
        }

        /// <summary>
        /// The output is preset to 0 and then either read from the registry or set to the default
        /// and written, so the caller always gets a value, and the stored value exists afterwards.
        /// </summary>
        private void RetrieveDeviceScanTime(ref uint pScanTime)
        {
            pScanTime = 0;
            if (m_regMgr.IsValueNameExist(
                RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_DEVICE_SCAN_TIME ))
            {
                m_regMgr.ReadDwordValue(
                    RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_DEVICE_SCAN_TIME, out pScanTime);
            }
            else
            {
                // can't find key value from registry, we will write default value into register
                pScanTime = VAL_DEFAULT_SCAN_TIME;
                m_regMgr.WriteDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_DEVICE_SCAN_TIME, pScanTime);
            }
        }

        private void UpdateDeviceScanTime(uint scanTime)
        {
            // Lower bound: 0 or 1 becomes 2; 2 and above are written unchanged.
            if (scanTime < VAL_DEFAULT_SCAN_TIME ) scanTime = VAL_DEFAULT_SCAN_TIME;
            
            m_regMgr.WriteDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_DEVICE_SCAN_TIME, scanTime);
        }


        /// <summary>
        /// The two values are handled independently, with configValue reused. For example, if the
        /// initial value is stored as 4 and the refresh value is missing, the method returns 4 and
        /// 5 and writes 5.
        /// </summary>
        private void RetrieveTimeoutMultiplier(ref uint pTimeoutMultiplier4InitScan, ref uint pTimeoutMultiplier4RefreshScan)
        {
            uint configValue = 0;

            // retrieve multipler for initial scan
            pTimeoutMultiplier4InitScan = 0;
            pTimeoutMultiplier4RefreshScan = 0;
            if (m_regMgr.IsValueNameExist(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_TIMEOUT_MULTIPLIER_FOR_INITSCAN))
            {
                m_regMgr.ReadDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_TIMEOUT_MULTIPLIER_FOR_INITSCAN, out configValue);
            }
            else
            {
                // write a new one by default value
                configValue = VAL_DEFAULT_TIMEOUT_MULTIPLIER_4INITSCAN;
                m_regMgr.WriteDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_TIMEOUT_MULTIPLIER_FOR_INITSCAN, configValue);
            }
            pTimeoutMultiplier4InitScan = configValue;

            // retrieve multipler for fefresh scan
            if (m_regMgr.IsValueNameExist(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_TIMEOUT_MULTIPLIER_FOR_REFRESHSCAN))
            {
                m_regMgr.ReadDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_TIMEOUT_MULTIPLIER_FOR_REFRESHSCAN, out configValue);
            }
            else
            {
                // write a new one by default value
                configValue = VAL_DEFAULT_TIMEOUT_MULTIPLIER_4REFRESHSCAN;
                m_regMgr.WriteDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_TIMEOUT_MULTIPLIER_FOR_REFRESHSCAN, configValue);
            }
            pTimeoutMultiplier4RefreshScan = configValue;
        }

        /// <summary>
        /// The two writes are separate, so if the second one throws, the initial-scan multiplier is
        /// already stored.
        /// </summary>
        private void UpdateTimeoutMultiplier(uint timeoutMultiplier4InitScan, uint timeoutMultiplier4RefreshScan)
        {
            // update multipler for initial scan
            m_regMgr.WriteDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, 
                REG_TIMEOUT_MULTIPLIER_FOR_INITSCAN, timeoutMultiplier4InitScan );

            // update multipler for refresh scan
            m_regMgr.WriteDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY,
                REG_TIMEOUT_MULTIPLIER_FOR_REFRESHSCAN, timeoutMultiplier4RefreshScan);
        }

        /// <summary>
        /// Same pattern as RetrieveDeviceScanTime: the output is read if present, otherwise the
        /// default of 2 is written and returned.
        /// </summary>
        private void RetrieveDeviceRescanTimes(ref uint pRescanTimes)
        {
            pRescanTimes = 0;
            if (m_regMgr.IsValueNameExist(
                RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_DEVICE_RESCAN_TIMES))
            {
                m_regMgr.ReadDwordValue(
                    RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_DEVICE_RESCAN_TIMES, out pRescanTimes);
            }
            else
            {
                // can't find key value from registry, we will write default value into register
                pRescanTimes = VAL_DEFAULT_RESCAN_TIMES;
                m_regMgr.WriteDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_DEVICE_RESCAN_TIMES, pRescanTimes);
            }
        }

        private void UpdateDeviceRescanTimes(uint rescanTimes)
        {
            // Lower bound: any value below 2 is raised to 2 before writing.
            if (rescanTimes < VAL_DEFAULT_RESCAN_TIMES) rescanTimes = VAL_DEFAULT_RESCAN_TIMES;

            m_regMgr.WriteDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_DEVICE_RESCAN_TIMES, rescanTimes);
        }

        private void RetrieveRunAfterUserLogonFlag(ref bool pbEnable)
        {
            uint configValue = 0;

            pbEnable = false;
            if (m_regMgr.IsValueNameExist(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_APP_RUN_LOGON_FLAG))
            {
                m_regMgr.ReadDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_APP_RUN_LOGON_FLAG, out configValue);
            }
            else
            {
                // write a value into Registry
                configValue = VAL_FLAG_DISABLE;
                m_regMgr.WriteDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_APP_RUN_LOGON_FLAG, configValue);
            }

            // Only an exact 1 enables the flag; a missing value has just been written as 0, so it
            // reads as false.
            pbEnable = (configValue == VAL_FLAG_ENABLE) ? true : false;
        }

        private void UpdateRunAfterUserLogonFlag(bool bEnable)
        {
            uint configValue = 0;

            // true is stored as 1 and false as 0, which is the encoding the matching Retrieve
            // helper decodes.
            configValue = (uint)(bEnable ? VAL_FLAG_ENABLE : VAL_FLAG_DISABLE);
            m_regMgr.WriteDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_APP_RUN_LOGON_FLAG, configValue);
        }

        private void RetrieveAutoLogonFlag(ref bool pbEnable)
        {
            uint configValue = 0;

            pbEnable = false;
            if (m_regMgr.IsValueNameExist(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_BT_AUTOLOGON))
            {
                m_regMgr.ReadDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_BT_AUTOLOGON, out configValue);
            }
            else
            {
                // write a value into Registry
                configValue = VAL_FLAG_DISABLE;
                m_regMgr.WriteDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_BT_AUTOLOGON, configValue);
            }

            // Same decoding as the other flags: only a stored 1 means enabled.
            pbEnable = (configValue == VAL_FLAG_ENABLE) ? true : false;
        }

        private void UpdateAutoLogonFlag(bool bEnable)
        {
            uint configValue = 0;

            configValue = (uint)(bEnable ? VAL_FLAG_ENABLE : VAL_FLAG_DISABLE);
            m_regMgr.WriteDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_BT_AUTOLOGON, configValue);
        }

        private void RetrieveRequirePasswordOnWakeupFlag( ref bool pbEnable)
        {
            uint configValue = 0;

            pbEnable = false;
            if (m_regMgr.IsValueNameExist(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_BT_REQUIRE_PASSWORD_ON_WAKEUP))
            {
                m_regMgr.ReadDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_BT_REQUIRE_PASSWORD_ON_WAKEUP, out configValue);
            }
            else
            {
                // write a value into Registry
                configValue = VAL_FLAG_DISABLE;
                m_regMgr.WriteDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_BT_REQUIRE_PASSWORD_ON_WAKEUP, configValue);
            }

            // Returns the registry copy only; the power configuration is not consulted here.
            pbEnable = (configValue == VAL_FLAG_ENABLE) ? true : false;
        }

        private void UpdateRequirePasswordOnWakeupFlag(bool bEnable)
        {
            uint configValue = 0;

            configValue = (uint)(bEnable ? VAL_FLAG_ENABLE : VAL_FLAG_DISABLE);
            m_regMgr.WriteDwordValue(RegistryHive.LocalMachine, REG_PROJECT_ROOT_KEY, REG_BT_REQUIRE_PASSWORD_ON_WAKEUP, configValue);
        }

        /// <summary>
        /// When enabled, the run-once entry named after the project (STR_REG_PROJECT_NAME) is
        /// written with the full path of the run-once executable in the folder of the executing
        /// assembly. For example, an assembly in folder X yields X\RunOnceTask.exe. When disabled,
        /// that entry is deleted.
        /// </summary>
        private void UpdateRunOnceConfig(bool bEnable)
        {
            SystemManagement.AppRunOnce appRunOnceMgr = new Norrano.SystemManagement.AppRunOnce();
            string folderName = String.Empty;
            string fileName = String.Empty;
            string exeFullPath = String.Empty;

            if (bEnable)
            {
                fileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
                folderName = System.IO.Path.GetDirectoryName(fileName);
                exeFullPath = System.IO.Path.Combine(folderName, STR_FILENAME_AGCALL_EXE);

                appRunOnceMgr.Write(STR_REG_PROJECT_NAME, exeFullPath);
            }
            else
            {
                appRunOnceMgr.Delete(STR_REG_PROJECT_NAME);
            }
        }
    }
}
