/*
 * Stores the selected overclock profile index and file name as two values under a subkey of
 * HKEY_LOCAL_MACHINE, always through the 32-bit registry view. The constructor writes defaults,
 * index 1 and ocProfile1.xml, when either value name is missing; the getter reads both values and
 * the setter overwrites both. Every access opens the subkey with CreateSubKey, which creates it on
 * demand and opens it writable, so the process needs write access to that hive.
 */
using System;
using Microsoft.Win32;
using System.Linq;



namespace bralezo
{
    class XmlProfileIndexRegistry
    {
        /// <summary>
        /// Subkey under HKEY_LOCAL_MACHINE that holds both values.
        /// </summary>
        private const string REG_SUBKEY_EASY_TUNE = @"SOFTWARE\NORRANO\EasyTune";

        #region Overclock

        /// <summary>
        /// Value names as stored in the registry; the lookup in IsKeyExist ignores case.
        /// </summary>
        const string STR_KEYNAME_OVERCLOCK_PROFILE_INDEX = "ocProfieIndex";
        const string STR_KEYNAME_OVERCLOCK_PROFILE_NAME = "ocProfieName";
        const int VAL_OC_IDX_START = 1;
        /// <summary>
        /// Default file name paired with the default index 1.
        /// </summary>
        const string STR_OC_PROFILE_NAME = "ocProfile1.xml";

        #endregion //Overclock


        /// <summary>
        /// If only one of the two values exists, both are rewritten with defaults, replacing the
        /// existing one.
        /// </summary>
        public XmlProfileIndexRegistry()
        {
            #region Overclock

            bool isKeyExist = IsKeyExist();

            if (!isKeyExist)
            {
                // Create overclock key values...
                CreateIndexKey();
            }

            #endregion //Overclock
        }

        /// <summary>
        /// Exceptions from the registry read, such as a missing or mistyped value, reach the caller
        /// unchanged.
        /// </summary>
        public void GetProfileIndexForOverclock(out Int32 pProfileIndex, out String pProfileFileName)
        {

            try
            {
                RetrieveIndexKeyForOverclock( out pProfileIndex, out pProfileFileName);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Both values are overwritten on every call, even if only one changed.
        /// </summary>
        public void SetProfileIndexForOverclock(Int32 newProfileIndex, String newProfileFileName)
        {
            try
            {
                UpdateIndexKeyForOverclock( newProfileIndex, newProfileFileName);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        #region Private Members

        private void CreateIndexKey()
        {
            RegistryKey reg, easyTuneKey;
            String name = String.Empty;

            // Step1: Create OC section.
            try
            {
                name = STR_KEYNAME_OVERCLOCK_PROFILE_INDEX;
                // The 32-bit view is chosen explicitly, so 32-bit and 64-bit processes read and
                // write the same location.
                reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                easyTuneKey = reg.CreateSubKey(REG_SUBKEY_EASY_TUNE);
                // The index is stored as a DWORD, which the cast in RetrieveIndexKeyForOverclock
                // relies on.
                easyTuneKey.SetValue(name, VAL_OC_IDX_START, RegistryValueKind.DWord);

                name = STR_KEYNAME_OVERCLOCK_PROFILE_NAME;
                easyTuneKey.SetValue(name, STR_OC_PROFILE_NAME, RegistryValueKind.String);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Both values are written in one pass, with no check of the index range or file name.
        /// </summary>
        private void UpdateIndexKeyForOverclock(Int32 profileIndex, String profileFileName)
        {
            RegistryKey reg, easyTuneKey;
            String name = String.Empty;

            // Step1: Update OC section.
            try
            {
                name = STR_KEYNAME_OVERCLOCK_PROFILE_INDEX;
                reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                easyTuneKey = reg.CreateSubKey(REG_SUBKEY_EASY_TUNE);
                easyTuneKey.SetValue(name, profileIndex, RegistryValueKind.DWord);

                name = STR_KEYNAME_OVERCLOCK_PROFILE_NAME;
                easyTuneKey.SetValue(name, profileFileName, RegistryValueKind.String);
            }
            catch (Exception ex)
            {
                throw;
            }

        }

        private void RetrieveIndexKeyForOverclock(out Int32 pProfileIndex, out String pProfileFileName)
        {
            RegistryKey reg, easyTuneKey;
            String name = String.Empty;

            // Step1: Read OC section.
            try
            {
                Int32 profileIndex = VAL_OC_IDX_START;
                name = STR_KEYNAME_OVERCLOCK_PROFILE_INDEX;
                reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                easyTuneKey = reg.CreateSubKey(REG_SUBKEY_EASY_TUNE);
                // The cast needs a DWORD value: a missing value returns null and unboxing it
                // throws NullReferenceException, and another kind throws InvalidCastException; the
                // default assigned above is always overwritten.
                profileIndex = (Int32)easyTuneKey.GetValue(name);

                String profileFileName = STR_OC_PROFILE_NAME;
                name = STR_KEYNAME_OVERCLOCK_PROFILE_NAME;
                // A missing value casts to null rather than keeping the default assigned above.
                profileFileName = (String)easyTuneKey.GetValue(name);

                pProfileIndex = profileIndex;
                pProfileFileName = profileFileName;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// True only when both value names are present; the first missing one ends the check.
        /// </summary>
        private bool IsKeyExist()
        {
            bool result = false;

            result = IsKeyExist(STR_KEYNAME_OVERCLOCK_PROFILE_INDEX);
            if (!result)
            {
                return result;
            }

            result = IsKeyExist(STR_KEYNAME_OVERCLOCK_PROFILE_NAME);
            if (!result)
            {
                return result;
            }

            return result;
        }
        private bool IsKeyExist(string keyName)
        {
            RegistryKey reg, easyTuneKey;
            string name = String.Empty;
            bool result = false;

            // An empty name is rejected before the registry is opened.
            if (keyName.Length == 0)
            {
                throw new ArgumentException();
            }

            try
            {
                reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                easyTuneKey = reg.CreateSubKey(REG_SUBKEY_EASY_TUNE);

                // Check the 'keyName' key is exist or not...
                name = keyName;
                // Only value names are read, not their data, so a value of the wrong kind still
                // counts as present.
                string[] names = easyTuneKey.GetValueNames();

                if (names.Count() != 0)
                {
                    foreach (string tmpKeyName in names)
                    {
                        if (String.Compare(tmpKeyName, name, true) == 0)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }

            return result;
        }

        #endregion

    }
}
