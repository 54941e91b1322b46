namespace ezflib
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Xml.Linq;
    using Microsoft.Win32;

    /// <summary>
    /// Common part of the table data managers: the table buffer, the title strings of the language
    /// pack and the SMI that asks the firmware to take up a table change.
    /// </summary>
    internal class EasyDataBase
    {
        /// <summary>
        /// Folder, under the working directory, that holds one folder of title files per language.
        /// </summary>
        protected const string STR_LANGUAGE_FOLDER_NAME = "Language";
        private const string STR_LANGUAGE_REGISTRY_KEY = @"SOFTWARE\NORRANO\AppCenter";
        private const string STR_DEFAULT_LANGUAGE_CODE = "eng";

        protected EasyFunctionHeader m_headerParser;
        protected byte[] m_dataBuffer = new byte[0];
        protected List<DeviceString> m_deviceStrings = new List<DeviceString>();
        protected uint m_bufferPhysicalAddress = 0;
        protected bool m_deviceStringTableSupported = false;

        public string LanguageFilePath { get; set; }
        public string AabbreviationLanguageCode { get; set; }

        /// <summary>
        /// True when a title file for the current language was found.
        /// </summary>
        public bool LanguagePackSupported
        {
            get { return m_deviceStringTableSupported; }
        }

        /// <summary>
        /// Reads the titles of a language file: DeviceString elements with Index and Name.
        /// </summary>
        protected void RetrieveDeviceStringCollectionFromXmlFile(string filePath, ref List<DeviceString> pDeviceStrings)
        {
            pDeviceStrings.Clear();
            foreach (XElement element in XDocument.Load(filePath).Root.Elements("DeviceString"))
            {
                DeviceString deviceString = new DeviceString();
                deviceString.Index = (int)element.Attribute("Index");
                deviceString.Name = (string)element.Attribute("Name");
                pDeviceStrings.Add(deviceString);
            }
        }

        /// <summary>
        /// The language code is the value Lang under HKLM SOFTWARE\NORRANO\AppCenter (32-bit view);
        /// "eng" when it is absent.
        /// </summary>
        protected void RetrieveLanguageCodeFromRegistry(out string pVal)
        {
            pVal = STR_DEFAULT_LANGUAGE_CODE;
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey key = baseKey.OpenSubKey(STR_LANGUAGE_REGISTRY_KEY))
            {
                string value = (key == null) ? null : key.GetValue("Lang") as string;
                if (!string.IsNullOrEmpty(value))
                {
                    pVal = value;
                }
            }
        }

        /// <summary>
        /// Prefix of the title file names: "x64" on a 64-bit system, otherwise "x86".
        /// </summary>
        protected void RetrieveAbbreviationProcessorArchitecture(out string pVal)
        {
            pVal = Environment.Is64BitOperatingSystem ? "x64" : "x86";
        }

        /// <summary>
        /// Asks the firmware to take up the table (command 0xB200 + function index on the SW SMI
        /// port); true when it answers zero in the command register.
        /// </summary>
        protected bool UpdateAttribute(uint functionIndex, int smiPort)
        {
            if (smiPort == 0) return false;

            uint nCmdIndex = 0xB000 + 0x0200 + functionIndex;
            uint ebx = 0, ecx = 0, esi = 0, edi = 0, ebp = 0;
            uint edx = (uint)smiPort;
            if (Interop.gbtlib.NativeYccMethods.SMICmd(ref nCmdIndex, ref ebx, ref ecx, ref edx, ref esi, ref edi, ref ebp) == false)
            {
                return false;
            }
            return nCmdIndex == 0;
        }

        /// <summary>
        /// Copies the table from physical memory into m_dataBuffer; false when it cannot be mapped.
        /// </summary>
        protected bool RetrieveDataBuffer()
        {
            ulong mappedLinearAddr = Interop.gbtlib.NativeYccMethods.MapMemEx(m_bufferPhysicalAddress, (ulong)m_headerParser.Length);
            if (0 == mappedLinearAddr)
            {
                return false;
            }
            MarshalCopyRawData(mappedLinearAddr, m_dataBuffer, m_headerParser.Length);
            Interop.gbtlib.NativeYccMethods.UnMapMemEx(mappedLinearAddr);
            return true;
        }

        protected unsafe void MarshalCopyRawData(ulong mapmemPhysicalAddress, byte[] destination, int length)
        {
            Marshal.Copy(new IntPtr((byte*)mapmemPhysicalAddress), destination, 0, length);
        }
    }
}
