/*
 * Writes the processor's vendor name as a string and its model as a DWORD into a project subkey
 * under HKEY_LOCAL_MACHINE. The path and a fresh RegistryKeyHandle are built anew on each call.
 */
using Microsoft.Win32;
using Norrano.WinRegistry;

namespace Norrano.EnvironemntControl.Diagnostics
{
    /// <summary>
    /// Records the processor under HKLM SOFTWARE\NORRANO\EasyTune (32-bit view): its maker
    /// (ProcessorVendor) and model (the DWORD ProcessorModel).
    /// </summary>
    public class HardwareAid
    {
        private const string REG_SUBKEY_PROJECT = "EasyTune";
        private const string REG_PROCESSOR_VENDOR = "ProcessorVendor";
        private const string REG_PROCESSOR_MODEL = "ProcessorModel";

        public void WriteProcessor(string vendorName, uint modelId)
        {
            string companySubkey;
            RegistryNorranoKeyPath.Get(out companySubkey);
            string subkey = companySubkey + "\\" + REG_SUBKEY_PROJECT;
            RegistryKeyHandle registryMgr = new RegistryKeyHandle();
            // Vendor is written before model, and each call overwrites both values.
            registryMgr.WriteStringValue(RegistryHive.LocalMachine, subkey, REG_PROCESSOR_VENDOR, vendorName);
            registryMgr.WriteDwordValue(RegistryHive.LocalMachine, subkey, REG_PROCESSOR_MODEL, modelId);
        }
    }
}
