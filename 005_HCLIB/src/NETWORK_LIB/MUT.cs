/*
 * Reads a registry string such as the web port, writing the default back when the value is absent,
 * and stores new values. Both public methods reach the key through Open_Key, which creates it
 * under HKLM in the 32-bit view when absent.
 */
using System;
using Microsoft.Win32;

namespace NETWORK_LIB
{
    /// <summary>
    /// Reads and writes the home-cloud string values under HKLM in the 32-bit registry view, so
    /// 32-bit and 64-bit processes share them.
    /// </summary>
    public class MUT
    {
        /// <summary>
        /// Returns the stored string. A missing value is written back as Def_Port_value and
        /// returned, and any exception, such as no right to write HKLM or a non-string value,
        /// yields the default.
        /// </summary>
        public string Get_Web_Port(string Reg_Key_name, string Key_name, string Def_Port_value)
        {
            string Web_Port = Def_Port_value;

            try
            {
                RegistryKey Homecloud_Reg = Open_Key(Reg_Key_name);
                if (Homecloud_Reg != null)
                {
                    Web_Port = (string)Homecloud_Reg.GetValue(Key_name);
                    if (Web_Port == null)
                    {
                        Homecloud_Reg.SetValue(Key_name, Def_Port_value);
                        Web_Port = Def_Port_value;
                    }
                }
            }
            catch (Exception)
            {
                Web_Port = Def_Port_value;
            }

            return Web_Port;
        }

        /// <summary>
        /// Unlike Get_Web_Port, this method lets failures reach the caller.
        /// </summary>
        public void Set_Web_Port(string Reg_Key_name, string Key_name, string Value)
        {
            RegistryKey Homecloud_Reg = Open_Key(Reg_Key_name);
            Homecloud_Reg.SetValue(Key_name, Value);
            Homecloud_Reg.Close();
        }

        private static RegistryKey Open_Key(string Reg_Key_name)
        {
            RegistryKey Local_Reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            return Local_Reg.CreateSubKey(Reg_Key_name, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }
    }
}
