/*
 * Maps the physical $EZVOLT$ table to read voltage items into descriptions, and to write new
 * current values back before sending an SMI so the firmware takes them up. The constructor builds
 * a header, sizes the buffer from it and loads a title file chosen by language code, architecture
 * and table revision. Reads copy the whole table into m_dataBuffer and parse it there. Writes
 * patch the mapped memory directly, so a write does not update m_dataBuffer. Both walk the
 * descriptors the same way: they start at offset 32 and step by each descriptor's size field.
 */
namespace ezflib
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Reads and writes the "$EZVOLT$" table: a 32-byte header, then one descriptor per voltage
    /// item laid out as in $EZSETUP (token, attributes, default, current, size, 8 reserved, range
    /// count, ranges). Attribute bit 20 attaches a unit string, bit 21 an option string, bit 27
    /// marks the item show-only; a string is its length (counting the length field) and ASCII text.
    /// </summary>
    internal class EasyVoltageData : EasyDataBase
    {
        /// <summary>
        /// Function index handed to UpdateAttribute, which adds it to 0xB200, giving SMI command
        /// 0xB262.
        /// </summary>
        private const uint CMD_INDEX_EZVOLT = 98;
        private const string STR_EZVOLT_SIGNATURE = "$EZVOLT$";
        private const string STR_LANGUAGE_FILE_NAME = "EasyVoltage";

        public EasyVoltageData()
        {
            m_headerParser = new EasyVoltageHeader();
            // On an unsupported table the buffer stays empty and LanguageFilePath stays null; each
            // later method checks Supported, or the empty title list, before touching them.
            if (false == m_headerParser.Supported)
            {
                return;
            }

            m_dataBuffer = new byte[m_headerParser.Length];
            m_bufferPhysicalAddress = m_headerParser.BufferPhysicalAddress;

            string languageCode, architecture;
            RetrieveLanguageCodeFromRegistry(out languageCode);
            RetrieveAbbreviationProcessorArchitecture(out architecture);
            // Example: language "eng", a 64-bit system and a Revision that formats as 2 give
            // <working dir>\Language\eng\x64EasyVoltage2.xml.
            LanguageFilePath = Path.Combine(Directory.GetCurrentDirectory(), STR_LANGUAGE_FOLDER_NAME, languageCode,
                string.Format("{0}{1}{2}.xml", architecture, STR_LANGUAGE_FILE_NAME, m_headerParser.Revision));
            m_deviceStringTableSupported = File.Exists(LanguageFilePath);
            if (m_deviceStringTableSupported)
            {
                RetrieveDeviceStringCollectionFromXmlFile(LanguageFilePath, ref m_deviceStrings);
            }
        }

        public void GetCurrentValue(ulong ulDeviceIndex, ref EasyVoltageDeviceDescription pVal)
        {
            List<EasyVoltageDeviceDescription> descriptions = new List<EasyVoltageDeviceDescription>();
            GetCurrentValue(ref descriptions);
            // The whole table is re-read on each call. An unsupported or unreadable table gives an
            // empty list, so any index then throws.
            if (ulDeviceIndex >= (ulong)descriptions.Count)
            {
                throw new IndexOutOfRangeException();
            }
            pVal = descriptions[(int)ulDeviceIndex];
        }

        public void GetCurrentValue(ref List<EasyVoltageDeviceDescription> pEasyVoltageDeviceDescriptions)
        {
            pEasyVoltageDeviceDescriptions.Clear();
            if (false == m_headerParser.Supported)
            {
                return;
            }

            if (!RetrieveDataBuffer())
            {
                return;
            }

            using (BinaryReader reader = new BinaryReader(new MemoryStream(m_dataBuffer), Encoding.ASCII))
            {
                // A buffer that does not start with the signature yields an empty list rather than
                // an error.
                if (new string(reader.ReadChars(STR_EZVOLT_SIGNATURE.Length)) != STR_EZVOLT_SIGNATURE)
                {
                    return;
                }

                long position = 32;
                for (uint index = 0; index < m_headerParser.DeviceDescriptorCount; index++)
                {
                    // Seeking to each descriptor's start is needed because the reader may stop
                    // before a descriptor's end; the size field, not the bytes consumed, decides
                    // where the next descriptor begins.
                    reader.BaseStream.Position = position;
                    EasyVoltageDeviceDescription description = new EasyVoltageDeviceDescription();
                    // Offsets within a descriptor: token 0, attributes 8, default 16, current 20,
                    // size 24, reserved 28, range count 36, and ranges from 40 at 16 bytes each.
                    // SetCurrentValue relies on the same offsets 8, 20 and 24.
                    description.StringTokenId = reader.ReadUInt64();
                    ulong attributes = reader.ReadUInt64();
                    // The application id is the low byte of the 64-bit attribute word.
                    description.Attribute.ApplicationId = (byte)(attributes & 0xFF);
                    description.Attribute.bUnitStringAttached = (attributes & 0x00100000) != 0;
                    description.Attribute.bOptionStringAttached = (attributes & 0x00200000) != 0;
                    description.Attribute.bShowOnly = (attributes & 0x08000000) != 0;
                    description.DefaultValue = reader.ReadUInt32();
                    description.CurrentValue = reader.ReadUInt32();
                    uint size = reader.ReadUInt32();
                    reader.ReadBytes(8); // reserved
                    uint rangeCount = reader.ReadUInt32();
                    for (uint i = 0; i < rangeCount; i++)
                    {
                        EasyValueRange range = new EasyValueRange();
                        range.Precision = reader.ReadUInt32();
                        range.BaseValue = reader.ReadUInt32();
                        range.Increment = reader.ReadUInt32();
                        range.MaximumValue = reader.ReadUInt32();
                        description.ValueRanges.Add(range);
                    }
                    // A unit string, when present, precedes the option string in the table, so
                    // this reading order must be kept.
                    if (description.Attribute.bUnitStringAttached)
                    {
                        description.UnitString = RetrieveString(reader);
                    }
                    if (description.Attribute.bOptionStringAttached)
                    {
                        description.SpecialString = RetrieveString(reader);
                    }

                    pEasyVoltageDeviceDescriptions.Add(description);
                    // Example: a descriptor at offset 32 with size 88 puts the next one at 120.
                    position += size;
                }
            }
        }

        public void SetCurrentValue(ulong ulDeviceIndex, ulong newVal)
        {
            EasyCurrentValue value = new EasyCurrentValue();
            value.DeviceIndex = ulDeviceIndex;
            value.CurrentValue = newVal;
            SetCurrentValue(new List<EasyCurrentValue> { value });
        }

        /// <summary>
        /// Sets the Modified bit and the current value of each listed item in the table, then asks
        /// the firmware once to take them up.
        /// </summary>
        public void SetCurrentValue(List<EasyCurrentValue> oEasyCurrentValues)
        {
            // An empty list returns before any memory is mapped, so no SMI is sent.
            if (false == m_headerParser.Supported || 0 == oEasyCurrentValues.Count)
            {
                return;
            }

            ulong mappedLinearAddr = Interop.gbtlib.NativeYccMethods.MapMemEx(m_bufferPhysicalAddress, (ulong)m_headerParser.Length);
            if (0 == mappedLinearAddr)
            {
                return;
            }
            try
            {
                IntPtr table = new IntPtr((long)mappedLinearAddr);
                int position = 32;
                for (uint index = 0; index < m_headerParser.DeviceDescriptorCount; index++)
                {
                    // Every listed value is checked against every descriptor. Indices at or beyond
                    // the descriptor count never match and are skipped, and when an index appears
                    // twice the later value is the one left in memory.
                    foreach (EasyCurrentValue value in oEasyCurrentValues)
                    {
                        if (value.DeviceIndex == index)
                        {
                            Marshal.WriteInt64(table, position + 8, Marshal.ReadInt64(table, position + 8) | 0x00010000);
                            // Only the low 32 bits of the new value are written, matching the
                            // 32-bit current field the reader reads.
                            Marshal.WriteInt32(table, position + 20, (int)value.CurrentValue);
                        }
                    }
                    // The size read from memory advances to the next descriptor, the same way the
                    // reader does.
                    position += Marshal.ReadInt32(table, position + 24);
                }
            }
            finally
            {
                // Unmapping in finally releases the mapping even if a write throws.
                Interop.gbtlib.NativeYccMethods.UnMapMemEx(mappedLinearAddr);
            }

            // One SMI covers the whole batch and is sent after the memory is unmapped.
            UpdateAttribute(CMD_INDEX_EZVOLT, m_headerParser.SwSmiPort);
        }

        /// <summary>
        /// The title of an application id from the language file; its decimal text when the file
        /// has none, and empty when no file was loaded.
        /// </summary>
        public void GetTitle(ulong applicationID, out string pVal)
        {
            pVal = string.Empty;
            if (0 == m_deviceStrings.Count)
            {
                return;
            }
            foreach (DeviceString item in m_deviceStrings)
            {
                // The first matching entry wins if the file repeats an index.
                if ((ulong)item.Index == applicationID)
                {
                    pVal = item.Name;
                    return;
                }
            }
            // Example: id 150 with no matching entry yields "150".
            pVal = applicationID.ToString();
        }

        private static string RetrieveString(BinaryReader reader)
        {
            // The stored length counts its own four bytes, so a stored 12 means 8 text bytes. A
            // stored 4 or less reads no text and returns empty, and trailing zero padding is
            // trimmed.
            int length = reader.ReadInt32() - 4;
            return length > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(length)).TrimEnd('\0') : string.Empty;
        }
    }
}
