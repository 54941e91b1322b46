using Microsoft.Win32;
using Norrano.WinRegistry;

namespace SensorDetector
{
    /// <summary>
    /// The close request another program makes: the DWORD CloseStatus under HKLM
    /// SOFTWARE\NORRANO\EasyTune (32-bit view), and the WMI query that watches it.
    /// </summary>
    public class CloseInfo
    {
        private const string REG_SUBKEY_EASYTUNE = @"SOFTWARE\NORRANO\EasyTune";
        private const string REG_WQL_SUBKEY_EASYTUNE = @"SOFTWARE\\NORRANO\\EasyTune";
        private const string REG_CLOSE_NAME = "CloseStatus";

        public void GetCloseStatus(ref uint pCloseStatus)
        {
            new RegistryKeyHandle().ReadDwordValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_CLOSE_NAME, out pCloseStatus);
        }

        /// <summary>
        /// The key path as PreferencesControl writes it for the same key: backslashes doubled for WQL.
        /// </summary>
        public void GetWqlSyntaxForRegisterKeyPath(ref string pWqlSyntax)
        {
            pWqlSyntax = string.Format("SELECT * FROM RegistryValueChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND KeyPath='{0}' AND ValueName='{1}'", REG_WQL_SUBKEY_EASYTUNE, REG_CLOSE_NAME);
        }
    }
}
