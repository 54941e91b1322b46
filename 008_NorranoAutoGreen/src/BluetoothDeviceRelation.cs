/*
 * Keeps the links between Bluetooth devices, Windows user names and stored logon passwords under a
 * root key in HKEY_LOCAL_MACHINE. The authenticated-device subkey maps each device address (value
 * name) to a user name, and the device-name subkey maps the same address to the device's name. The
 * logon subkey maps a user name to an encrypted password. Two values directly under the root key
 * hold the current trigger device: writing a device sets them, and deleting that same device by
 * address clears them. The constructor creates any missing keys, and lookups by user name go
 * through SearchValueName, which scans value data.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace Norrano.AutoGreen
{
    internal class BluetoothDeviceRelation
    {
        #region Registry Constant Variable
        /// <summary>
        /// The resulting string has doubled backslash separators; SearchValueName collapses them
        /// before opening the key.
        /// </summary>
        private const string REG_PROJECT_ROOT_KEY           = "SOFTWARE\\\\Norrano\\\\AppCenter\\\\ApInfo\\\\CloudStation\\\\AutoGreen";
        private const string REG_SUBFOLDER_BT_AUTH_DEVICE   = "BTAuthenticatedDevice";
        private const string REG_SUBFOLDER_BT_DEVICE_NAME   = "BTDeviceName";
        private const string REG_SUBFOLDER_WINLOGON         = "WinLogon";
        private const string REG_BT_DEVICE_NAME             = "BTDeviceName";
        private const string REG_BT_DEVICE_MACADDRESS       = "BTDeviceMacAddress";
        /// <summary>
        /// Passed to Encrypt as its last argument each time a password is stored.
        /// </summary>
        private const string STR_ENCRYPTION_CLEARTEXT       = "sample.account";
        #endregion

        #region Member Variable
        /// <summary>
        /// One handle shared by every registry operation on this instance; only SearchValueName
        /// opens keys through Microsoft.Win32 directly.
        /// </summary>
        private WinRegistry.RegistryKeyHandle      mRegistryKeyMgr;
        #endregion

        #region Constructor / Destructor
        /// <summary>
        /// Construction writes to the registry, creating the root key and its three subkeys when
        /// absent.
        /// </summary>
        public BluetoothDeviceRelation()
        {
            this.mRegistryKeyMgr = new WinRegistry.RegistryKeyHandle();

            this.InitRegFolders();
        }
        #endregion

        #region Interface Function
        /// <summary>
        /// Removes the address from both device subkeys and clears the trigger values if they name
        /// this device. It returns quietly when the address has no entry in the
        /// authenticated-device subkey, so a name-only entry is then left in place. An empty
        /// address throws ArgumentException.
        /// </summary>
        public void DeleteBluetoothDeviceInfoByMacAddress(string btDeviceMacAddress)
        {

            string          regValueName       = string.Empty;

            if (btDeviceMacAddress.Length == 0)
            {
                throw new ArgumentException();
            }

            try
            {
                // Step 1: delete the specified registry key/value in the BTAuthenticatedDevice
                regValueName    = string.Format("{0}\\\\{1}", REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_SUBFOLDER_BT_AUTH_DEVICE);

                if (this.mRegistryKeyMgr.IsValueNameExist(RegistryHive.LocalMachine, regValueName, btDeviceMacAddress) == false)
                {
                    return;
                }

                this.mRegistryKeyMgr.DeleteValue(RegistryHive.LocalMachine, regValueName, btDeviceMacAddress);

                // Step 2: delete the specified registry key/value in the BTDeviceName
                regValueName    = string.Format("{0}\\\\{1}", REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_SUBFOLDER_BT_DEVICE_NAME);
                // Deleted after the authenticated entry, keyed by the same address.
                this.mRegistryKeyMgr.DeleteValue(RegistryHive.LocalMachine, regValueName, btDeviceMacAddress);


                // Final: clear the static trigger registry
                this.ClearTriggerBluetoothDeviceInfo(btDeviceMacAddress);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Finds the first address whose stored user name equals userName ignoring case, then
        /// deletes that address from both device subkeys; the trigger values are not touched here.
        /// An empty name throws.
        /// </summary>
        public void DeleteBluetoothDeviceInfo(string userName)
        {

            string          subKey              = string.Empty;
            string          targetValueName     = string.Empty;

            if (userName.Length == 0)
            {
                throw new ArgumentException();
            }

            try
            {
                subKey  = string.Format("{0}\\\\{1}", REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_SUBFOLDER_BT_AUTH_DEVICE);
                this.SearchValueName(RegistryHive.LocalMachine, subKey, userName, ref targetValueName);

                // No device linked to this user means nothing is deleted.
                if (targetValueName.Length == 0)
                {
                    return;
                }

                subKey  = string.Format("{0}\\\\{1}", REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_SUBFOLDER_BT_AUTH_DEVICE);
                mRegistryKeyMgr.DeleteValue(RegistryHive.LocalMachine, subKey, targetValueName);

                subKey  = string.Format("{0}\\\\{1}", REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_SUBFOLDER_BT_DEVICE_NAME);
                mRegistryKeyMgr.DeleteValue(RegistryHive.LocalMachine, subKey, targetValueName);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Both refs must be non-null. They receive the device linked to the current user, or empty
        /// strings when no full link exists.
        /// </summary>
        public void ReadBluetoothDeviceInfo(ref string pbtDeviceName, ref string pbtDeviceMacAddress)
        {
            try
            {
                this.RetrieveBluetoothDeviceInfo(ref pbtDeviceName, ref pbtDeviceMacAddress);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The address-to-user and address-to-name mappings are written before the trigger values,
        /// so if the first writes throw, the trigger stays as it was.
        /// </summary>
        public void WriteBluetoothDeviceInfo(string btDeviceName, string btDeviceMacAddress)
        {
            try
            {
                this.UpdateBluetoothDeviceInfo(btDeviceName, btDeviceMacAddress);
                this.TriggerBluetoothDeviceInfo(btDeviceName, btDeviceMacAddress);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// True when any address in the authenticated-device subkey has this user name as its data,
        /// compared ignoring case. An empty name throws ArgumentException.
        /// </summary>
        public bool IsBluetoothDeviceInfoExist(string userName)
        {

            bool            bResult         = false;
            string          subKey          = string.Empty;
            string          targetValueName = string.Empty;

            if (userName.Length == 0)
            {
                throw new ArgumentException();
            }

            try
            {
                subKey  = string.Format("{0}\\\\{1}", REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_SUBFOLDER_BT_AUTH_DEVICE);

                this.SearchValueName(RegistryHive.LocalMachine, subKey, userName, ref targetValueName);

                bResult = (targetValueName.Length > 0) ? true : false;
            }
            catch (System.Exception)
            {
                throw;
            }

            return bResult;
        }

        /// <summary>
        /// Unlike the other user-name methods, an empty name returns false instead of throwing.
        /// </summary>
        public bool IsLogonConfigExist(string userName)
        {
            bool        lhRet               = false;
            string      subKey              = string.Empty;

            if (userName.Length == 0)
            {
                return lhRet;
            }

            try
            {
                subKey  = string.Format("{0}\\{1}", REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_SUBFOLDER_WINLOGON);
                lhRet   = mRegistryKeyMgr.IsValueNameExist(RegistryHive.LocalMachine, subKey, userName);
            }
            catch (System.Exception)
            {
                throw;
            }
            return lhRet;
        }

        /// <summary>
        /// Deletes the user's stored password only if the value exists; an empty name throws.
        /// </summary>
        public void RemoveLogonConfig(string userName)
        {

            string      subKey              = string.Empty;

            if (userName.Length == 0)
            {
                throw new ArgumentException();
            }

            try
            {
                subKey  = string.Format("{0}\\{1}", REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_SUBFOLDER_WINLOGON);

                if (this.mRegistryKeyMgr.IsValueNameExist(RegistryHive.LocalMachine, subKey, userName) == false)
                {
                    return;
                }
                this.mRegistryKeyMgr.DeleteValue(RegistryHive.LocalMachine, subKey, userName);
            }
            catch (System.Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// pUserPassword must be non-null on entry and is reset to empty before the read, so a
        /// missing or empty stored value yields an empty password. Non-empty data is decrypted with
        /// null entropy, and the string Decrypt returns becomes the password.
        /// </summary>
        public void ReadLogonConfig(string userName, ref string pUserPassword)
        {

            string          subKey              = string.Empty;
            string          cipherText          = string.Empty;
            string          optionalEntropy     = null;
            string          outCleanText        = null;

            if (userName.Length == 0)
            {
                throw new ArgumentException();
            }

            if (pUserPassword == null)
            {
                throw new ArgumentNullException();
            }

            pUserPassword   = string.Empty;

            try
            {
                subKey = string.Format("{0}\\{1}", REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_SUBFOLDER_WINLOGON);
                this.mRegistryKeyMgr.ReadStringValue(RegistryHive.LocalMachine, subKey, userName, out cipherText);

                if (cipherText.Length > 0)
                {
                    // Decrypt with DPAPI
                    pUserPassword   = Cryptography.DPAPI.Decrypt(cipherText, optionalEntropy, out outCleanText);
                }

            }
            catch (System.Exception)
            {
                throw;
            }
        }

        // Write the specified user info into the registry
        public void WriteLogonConfig(string userName, string userPassword)
        {

            string          subKey              = string.Empty;
            string          cipherText          = string.Empty;
            string          optionalEntropy     = null;

            // Both the user name and the password must be non-empty.
            if (userName.Length == 0 || userPassword.Length == 0)
            {
                throw new ArgumentException();
            }

            try
            {
                // Encrypt with DPAPI
                cipherText = Cryptography.DPAPI.Encrypt(Cryptography.DPAPI.KeyType.MachineKey, userPassword, optionalEntropy, BluetoothDeviceRelation.STR_ENCRYPTION_CLEARTEXT);

                // The encrypted text is stored as a string value named after the user;
                // ReadLogonConfig reverses it with Decrypt and the same null entropy.
                subKey = string.Format("{0}\\{1}", REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_SUBFOLDER_WINLOGON);
                this.mRegistryKeyMgr.WriteStringValue(RegistryHive.LocalMachine, subKey, userName, cipherText);

            }
            catch (System.Exception)
            {
                throw;
            }
        }
        #endregion

        #region Inner Function: General
        /// <summary>
        /// Creates the root key first and then each subkey, each only when missing, so constructing
        /// again leaves existing keys and values as they are.
        /// </summary>
        private void InitRegFolders()
        {

            string          subKey              = string.Empty;

            if (this.mRegistryKeyMgr.IsSubkeyExist(RegistryHive.LocalMachine, BluetoothDeviceRelation.REG_PROJECT_ROOT_KEY) == false)
            {
                this.mRegistryKeyMgr.CreateSubKey(RegistryHive.LocalMachine, BluetoothDeviceRelation.REG_PROJECT_ROOT_KEY);
            }

            subKey  = string.Format("{0}\\\\{1}", REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_SUBFOLDER_BT_AUTH_DEVICE);
            if (this.mRegistryKeyMgr.IsSubkeyExist(RegistryHive.LocalMachine, subKey) == false)
            {
                this.mRegistryKeyMgr.CreateSubKey(RegistryHive.LocalMachine, subKey);
            }

            subKey  = string.Format("{0}\\\\{1}", REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_SUBFOLDER_BT_DEVICE_NAME);
            if (this.mRegistryKeyMgr.IsSubkeyExist(RegistryHive.LocalMachine, subKey) == false)
            {
                this.mRegistryKeyMgr.CreateSubKey(RegistryHive.LocalMachine, subKey);
            }

            subKey  = string.Format("{0}\\\\{1}", REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_SUBFOLDER_WINLOGON);
            if (this.mRegistryKeyMgr.IsSubkeyExist(RegistryHive.LocalMachine, subKey) == false)
            {
                this.mRegistryKeyMgr.CreateSubKey(RegistryHive.LocalMachine, subKey);
            }
        }
        #endregion

        #region Inner Function: BTAuthenticatedDevice
        /// <summary>
        /// Resolves the user name, finds the address mapped to it, then reads that address's device
        /// name. The outputs are set only when both lookups succeed; otherwise both stay empty.
        /// </summary>
        private void RetrieveBluetoothDeviceInfo(ref string pbtDeviceName, ref string pbtDeviceMacAddress)
        {
            UserAccount     userAccount         = new UserAccount();
            string          subKey              = string.Empty;
            string          btDeviceName        = string.Empty;
            string          btDeviceMacAddress  = string.Empty;
            string          userName            = string.Empty;

            if (pbtDeviceName == null || pbtDeviceMacAddress == null)
            {
                throw new ArgumentNullException();
            }
            pbtDeviceName       = string.Empty;
            pbtDeviceMacAddress = string.Empty;

            // Maybe the SYSTEM user account would run and return the back ground service
            userName        = userAccount.UserName;

            // When running as the system account, the name is replaced by whatever
            // UserAccount.GetUserName returns; the comparison ignores case.
            if (string.Compare(userName, "system", true) == 0)
            {
                // trying to get the current user name
                userAccount.GetUserName(out userName);
            }

            subKey  = string.Format("{0}\\\\{1}", REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_SUBFOLDER_BT_AUTH_DEVICE);

            // SearchValueName throws ArgumentException if the resolved user name is empty.
            this.SearchValueName(RegistryHive.LocalMachine, subKey, userName, ref btDeviceMacAddress);

            if (btDeviceMacAddress.Length == 0)
            {
                return;
            }

            subKey      = string.Format("{0}\\\\{1}", REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_SUBFOLDER_BT_DEVICE_NAME);
            mRegistryKeyMgr.ReadStringValue(RegistryHive.LocalMachine, subKey, btDeviceMacAddress, out btDeviceName);

            if (btDeviceName.Length == 0)
            {
                return;
            }

            pbtDeviceName       = btDeviceName;
            pbtDeviceMacAddress = btDeviceMacAddress;

        }

        /// <summary>
        /// Uses the same system-account rule as the read path. The address is the value name in
        /// both subkeys, so writing the same address again overwrites its user and name. One user
        /// can end up linked to several addresses, and SearchValueName then returns the first one
        /// enumerated.
        /// </summary>
        private void UpdateBluetoothDeviceInfo(string btDeviceName, string btDeviceMacAddress)
        {

            UserAccount     userAccount         = new UserAccount();
            string          subKey              = string.Empty;
            string          userName            = string.Empty;

            // Maybe the SYSTEM user account would run and return the back ground service
            userName    = userAccount.UserName;

            if (string.Compare(userName, "system", true) == 0)
            {
                // trying to get the current user name
                userAccount.GetUserName(out userName);
            }

            // Update BT Authenticated Device
            subKey      = string.Format("{0}\\{1}", REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_SUBFOLDER_BT_AUTH_DEVICE);
            this.mRegistryKeyMgr.WriteStringValue(RegistryHive.LocalMachine, subKey, btDeviceMacAddress, userName);


            // Update BT Device Name
            subKey      = string.Format("{0}\\{1}", REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_SUBFOLDER_BT_DEVICE_NAME);
            this.mRegistryKeyMgr.WriteStringValue(RegistryHive.LocalMachine, subKey, btDeviceMacAddress, btDeviceName);
        }

        /// <summary>
        /// Clears the trigger values only when the deleted address equals the recorded trigger
        /// address ignoring case; for any other address they stay.
        /// </summary>
        private void ClearTriggerBluetoothDeviceInfo(string btDeviceMacAddress)
        {

            if (btDeviceMacAddress.Length == 0)
            {
                return;
            }

            string      recordedDeviceMacAddress    = string.Empty;

            this.mRegistryKeyMgr.ReadStringValue(RegistryHive.LocalMachine, BluetoothDeviceRelation.REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_BT_DEVICE_MACADDRESS, out recordedDeviceMacAddress);

            if (recordedDeviceMacAddress == null || recordedDeviceMacAddress.Length == 0)
            {
                return;
            }

            if (string.Compare(btDeviceMacAddress, recordedDeviceMacAddress, true) != 0)
            {
                return;
            }

            // A bluetooth device being removed was a bluetooth device which current AutoGreen service listens
            // Clear the static trigger registry to prevent service being a problem
            this.TriggerBluetoothDeviceInfo("", "");
        }

        /// <summary>
        /// Writes the name, then the address, directly under the root key. Passing empty strings is
        /// how the trigger is cleared.
        /// </summary>
        private void TriggerBluetoothDeviceInfo(string btDeviceName, string btDeviceMacAddress)
        {
            // write the static trigger registry
            this.mRegistryKeyMgr.WriteStringValue(RegistryHive.LocalMachine, BluetoothDeviceRelation.REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_BT_DEVICE_NAME, btDeviceName);
            this.mRegistryKeyMgr.WriteStringValue(RegistryHive.LocalMachine, BluetoothDeviceRelation.REG_PROJECT_ROOT_KEY, BluetoothDeviceRelation.REG_BT_DEVICE_MACADDRESS, btDeviceMacAddress);
        }
        #endregion

        #region Inner Function: UserName & PIN
        /// <summary>
        /// Opens the subkey in the given hive and returns the first value name whose string data
        /// equals targetValue ignoring case, or empty if none does. For example, values A="alice"
        /// and B="Bob" with target "bob" give B. subKey and targetValue must be non-empty and
        /// pTargetValueName non-null. CreateSubKey makes a missing subkey instead of failing.
        /// </summary>
        private void SearchValueName(RegistryHive hKey, string subKey, string targetValue, ref string pTargetValueName)
        {

            RegistryKey     rootKey;
            RegistryKey     subSubKey;
            string          tmpContent          = string.Empty;

            if (subKey.Length == 0)
            {
                throw new ArgumentException();
            }

            if (targetValue.Length == 0)
            {
                throw new ArgumentException();
            }
            if (pTargetValueName == null)
            {
                throw new ArgumentNullException();
            }
            pTargetValueName    = string.Empty;

            try
            {
                // getting the registry entry
                rootKey     = RegistryKey.OpenBaseKey(hKey, RegistryView.Default);
                // Doubled separators stand for one, as the framework's registry reads them.
                subSubKey   = rootKey.CreateSubKey(subKey.Replace("\\\\", "\\"));

                // getting all value name under the subkey
                String[] userNames = subSubKey.GetValueNames();

                // search the specified value b/c the end user would disable the suto login mechanism
                // we need to disable the service which listens to the bluetooth device            
                if (userNames.Count() != 0)
                {
                    // the registry contains value(s) under subkey
                    foreach (string userName in userNames)
                    {

                        // to get the value b/c the data is in it
                        tmpContent  = (string)subSubKey.GetValue(userName);

                        // The cast to string throws InvalidCastException for non-string data, and
                        // the exception is rethrown to the caller.
                        if (string.Compare(tmpContent, targetValue, true) == 0)
                        {
                            pTargetValueName    = userName;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        #endregion

    }
}
