using System.IO;
using Microsoft.Win32;
using Norrano.WinRegistry;

namespace bralezo
{
    /// <summary>
    /// Where an automatic overclock run stands.
    /// </summary>
    public enum AutoOverclockState
    {
        Finished,
        Executing,
        ExecutingQuickBoost
    }

    /// <summary>
    /// The state of the automatic overclock run, kept as the DWORD AUTOTUNING_STATUS under HKLM
    /// SOFTWARE\NORRANO\EasyTune (32-bit view), and the profile it applies (the current overclock
    /// profile, ocProfieName).
    /// </summary>
    public class AutoOverclockStatus
    {
        private const string REG_SUBKEY_EASYTUNE = @"SOFTWARE\NORRANO\EasyTune";
        private const string REG_AUTOTUNING_FLAG = "AUTOTUNING_STATUS";
        private const string REG_OC_PROFILE_NAME = "ocProfieName";
        private const string STR_PROFILE_FOLDER_NAME = "Profile";

        private readonly RegistryKeyHandle m_registryMgr = new RegistryKeyHandle();

        public AutoOverclockState Read()
        {
            uint state;
            m_registryMgr.ReadDwordValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_AUTOTUNING_FLAG, out state);
            return (AutoOverclockState)state;
        }

        public void Write(AutoOverclockState state)
        {
            m_registryMgr.WriteDwordValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_AUTOTUNING_FLAG, (uint)state);
        }

        /// <summary>
        /// Given the program's folder, the path of the current overclock profile in its Profile
        /// folder; empty when there is none.
        /// </summary>
        public void ReadCurrentProfilePath(ref string pProfilePath)
        {
            string fileName;
            m_registryMgr.ReadStringValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_OC_PROFILE_NAME, out fileName);
            string filePath = Path.Combine(pProfilePath, STR_PROFILE_FOLDER_NAME, fileName);
            pProfilePath = (fileName.Length > 0 && File.Exists(filePath)) ? filePath : string.Empty;
        }
    }
}
