/*
 * Stores and reads on/off preference flags as DWORD values under one key in the 32-bit view of
 * HKEY_LOCAL_MACHINE, and builds the WMI query that watches one of those values for changes. Each
 * read or write opens the key with CreateSubKey, which creates it when missing, then looks for the
 * value name case-insensitively. When the value is absent, a default is written first: readers
 * write 0 and report false, while writers seed a default and then overwrite it with the requested
 * flag. PreferencesOption picks the value name, and the helpers throw NotSupportedException for
 * options they do not handle.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace bralezo
{
    public class PreferencesControl
    {
        /// <summary>
        /// Key path for the registry API, with single backslashes as written in a verbatim string.
        /// </summary>
        private const string REG_SUBKEY_EASY_TUNE = @"SOFTWARE\NORRANO\EasyTune";

        // WQL
        private const string REG_WQL_HIV = "HKEY_LOCAL_MACHINE";          //-2147483646
        /// <summary>
        /// The same path with every backslash doubled, as WQL string literals require inside the
        /// query text.
        /// </summary>
        private const string REG_WQL_EASY_TUNE_KEY = @"SOFTWARE\\NORRANO\\EasyTune";

        private const string REG_ENABLE_OC_CONFIG_NAME = "EnableOverclockConfig";
        private const string REG_ENABLE_FAN_CONFIG_NAME = "EnableFanConfig";
        private const string REG_APPLY_WITH_PREFERENCES_NAME = "ApplyWithPreferences";

        private const int DISABLE_FLAG = 0;
        /// <summary>
        /// 1 is the only stored value read as enabled; any other DWORD, such as 2, reads as false.
        /// </summary>
        private const int ENABLE_FLAG = 1;

        /// <summary>
        /// Builds a RegistryValueChangeEvent query for the value tied to the option. The hive and
        /// path are fixed, so only the value name changes, and an unknown option throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void GetWqlSyntaxForRegisterKeyPath(PreferencesOption option, out string pWqlSyntax)
        {
            string keyName = string.Empty;
            pWqlSyntax = string.Empty;

            switch (option)
            {
                case PreferencesOption.Overclock:
                    keyName = REG_ENABLE_OC_CONFIG_NAME;
                    break;

                case PreferencesOption.SmartFan:
                    keyName = REG_ENABLE_FAN_CONFIG_NAME;
                    break;

                case PreferencesOption.ApplyButton:
                    keyName = REG_APPLY_WITH_PREFERENCES_NAME;
                    break;

                default:
                    throw new System.IndexOutOfRangeException();
            }

            // The inserted values are constants that contain no quote characters.
            pWqlSyntax = String.Format("SELECT * FROM RegistryValueChangeEvent WHERE Hive='{0}' AND KeyPath='{1}' AND ValueName='{2}'", REG_WQL_HIV, REG_WQL_EASY_TUNE_KEY, keyName);
        }

        //
        // APIs for Overclock Config and SmartFan Config
        //

        public void EnableConfigAlwaysRunAfterReboot(PreferencesOption option, bool bEnableFlag)
        {
            // ApplyButton reaches the NotSupportedException in UpdateConfigAlwaysRunAfterReboot;
            // EnableApplyButtonWithPreferences handles that value.
            UpdateConfigAlwaysRunAfterReboot(option, bEnableFlag);
        }

        public void EnableOverclockConfigAlwaysRunAfterReboot(bool bEnableFlag)
        {
            UpdateConfigAlwaysRunAfterReboot(PreferencesOption.Overclock, bEnableFlag);
        }

        public void EnableFanConfigAlwaysRunAfterReboot(bool bEnableFlag)
        {
            UpdateConfigAlwaysRunAfterReboot(PreferencesOption.SmartFan, bEnableFlag);
        }

        public bool IsConfigAlwaysRunAfterReboot(PreferencesOption option)
        {
            // Reading can also write: a missing value is created as 0 before it is read.
            return IsSelectOptionAlwaysRunAfterReboot(option);
        }

        public bool IsOverclockConfigAlwaysRunAfterReboot()
        {
            return IsSelectOptionAlwaysRunAfterReboot(PreferencesOption.Overclock);
        }

        public bool IsFanConfigAlwaysRunAfterReboot()
        {
            return IsSelectOptionAlwaysRunAfterReboot(PreferencesOption.SmartFan);
        }

        //
        // APIs for Apply button with Preferences
        //

        public void EnableApplyButtonWithPreferences(bool bEnableFlag)
        {
            UpdateApplyButtonWithPreferences(bEnableFlag);
        }

        public bool IsApplyButtonWithPreferences()
        {
            return IsSelectOptionWithPreferences(PreferencesOption.ApplyButton);
        }

        //
        // Implementations of APIs for EasyTune Preferences Control 
        //

        public void UpdateApplyButtonWithPreferences(bool bEnableFlag)
        {
            // Writes the apply-with-preferences flag. Although public, it does the same as
            // EnableApplyButtonWithPreferences.
            int nFlag = DISABLE_FLAG;
            string selectValueName = REG_APPLY_WITH_PREFERENCES_NAME;

            try
            {
                // Registry32 selects the 32-bit registry view, so on 64-bit Windows the key sits
                // under the WOW6432Node redirection.
                RegistryKey keyRoot = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                // CreateSubKey opens the key for writing and creates it when absent. Writing under
                // HKEY_LOCAL_MACHINE usually needs administrative rights, and a failure reaches
                // the caller as an exception.
                RegistryKey subKey = keyRoot.CreateSubKey(REG_SUBKEY_EASY_TUNE);
                bool bExist = false;

                string[] valueNames = subKey.GetValueNames();
                if (valueNames.Count() != 0)
                {
                    foreach (string element in valueNames)
                    {
                        // Case-insensitive match, the same rule the registry uses for value names.
                        if (string.Compare(element, selectValueName, true) == 0)
                        {
                            bExist = true;
                            break;
                        }
                    }
                }

                // A missing value is seeded with 1 here, but the next write replaces it at once,
                // so the stored value always ends as the requested flag. For example, false stores
                // 0 whether or not the value existed.
                if (!bExist)
                {
                    nFlag = ENABLE_FLAG;
                    subKey.SetValue(selectValueName, nFlag, RegistryValueKind.DWord);
                }

                nFlag = bEnableFlag ? ENABLE_FLAG : DISABLE_FLAG;
                subKey.SetValue(selectValueName, nFlag, RegistryValueKind.DWord);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same steps as UpdateApplyButtonWithPreferences for the overclock and fan values, except
        /// that a missing value is seeded with 0. The option is checked before the registry is
        /// opened, so an unsupported option changes nothing.
        /// </summary>
        private void UpdateConfigAlwaysRunAfterReboot(PreferencesOption option, bool bEnableFlag)
        {
            int nFlag = DISABLE_FLAG;
            string selectValueName = string.Empty;

            switch (option)
            {
                case PreferencesOption.Overclock:
                    selectValueName = REG_ENABLE_OC_CONFIG_NAME;
                    break;

                case PreferencesOption.SmartFan:
                    selectValueName = REG_ENABLE_FAN_CONFIG_NAME;
                    break;

                case PreferencesOption.ApplyButton:
                    throw new System.NotSupportedException();

                default:
                    throw new System.IndexOutOfRangeException();
            }

            try
            {
                RegistryKey keyRoot = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey subKey = keyRoot.CreateSubKey(REG_SUBKEY_EASY_TUNE);
                bool bExist = false;

                string[] valueNames = subKey.GetValueNames();
                if (valueNames.Count() != 0)
                {
                    foreach (string element in valueNames)
                    {
                        if (string.Compare(element, selectValueName, true) == 0)
                        {
                            bExist = true;
                            break;
                        }
                    }
                }

                if (!bExist)
                {
                    nFlag = DISABLE_FLAG;
                    subKey.SetValue(selectValueName, nFlag, RegistryValueKind.DWord);
                }

                nFlag = bEnableFlag ? ENABLE_FLAG : DISABLE_FLAG;
                subKey.SetValue(selectValueName, nFlag, RegistryValueKind.DWord);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the overclock or fan flag and creates it as 0 when missing, so a key without that
        /// value reports false.
        /// </summary>
        private bool IsSelectOptionAlwaysRunAfterReboot(PreferencesOption option)
        {
            bool bEnableFlag = false;
            int flag = DISABLE_FLAG;
            string selectValueName = string.Empty;

            switch (option)
            {
                case PreferencesOption.Overclock:
                    selectValueName = REG_ENABLE_OC_CONFIG_NAME;
                    break;

                case PreferencesOption.SmartFan:
                    selectValueName = REG_ENABLE_FAN_CONFIG_NAME;
                    break;

                case PreferencesOption.ApplyButton:
                    throw new System.NotSupportedException();

                default:
                    throw new System.IndexOutOfRangeException();
            }

            try
            {
                RegistryKey keyRoot = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey subKey = keyRoot.CreateSubKey(REG_SUBKEY_EASY_TUNE);
                bool bExist = false;

                string[] valueNames = subKey.GetValueNames();
                if (valueNames.Count() != 0)
                {
                    foreach (string element in valueNames)
                    {
                        if (string.Compare(element, selectValueName, true) == 0)
                        {
                            bExist = true;
                            break;
                        }
                    }
                }

                if (!bExist)
                {
                    flag = DISABLE_FLAG;
                    subKey.SetValue(selectValueName, flag, RegistryValueKind.DWord);
                }

                // The cast expects a DWORD; a value stored as another kind, such as a string,
                // makes it throw InvalidCastException.
                flag = (int)subKey.GetValue(selectValueName);
                bEnableFlag = (flag == ENABLE_FLAG) ? true : false;
            }
            catch (Exception)
            {
                throw;
            }

            return bEnableFlag;
        }

        /// <summary>
        /// Reader for the apply-button value. It seeds a missing value with 0 and so reports false,
        /// whereas UpdateApplyButtonWithPreferences seeds 1 before overwriting.
        /// </summary>
        private bool IsSelectOptionWithPreferences(PreferencesOption option)
        {
            bool bEnableFlag = false;
            int flag = DISABLE_FLAG;
            string selectValueName = string.Empty;

            switch (option)
            {
                case PreferencesOption.ApplyButton:
                    selectValueName = REG_APPLY_WITH_PREFERENCES_NAME;
                    break;

                case PreferencesOption.Overclock:
                case PreferencesOption.SmartFan:
                    throw new System.NotSupportedException();

                default:
                    throw new System.IndexOutOfRangeException();
            }

            try
            {
                RegistryKey keyRoot = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey subKey = keyRoot.CreateSubKey(REG_SUBKEY_EASY_TUNE);
                bool bExist = false;

                string[] valueNames = subKey.GetValueNames();
                if (valueNames.Count() != 0)
                {
                    foreach (string element in valueNames)
                    {
                        if (string.Compare(element, selectValueName, true) == 0)
                        {
                            bExist = true;
                            break;
                        }
                    }
                }

                if (!bExist)
                {
                    flag = DISABLE_FLAG;
                    subKey.SetValue(selectValueName, flag, RegistryValueKind.DWord);
                }

                // Same DWORD expectation as the other reader; only a stored 1 yields true.
                flag = (int)subKey.GetValue(selectValueName);
                bEnableFlag = (flag == ENABLE_FLAG) ? true : false;
            }
            catch (Exception)
            {
                throw;
            }

            return bEnableFlag;
        }
    }
}
