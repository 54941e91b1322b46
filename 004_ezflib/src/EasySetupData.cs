/*
 * Reads and writes EasySetup device descriptors held in a physical memory buffer; its address,
 * length and descriptor count come from an EasySetupHeader. A read maps that range, copies it into
 * m_dataBuffer and unmaps it, then parses the copy with a BinaryReader. The copy holds a 32-byte
 * header starting with the "$EZSETUP" signature, followed by variable-length device blocks that
 * are skipped using the size field each block carries at byte 24. A write maps the range
 * read-write, walks to the target block in place, overwrites its current value and sets its
 * modified bit, then calls UpdateAttribute with command index 101 and the header's SwSmiPort.
 * Device titles come from a per-language XML file that InitStringTable locates and the constructor
 * loads.
 */
namespace ezflib
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    using NativeUINT16 = System.UInt16;
    using NativeUINT32 = System.UInt32;
    using NativeUINT64 = System.UInt64;

    internal class EasySetupData : EasyDataBase
    {
        /// <summary>
        /// Command index passed to UpdateAttribute after each memory write that reports success.
        /// </summary>
        private const uint CMD_INDEX_EZSETUP = 101;
        private const string STR_EZSETUP_SIGNATURE = "$EZSETUP";
        /// <summary>
        /// Used only by the checksum reader; the descriptor parsers use the signature string's own
        /// length, which is also 8.
        /// </summary>
        private const int MAX_LEN_EZSETUP_SIGNATURE = 8; // do not include '\0'

        /// <summary>
        /// Middle part of the language file name; InitStringTable builds the full name around it.
        /// </summary>
        private const string STR_LANGUAGE_FILE_NAME = "EasySetup";

        /// <summary>
        /// Builds its own header rather than sharing the wrapper's. When that header reports no
        /// support, the buffer, physical address and string table are left untouched, and the read
        /// and write methods return early on their Supported checks.
        /// </summary>
        public EasySetupData()
        {
            m_headerParser = new EasySetupHeader();
            if (false == m_headerParser.Supported)
            {
                return;
            }
            
            // Snapshot buffer sized to the header's Length and reused by every read, so repeated
            // GetCurrentValue calls do not reallocate.
            m_dataBuffer = new byte[m_headerParser.Length];
            Array.Clear(m_dataBuffer, 0, m_dataBuffer.Length);
            
            m_bufferPhysicalAddress = m_headerParser.BufferPhysicalAddress;

            // Device strings are loaded only when InitStringTable found the language file.
            m_deviceStringTableSupported = InitStringTable();
            if (m_deviceStringTableSupported)
            {
                RetrieveDeviceStringCollectionFromXmlFile(LanguageFilePath, ref m_deviceStrings);
            }
            
        }

        /// <summary>
        /// Resets every field of the caller's description first, so an unsupported header or a
        /// failed mapping yields zeros, empty strings and no ranges instead of stale data. The
        /// caller must pass a description whose ValueRanges list exists, since it is cleared
        /// unconditionally.
        /// </summary>
        public virtual void GetCurrentValue(ulong ulDeviceIndex, ref EasySetupDeviceDescription pEasySetupDeviceDescription)
        {
            NativeUINT32 memoryAddr = 0;
            NativeUINT64 mappedLinearAddr = 0;


            pEasySetupDeviceDescription.StringTokenId = 0;
            pEasySetupDeviceDescription.DefaultValue = 0;
            pEasySetupDeviceDescription.CurrentValue = 0;
            pEasySetupDeviceDescription.DeviceSettingCount = 0;
            pEasySetupDeviceDescription.SpecialString = string.Empty;
            pEasySetupDeviceDescription.UnitString = string.Empty;
            pEasySetupDeviceDescription.Attribute.cApplicationId = 0;
            pEasySetupDeviceDescription.Attribute.cClassification = 0;
            pEasySetupDeviceDescription.Attribute.bModified = false;
            pEasySetupDeviceDescription.Attribute.bUnitStringAttached = false;
            pEasySetupDeviceDescription.Attribute.bSpecialStringAttached = false;
            pEasySetupDeviceDescription.Attribute.bAutoOption = false;
            pEasySetupDeviceDescription.Attribute.bSpecialIndexBase33MHZ = false;
            pEasySetupDeviceDescription.Attribute.bIndexBaseValue = false;
            pEasySetupDeviceDescription.Attribute.bNormalOptionExistence = false;
            pEasySetupDeviceDescription.Attribute.bExternalReferenceBit = false;

            // Clearing is needed because the parser appends ranges; without it, a reused
            // description would pile up ranges from earlier calls.
            pEasySetupDeviceDescription.ValueRanges.Clear();

            if (false == m_headerParser.Supported)
            {
                return;
            }
            // Checked here as IndexOutOfRangeException; the parser repeats the check with
            // ArgumentOutOfRangeException.
            if (ulDeviceIndex >= m_headerParser.DeviceDescriptorCount)
            {
                throw new IndexOutOfRangeException();
            }

            try
            {

                memoryAddr = m_bufferPhysicalAddress;
                // Map, copy and unmap run back to back, so parsing works on the managed snapshot
                // and not on live memory; a zero mapping returns the cleared description without
                // an exception.
                mappedLinearAddr = Interop.gbtlib.NativeYccMethods.MapMemEx(memoryAddr, (UInt64)m_headerParser.Length);
                if (0 == mappedLinearAddr)
                {
                    return;
                }

                MarshalCopyRawData(mappedLinearAddr, m_dataBuffer, m_headerParser.Length);

                Interop.gbtlib.NativeYccMethods.UnMapMemEx(mappedLinearAddr);

                RetrieveCurrentValueFromDataBuffer(ulDeviceIndex, m_headerParser.DeviceDescriptorCount, ref m_dataBuffer, ref pEasySetupDeviceDescription);

            }
            catch (Exception excp)
            {
               
                throw;
            }

        }

        /// <summary>
        /// Same snapshot steps as the single-device read, but parses every descriptor into the
        /// list. The list is emptied first, so an unsupported header or a failed mapping yields an
        /// empty list.
        /// </summary>
        public virtual void GetCurrentValue(ref List<EasySetupDeviceDescription> pEasySetupDeviceDescriptions)
        {
            NativeUINT32 memoryAddr = 0;
            NativeUINT64 mappedLinearAddr = 0;

            if (pEasySetupDeviceDescriptions.Count > 0)
            {
                pEasySetupDeviceDescriptions.Clear();
            }

            if (false == m_headerParser.Supported)
            {
                return;
            }

            try
            {
                memoryAddr = m_bufferPhysicalAddress;
                mappedLinearAddr = Interop.gbtlib.NativeYccMethods.MapMemEx(memoryAddr, (UInt64)m_headerParser.Length);
                if (0 == mappedLinearAddr)
                {
                    return;
                }

                MarshalCopyRawData(mappedLinearAddr, m_dataBuffer, m_headerParser.Length);

                Interop.gbtlib.NativeYccMethods.UnMapMemEx(mappedLinearAddr);

                RetrieveCurrentValueFromDataBuffer(m_headerParser.DeviceDescriptorCount, ref m_dataBuffer, ref pEasySetupDeviceDescriptions);
            }
            catch (Exception excp)
            {

                throw;
            }

        }
		
        /// <summary>
        /// Writes straight into mapped physical memory, not into m_dataBuffer, so a later
        /// GetCurrentValue sees the change through its fresh snapshot. UpdateAttribute runs only
        /// after the memory write reports success, and an unchanged value counts as success. A
        /// failed mapping skips UpdateAttribute without an exception.
        /// </summary>
        public virtual void SetCurrentValue(ulong ulDeviceIndex, ulong newVal)
        {
            bool bRetVal = false;

            NativeUINT32 memoryAddr = 0;

            if (false == m_headerParser.Supported)
            {
                return;
            }

            if (ulDeviceIndex >= m_headerParser.DeviceDescriptorCount)
            {
                throw new IndexOutOfRangeException();
            }

            try
            {
                memoryAddr = m_bufferPhysicalAddress;
				
                bRetVal = UpdateCurrentValueInPhysicalMemory(memoryAddr, ulDeviceIndex, m_headerParser.DeviceDescriptorCount, newVal);
                if (false == bRetVal)
                {
                    return;
                }

                bRetVal = UpdateAttribute(CMD_INDEX_EZSETUP, m_headerParser.SwSmiPort);
                if (false == bRetVal)
                {
                    return;
                }
            }
            catch (Exception excp)
            {
               
                throw;
            }
           

        }

        /// <summary>
        /// Batch form. An empty list returns before any mapping or UpdateAttribute call; otherwise
        /// the listed values are written in one pass over a single mapping, and UpdateAttribute is
        /// called once afterwards.
        /// </summary>
        public virtual void SetCurrentValue(List<EasyCurrentValue> oEasyCurrentValues)
        {
            bool bRetVal = false;

            NativeUINT32 memoryAddr = 0;

            if (false == m_headerParser.Supported)
            {
                return;
            }

            if (0 == oEasyCurrentValues.Count)
            {
                return;
            }

            try
            {
                memoryAddr = m_bufferPhysicalAddress;

                bRetVal = UpdateCurrentValueInPhysicalMemory(memoryAddr, m_headerParser.DeviceDescriptorCount, oEasyCurrentValues);
                if (false == bRetVal)
                {
                    return;
                }

                bRetVal = UpdateAttribute(CMD_INDEX_EZSETUP, m_headerParser.SwSmiPort);
                if (false == bRetVal)
                {
                    return;
                }
            }
            catch (Exception excp)
            {
                
                throw;
            }
        }

        /// <summary>
        /// Linear search of m_deviceStrings for an entry whose Index equals the ID; the first match
        /// wins. An empty table yields an empty string. A non-empty table with no match, or a match
        /// with an empty Name, yields the ID in decimal, so ID 42 gives "42".
        /// </summary>
        public virtual void GetTitle(ushort applicationID, out string pVal)
        {
            NativeUINT16 tempIndex = (NativeUINT16)applicationID;
            pVal = string.Empty;

            if (0 == m_deviceStrings.Count)
            {
                return;
            }

            try
            {
                foreach (DeviceString item in m_deviceStrings)
                {
                    if (tempIndex == item.Index)
                    {
                        pVal = item.Name;
                        break; // find the match
                    }
                }

                if (0 == pVal.Length)
                {
                    pVal = applicationID.ToString();
                }
            }
            catch (Exception excp)
            {
                
                throw;
            }
        }

        /// <summary>
        /// Builds the path from the current directory, then STR_LANGUAGE_FOLDER_NAME, then the
        /// registry language code. The file name is the architecture abbreviation, then
        /// "EasySetup", then the header Revision, then ".xml"; an abbreviation A with revision 3
        /// gives AEasySetup3.xml. LanguageFilePath is set and true returned only when that file
        /// exists.
        /// </summary>
        protected bool InitStringTable()
        {
            bool bRetVal = false;

            string stringPackageLanguageCode = string.Empty;
            string platformArchitectureAbbreviation = string.Empty;
            string stringPackageFileName = string.Empty;
            string stringPackageFolderPath = string.Empty;
            string stringPackageFilePath = string.Empty;

            try
            {
                RetrieveLanguageCodeFromRegistry(out stringPackageLanguageCode);
                RetrieveAbbreviationProcessorArchitecture(out platformArchitectureAbbreviation);

                // Directory.GetCurrentDirectory is the process's working directory, so the file is
                // looked up relative to where the program was started.
                stringPackageFolderPath = Path.Combine(Directory.GetCurrentDirectory(), STR_LANGUAGE_FOLDER_NAME, stringPackageLanguageCode);
                stringPackageFileName = string.Format("{0}{1}{2}.xml", platformArchitectureAbbreviation, STR_LANGUAGE_FILE_NAME, m_headerParser.Revision);

                stringPackageFilePath = Path.Combine(stringPackageFolderPath, stringPackageFileName);
                if (false == File.Exists(stringPackageFilePath))
                {
                    return bRetVal;
                }

                LanguageFilePath = stringPackageFilePath;
                bRetVal = true;
            }
            catch (Exception excp)
            {
                throw;
            }

            return bRetVal;
        }

        /// <summary>
        /// Copies one description into another field by field. Value ranges are appended as new
        /// EasyValueRange objects, so the destination keeps any ranges it already had. Returns true
        /// in every case.
        /// </summary>
        private bool AssignTo(ref EasySetupDeviceDescription pSrcVal, ref EasySetupDeviceDescription pDestVal)
        {
            bool bRetVal = false;

            pDestVal.Attribute.cApplicationId = pSrcVal.Attribute.cApplicationId;
            pDestVal.Attribute.cClassification = pSrcVal.Attribute.cClassification;
            pDestVal.Attribute.bModified = pSrcVal.Attribute.bModified;
            pDestVal.Attribute.bUnitStringAttached = pSrcVal.Attribute.bUnitStringAttached;
            pDestVal.Attribute.bSpecialStringAttached = pSrcVal.Attribute.bSpecialStringAttached;
            pDestVal.Attribute.bAutoOption = pSrcVal.Attribute.bAutoOption;
            pDestVal.Attribute.bSpecialIndexBase33MHZ = pSrcVal.Attribute.bSpecialIndexBase33MHZ;
            pDestVal.Attribute.bIndexBaseValue = pSrcVal.Attribute.bIndexBaseValue;
            pDestVal.Attribute.bNormalOptionExistence = pSrcVal.Attribute.bNormalOptionExistence;
            pDestVal.Attribute.bExternalReferenceBit = pSrcVal.Attribute.bExternalReferenceBit;

            pDestVal.StringTokenId = pSrcVal.StringTokenId;
            pDestVal.DefaultValue = pSrcVal.DefaultValue;
            pDestVal.CurrentValue = pSrcVal.CurrentValue;
            pDestVal.DeviceSettingCount = pSrcVal.DeviceSettingCount;
            pDestVal.UnitString = pSrcVal.UnitString;
            pDestVal.SpecialString = pSrcVal.SpecialString;

            EasyValueRange valueRange;
            foreach (EasyValueRange item in pSrcVal.ValueRanges)
            {
                valueRange = new EasyValueRange();
                valueRange.BaseValue = item.BaseValue;
                valueRange.Increment = item.Increment;
                valueRange.MaximumValue = item.MaximumValue;
                valueRange.Precision = item.Precision;
                pDestVal.ValueRanges.Add(valueRange);
            }

            bRetVal = true;

            return bRetVal;
        }

        /// <summary>
        /// Reads the 8 signature characters, skips 3 bytes, and returns the byte at offset 11
        /// through pVal. Returns false for an empty buffer, a buffer shorter than 32 bytes, or a
        /// wrong signature. Returns true with pVal 0 when the signature area holds only zero
        /// characters.
        /// </summary>
        private bool RetrieceChecksumFromDataBuffer(ref byte[] dataBuffer, out byte pVal)
        {
            bool bRetVal = false;
            byte thisByte = 0;
            pVal = 0;

            if (0 == dataBuffer.Length)
            {
                return bRetVal;
            }

            if (dataBuffer.Length < 32)
            {
                // 8 bytes signature + 24 bytes reserved(9 Byes reserved for smbiosTable, 15 bytes reserved for future table extension, 
                // 1 byte checksum, 3 bytes reserved)
                return bRetVal;
            }

            MemoryStream readStream = new MemoryStream(dataBuffer);
            BinaryReader pEasySetupReader = new BinaryReader(readStream);

            try
            {
                string str_EZSETUP_Signature = STR_EZSETUP_SIGNATURE;

                string thisString = string.Empty;
                // The one-element array holds the char '\0', so TrimEnd strips trailing zero
                // characters from the signature.
                char[] stringTrim = new char[1];
                thisString = new string(pEasySetupReader.ReadChars(MAX_LEN_EZSETUP_SIGNATURE));

                thisString = thisString.TrimEnd(stringTrim);
                if (0 == thisString.Length)
                {
                    // means that the value of dataBuffer is invalid
                    bRetVal = true;
                    return bRetVal;
                }

                if (0 != thisString.CompareTo(str_EZSETUP_Signature))
                {
                    // we don't expect this to happen, but a just in case
                    return bRetVal;
                }

                pEasySetupReader.ReadBytes(3);
                thisByte = pEasySetupReader.ReadByte();
                bRetVal = true;

            }
            catch (EndOfStreamException excp)
            {
                // A truncated buffer leaves bRetVal false; finally still hands back whatever byte
                // was read, which is 0 if none was.
                Console.WriteLine("{0} caught and ignored. Using default values.", excp.GetType().Name);
            }
            catch (IOException excp)
            {
                throw;
            }
            finally
            {
                pEasySetupReader.Close();
                readStream.Close();

                pVal = thisByte;
            }

            return bRetVal;
        }

        /// <summary>
        /// Finds one descriptor in the snapshot: it checks the signature, skips the 32-byte header,
        /// then hops over earlier blocks by their stored size until it reaches ulDeviceIndex. Block
        /// layout as read here: token ID (8 bytes), attribute word (8), default value (4), current
        /// value (4), block size (4), 8 reserved bytes, setting count (4), 16 bytes per value
        /// range, then an optional length-prefixed string. For index 2 it skips blocks 0 and 1 by
        /// their size fields and parses block 2.
        /// </summary>
        private void RetrieveCurrentValueFromDataBuffer(ulong ulDeviceIndex, ulong ulDeviceDescriptorCount, ref byte[] dataBuffer, ref EasySetupDeviceDescription pEasySetupDeviceDescription)
        {

            NativeUINT32 currentValue = 0;
            NativeUINT64 lengthValue = 0;
            NativeUINT16 classification;

            NativeUINT32 settingCount = 0;
            int countOfPrecisionBaseRanges = 0;

            NativeUINT32 l;

            EasySetupDeviceDescription oEasySetupDeviceDescription = pEasySetupDeviceDescription;

            // An empty snapshot or zero descriptors returns with the description as the caller
            // cleared it.
            if (0 == dataBuffer.Length)
            {
                return;
            }

            if (0 == ulDeviceDescriptorCount)
            {
                return;
            }

            if (ulDeviceIndex >= ulDeviceDescriptorCount)
            {
                throw new ArgumentOutOfRangeException();
            }

            MemoryStream readStream = new MemoryStream(dataBuffer);
            BinaryReader pEasySetupReader = new BinaryReader(readStream);

            try
            {
                string str_EZSETUP_Signature = STR_EZSETUP_SIGNATURE;

                string thisString = string.Empty;
                char[] stringTrim = new char[1];
                // The signature is read using its own length, 8 characters; a mismatch returns
                // with the description still cleared.
                thisString = new string(pEasySetupReader.ReadChars(STR_EZSETUP_SIGNATURE.Length));

                thisString = thisString.TrimEnd(stringTrim);
                if (0 != thisString.CompareTo(str_EZSETUP_Signature))
                {
                    // we don't expect this to happen, but a just in case
                    return;
                }

                // Skips the rest of the 32-byte header as raw bytes.
                pEasySetupReader.ReadBytes(32 - STR_EZSETUP_SIGNATURE.Length);
                
                for (l = 0; l < ulDeviceDescriptorCount; l++)
                {
                    // RetrieveSetupDeviceLength leaves the reader at the block start, so skipping
                    // blockLength bytes lands on the next block; the size is therefore counted
                    // from the start of the block.
                    if (l != ulDeviceIndex)
                    {
                        int blockLength = 0;
                        RetrieveSetupDeviceLength(ref pEasySetupReader, true, out blockLength);

                        // not the SetupDevice we interested
                        pEasySetupReader.ReadBytes(blockLength);
                                                                 
                    }
                    else
                    {
                        // Offsets 0 and 8 of the block hold the string token ID and the attribute
                        // word, both UInt64.
                        oEasySetupDeviceDescription.StringTokenId = pEasySetupReader.ReadUInt64();
                        lengthValue = pEasySetupReader.ReadUInt64();

                        // The attribute word packs the application ID in bits 0-7, the
                        // classification in bits 8-15 and flags from bit 16 up. For example,
                        // 0x00100207 gives ID 7, classification 2 and only the unit-string flag
                        // set.
                        oEasySetupDeviceDescription.Attribute.cApplicationId = (byte)(lengthValue & 0x00FF);
                        classification = (NativeUINT16)(lengthValue & 0xFF00);
                        oEasySetupDeviceDescription.Attribute.cClassification = (byte)(classification = (NativeUINT16)(classification >> 8));

                        // Each flag compares the masked word with a small constant. The masked
                        // value is either 0 or the flag bit itself, which is far larger, so each
                        // test is true exactly when its bit is set.
                        oEasySetupDeviceDescription.Attribute.bModified = ((lengthValue & 0x00010000) > 0x000010);
                        oEasySetupDeviceDescription.Attribute.bUnitStringAttached = ((lengthValue & 0x00100000) > 0x000014);
                        oEasySetupDeviceDescription.Attribute.bSpecialStringAttached = ((lengthValue & 0x00200000) > 0x000015);
                        oEasySetupDeviceDescription.Attribute.bAutoOption = ((lengthValue & 0x00400000) > 0x000016);
                        oEasySetupDeviceDescription.Attribute.bSpecialIndexBase33MHZ = ((lengthValue & 0x00800000) > 0x000017);
                        oEasySetupDeviceDescription.Attribute.bIndexBaseValue = ((lengthValue & 0x01000000) > 0x000018);
                        oEasySetupDeviceDescription.Attribute.bNormalOptionExistence = ((lengthValue & 0x02000000) > 0x000019);
                        oEasySetupDeviceDescription.Attribute.bExternalReferenceBit = ((lengthValue & 0x04000000) > 0x00001A);

                        oEasySetupDeviceDescription.DefaultValue = pEasySetupReader.ReadUInt32();
                        oEasySetupDeviceDescription.CurrentValue = pEasySetupReader.ReadUInt32();
                        // Offset 24 holds the block size that RetrieveSetupDeviceLength reads when
                        // skipping blocks.
                        currentValue = pEasySetupReader.ReadUInt32();
                        pEasySetupReader.ReadBytes(8); // reserved 8 bytes, burned as ecf
                        settingCount = pEasySetupReader.ReadUInt32();
                        oEasySetupDeviceDescription.DeviceSettingCount = settingCount;

                        // Each range is four UInt32 values in the order precision, base,
                        // increment, maximum; a count of 3 reads 48 bytes.
                        for (l = 0; l < settingCount; l++)
                        {
                            EasyValueRange valueRange = new EasyValueRange();
                            valueRange.Precision = pEasySetupReader.ReadUInt32();
                            valueRange.BaseValue = pEasySetupReader.ReadUInt32();
                            valueRange.Increment = pEasySetupReader.ReadUInt32();
                            valueRange.MaximumValue = pEasySetupReader.ReadUInt32();

                            oEasySetupDeviceDescription.ValueRanges.Add(valueRange);
                        }

                        oEasySetupDeviceDescription.UnitString = string.Empty;
                        oEasySetupDeviceDescription.SpecialString = string.Empty;

                        // At most one string is read. The unit-string flag takes priority, and the
                        // special string is read only when that flag is clear. The Int32 prefix is
                        // used directly as the byte count here, and a zero or negative count reads
                        // nothing more.
                        if (true == oEasySetupDeviceDescription.Attribute.bUnitStringAttached)
                        {
                            countOfPrecisionBaseRanges = pEasySetupReader.ReadInt32(); // this is a number not the offset
                            if (countOfPrecisionBaseRanges > 0)
                            {                                
                                byte[] fileBuffer = new byte[countOfPrecisionBaseRanges];
                                string dataOfUnitString = string.Empty;

                                fileBuffer = pEasySetupReader.ReadBytes(countOfPrecisionBaseRanges);
                                RetrieveUnitString(ref fileBuffer, ref dataOfUnitString);
                                oEasySetupDeviceDescription.SpecialString = dataOfUnitString;
                            }                            
                        }
                        else if (true == oEasySetupDeviceDescription.Attribute.bSpecialStringAttached)
                        {
                            countOfPrecisionBaseRanges = pEasySetupReader.ReadInt32(); // this is a number not the offset
                            if (countOfPrecisionBaseRanges > 0)
                            {                                
                                byte[] fileBuffer = new byte[countOfPrecisionBaseRanges];
                                string data = string.Empty;

                                fileBuffer = pEasySetupReader.ReadBytes(countOfPrecisionBaseRanges);
                                RetrieveSpecialString(ref fileBuffer, ref data);
                                oEasySetupDeviceDescription.UnitString = data;
                            }
                        }

                        break; // this could make the iteration end early if any valuable info could be extracted
                    }
                }

            }
           
            catch (EndOfStreamException excp)
            {
                // A block cut off by the end of the buffer ends parsing quietly; fields read
                // before the cut keep their values.
                Console.WriteLine("{0} caught and ignored. Using default values.", excp.GetType().Name);
            }
            catch (IOException excp)
            {
                throw;
            }
            finally
            {
                pEasySetupReader.Close();
                readStream.Close();
            }

        }

        /// <summary>
        /// Parses every descriptor, in order, into a new list entry. It records where each block
        /// starts, reads the fields, then jumps to that start plus the block size from offset 24.
        /// Because it does not rely on how far the field reads advanced, trailing bytes the parser
        /// does not read are stepped over. A buffer cut short keeps the entries already added.
        /// </summary>
        private void RetrieveCurrentValueFromDataBuffer(ulong ulDeviceDescriptorCount, ref byte[] dataBuffer, 
                                                        ref List<EasySetupDeviceDescription> pEasySetupDeviceDescriptions)
        {
            NativeUINT64 lengthValue = 0;
            NativeUINT16 classification;

            NativeUINT32 nSize = 0;
            NativeUINT32 settingCount = 0;
            int countOfPrecisionBaseRanges = 0;

            NativeUINT64 l;
            long currentStreamPos = 0;

            if (pEasySetupDeviceDescriptions.Count > 0)
            {
                pEasySetupDeviceDescriptions.Clear();
            }

            if (0 == dataBuffer.Length)
            {
                return;
            }

            if (0 == ulDeviceDescriptorCount)
            {
                return;
            }


            MemoryStream readStream = new MemoryStream(dataBuffer);
            BinaryReader pEasySetupReader = new BinaryReader(readStream);

            try
            {


                string str_EZSETUP_Signature = STR_EZSETUP_SIGNATURE;

                string thisString = string.Empty;
                char[] stringTrim = new char[1];
                thisString = new string(pEasySetupReader.ReadChars(STR_EZSETUP_SIGNATURE.Length));

                thisString = thisString.TrimEnd(stringTrim);
                if (0 != thisString.CompareTo(str_EZSETUP_Signature))
                {
                    // we don't expect this to happen, but a just in case
                    return;
                }

                pEasySetupReader.ReadBytes(32 - STR_EZSETUP_SIGNATURE.Length);

                // The l++, l-- pair leaves l unchanged; the counter advances only through the ++l
                // after each entry is added.
                for (l = 0; l < ulDeviceDescriptorCount; l++, l--)
                {
                    EasySetupDeviceDescription thisEasySetupDeviceDescription = new EasySetupDeviceDescription();
                    // Block start, saved so the jump to the next block can be measured from it.
                    currentStreamPos = pEasySetupReader.BaseStream.Position;
                    thisEasySetupDeviceDescription.StringTokenId = pEasySetupReader.ReadUInt64();
                    lengthValue = pEasySetupReader.ReadUInt64();

                    thisEasySetupDeviceDescription.Attribute.cApplicationId = (byte)(lengthValue & 0x00FF);
                    classification = (NativeUINT16)(lengthValue & 0xFF00);
                    thisEasySetupDeviceDescription.Attribute.cClassification = (byte)(classification = (NativeUINT16)(classification >> 8));

                    thisEasySetupDeviceDescription.Attribute.bModified = ((lengthValue & 0x00010000) > 0x000010);
                    thisEasySetupDeviceDescription.Attribute.bUnitStringAttached = ((lengthValue & 0x00100000) > 0x000014);
                    thisEasySetupDeviceDescription.Attribute.bSpecialStringAttached = ((lengthValue & 0x00200000) > 0x000015);
                    thisEasySetupDeviceDescription.Attribute.bAutoOption = ((lengthValue & 0x00400000) > 0x000016);
                    thisEasySetupDeviceDescription.Attribute.bSpecialIndexBase33MHZ = ((lengthValue & 0x00800000) > 0x000017);
                    thisEasySetupDeviceDescription.Attribute.bIndexBaseValue = ((lengthValue & 0x01000000) > 0x000018);
                    thisEasySetupDeviceDescription.Attribute.bNormalOptionExistence = ((lengthValue & 0x02000000) > 0x000019);
                    thisEasySetupDeviceDescription.Attribute.bExternalReferenceBit = ((lengthValue & 0x04000000) > 0x00001A);

                    thisEasySetupDeviceDescription.DefaultValue = pEasySetupReader.ReadUInt32();
                    thisEasySetupDeviceDescription.CurrentValue = pEasySetupReader.ReadUInt32();
                    // nSize is the block size at offset 24, used for the jump to the next block.
                    nSize = pEasySetupReader.ReadUInt32();
                    pEasySetupReader.ReadBytes(8); // reserved 8 bytes, burned as ecf
                    settingCount = pEasySetupReader.ReadUInt32();
                    thisEasySetupDeviceDescription.DeviceSettingCount = settingCount;

                    for (int k = 0; k < settingCount; k++)
                    {
                        EasyValueRange valueRange = new EasyValueRange();
                        valueRange.Precision = pEasySetupReader.ReadUInt32();
                        valueRange.BaseValue = pEasySetupReader.ReadUInt32();
                        valueRange.Increment = pEasySetupReader.ReadUInt32();
                        valueRange.MaximumValue = pEasySetupReader.ReadUInt32();

                        thisEasySetupDeviceDescription.ValueRanges.Add(valueRange);
                    }

                    thisEasySetupDeviceDescription.UnitString = string.Empty;
                    thisEasySetupDeviceDescription.SpecialString = string.Empty;

                    if (true == thisEasySetupDeviceDescription.Attribute.bUnitStringAttached)
                    {
                        countOfPrecisionBaseRanges = pEasySetupReader.ReadInt32(); // this is a number not the offset
                        if (countOfPrecisionBaseRanges > 0)
                        {
                            // Here 4 is subtracted from the stored count before reading, so a
                            // stored count of 20 reads 16 bytes of text.
                            countOfPrecisionBaseRanges -= 4;
                            byte[] fileBuffer = new byte[countOfPrecisionBaseRanges];
                            string dataOfUnitString = string.Empty;

                            fileBuffer = pEasySetupReader.ReadBytes(countOfPrecisionBaseRanges);
                            RetrieveUnitString(ref fileBuffer, ref dataOfUnitString);
                            thisEasySetupDeviceDescription.SpecialString = dataOfUnitString;
                        }
                    }
                    else if (true == thisEasySetupDeviceDescription.Attribute.bSpecialStringAttached)
                    {
                        countOfPrecisionBaseRanges = pEasySetupReader.ReadInt32(); // this is a number not the offset
                        if (countOfPrecisionBaseRanges > 0)
                        {
                            countOfPrecisionBaseRanges -= 4;
                            byte[] fileBuffer = new byte[countOfPrecisionBaseRanges];
                            string data = string.Empty;

                            fileBuffer = pEasySetupReader.ReadBytes(countOfPrecisionBaseRanges);
                            RetrieveSpecialString(ref fileBuffer, ref data);
                            thisEasySetupDeviceDescription.UnitString = data;
                        }
                    }

                    // The entry is added before the jump, so a later truncated block cannot take
                    // it out of the list.
                    pEasySetupDeviceDescriptions.Add(thisEasySetupDeviceDescription);


                    // No jump follows the last block; with 3 descriptors, only blocks 0 and 1
                    // reposition the stream.
                    if ((++l) < ulDeviceDescriptorCount)
                    {
                        pEasySetupReader.BaseStream.Position = currentStreamPos;
                        pEasySetupReader.BaseStream.Position += nSize;
                    }


                }

            }

            catch (EndOfStreamException excp)
            {
                Console.WriteLine("{0} caught and ignored. Using default values.", excp.GetType().Name);
            }
            catch (IOException excp)
            {
                throw;
            }
            finally
            {
                pEasySetupReader.Close();
                readStream.Close();
            }
        }

        /// <summary>
        /// Peeks at a block's size field without moving the reader. With bSkipToSetupDeviceLength
        /// true, the reader must be at the block start and the Int32 at offset 24 is read; with
        /// false, it must already sit at offset 24. Either way, finally restores the starting
        /// position, and the false case then steps back 24 bytes, so the reader ends at the block
        /// start. On a truncated buffer blockLength stays 0.
        /// </summary>
        private void RetrieveSetupDeviceLength(ref BinaryReader pBinaryReader, bool bSkipToSetupDeviceLength, out int blockLength)
        {
            long currentStreamPos = 0;
            blockLength = 0;

            currentStreamPos = pBinaryReader.BaseStream.Position;
            try
            {
                if (true == bSkipToSetupDeviceLength)
                {
                    pBinaryReader.ReadBytes(24);
                }

                blockLength = pBinaryReader.ReadInt32() ;

                
            }

            catch (EndOfStreamException excp)
            {
                Console.WriteLine("{0} caught and ignored. Using default values.", excp.GetType().Name);
            }
            catch (IOException excp)
            {
                throw;
            }
            finally
            {
                pBinaryReader.BaseStream.Position = currentStreamPos;
                if (false == bSkipToSetupDeviceLength)
                {
                    pBinaryReader.BaseStream.Position -= 24;
                } 
            }
        }

        /// <summary>
        /// Decodes the bytes as ASCII and drops trailing zero characters; the text is returned
        /// through pVal.
        /// </summary>
        private bool RetrieveUnitString(ref byte[] stringBuffer, ref string pVal)
        {
            bool bRetVal = false;

            // For example, the bytes for "cm" followed by two zero bytes give "cm".
            pVal = Encoding.ASCII.GetString(stringBuffer).TrimEnd('\0');

            return bRetVal;
        }

        /// <summary>
        /// Parses a sequence of records into "value=text," pairs. Each record is an Int32 value,
        /// then characters up to two consecutive zero characters, one more byte, and a two-byte
        /// line break. Records 1 "Auto" and 2 "Manual" give "1=Auto,2=Manual,". A single zero
        /// character inside the text is dropped. The loop ends only at the end of the buffer, and
        /// that EndOfStreamException is what sets the result true and publishes the string.
        /// </summary>
        private bool RetrieveSpecialString(ref byte[] stringBuffer, ref string pVal)
        {
            bool bRetVal = false;
            
            int offset = 0;
            string oldStr = string.Empty;
            string newStr = string.Empty;
            string valueString = string.Empty;
            string retString = string.Empty;
            char oldChar;
            bool bOneZeroFound = false;

            pVal = string.Empty;

            MemoryStream readStream = new MemoryStream(stringBuffer);
            BinaryReader pBinaryReader = new BinaryReader(readStream);

            try
            {
                while (true)
                {
                    // Each record starts with its Int32 value, which becomes the number printed
                    // before the equals sign.
                    offset = pBinaryReader.ReadInt32();
                    while (true)
                    {
                        oldChar = pBinaryReader.ReadChar();
                        if (oldChar > 0) // not empty
                        {
                            newStr += oldChar;
                            bOneZeroFound = false;
                        }
                        else
                        {
                            if (bOneZeroFound)
                            {
                                // twice zero found, mean value has read out completed
                                pBinaryReader.ReadByte(); // read another zero, not be used
                                break;
                            }
                            else
                            {
                                bOneZeroFound = true;
                            }
                        }
                    }

                    oldStr = newStr;
                    valueString = String.Format("{0}={1},", offset, oldStr);
                    retString += valueString;

                    pBinaryReader.ReadBytes(2); // skip one 0xD and one 0xA
                    
                    newStr = string.Empty;
                    valueString = string.Empty;
                    oldStr = string.Empty;
                    bOneZeroFound = false;
                }
            }
            catch (EndOfStreamException excp)
            {
                Console.WriteLine("{0} caught and ignored. Using default values.", excp.GetType().Name);
                // Reaching the end of the buffer is the normal way out of the record loop, so it
                // counts as success.
                bRetVal = true;
            }
            catch (IOException excp)
            {
                throw;
            }
            finally
            {
                pBinaryReader.Close();
                readStream.Close();
                if (true == bRetVal)
                {
                    pVal = retString;
                }
            }

            return bRetVal;
        }
        
        /// <summary>
        /// Writes one device's current value directly into mapped physical memory. It skips the
        /// 32-byte header and hops over earlier blocks by their size field. In the target block it
        /// records where the attribute word (offset 8) and current value (offset 20) sit. If the
        /// stored value already equals the new one, nothing is written and true is returned.
        /// Otherwise the attribute word gains bit 0x00010000, the bit read back as bModified, and
        /// the current value is overwritten. The cast to int keeps only the low 32 bits of newVal
        /// in an unchecked context.
        /// </summary>
        private unsafe bool UpdateCurrentValueInPhysicalMemory(uint physicalMemoryAddress, ulong ulDeviceIndex, ulong ulDeviceDescriptorCount, ulong newVal)
        {
            bool bRetVal = false;

            long lengthValue = 0;
            long lengthValueNew = 0;

            int oldCurrentValue = 0;
            int newCurrentValue = 0;

            long currentPosOfLengthValue = 0;
            long currentPosOfCurrentValue = 0;

            NativeUINT64 mappedLinearAddrLocalCopy = 0;

            mappedLinearAddrLocalCopy = Interop.gbtlib.NativeYccMethods.MapMemEx(physicalMemoryAddress, (UInt64)m_headerParser.Length);
            if (0 == mappedLinearAddrLocalCopy)
            {
                return bRetVal;
            }

            byte* pMemory = (byte*)mappedLinearAddrLocalCopy;

            // Length and capacity both equal the header's Length, matching the mapped size;
            // ReadWrite access is what lets the later Write calls change the mapped memory.
            UnmanagedMemoryStream unsafeReadStream = new UnmanagedMemoryStream(pMemory, m_headerParser.Length, m_headerParser.Length, FileAccess.ReadWrite);
            BinaryReader pEasySetupReader = new BinaryReader(unsafeReadStream);

            try
            {
                newCurrentValue = (int)newVal;

                pEasySetupReader.ReadBytes(32); // for context signature

                for (NativeUINT64 l = 0; l < ulDeviceDescriptorCount; l++)
                {
                    if (l != ulDeviceIndex)
                    {
                        int blockLength = 0;
                        RetrieveSetupDeviceLength(ref pEasySetupReader, true, out blockLength);

                        // not the SetupDevice we interested
                        pEasySetupReader.ReadBytes(blockLength);

                    }
                    else
                    {
                        pEasySetupReader.ReadInt64(); // skip
                        currentPosOfLengthValue = pEasySetupReader.BaseStream.Position;
                        lengthValue = pEasySetupReader.ReadInt64();

                        // For example, an attribute word of 0x00100207 becomes 0x00110207.
                        lengthValueNew = lengthValue | 0x00010000;

                        pEasySetupReader.ReadInt32(); // skip
                        currentPosOfCurrentValue = pEasySetupReader.BaseStream.Position;
                        oldCurrentValue = pEasySetupReader.ReadInt32();

                        // Returning here skips both writes, so the modified bit is not set for an
                        // unchanged value.
                        if (oldCurrentValue == newCurrentValue)
                        {
                            bRetVal = true;
                            break;
                        }
                        
                        // The full 8-byte attribute word is written back, so the IDs and other
                        // flags keep their values and only the modified bit can change.
                        byte[] newLengthValueBuffer = BitConverter.GetBytes(lengthValueNew);
                        byte[] newCurrentValueBuffer = BitConverter.GetBytes(newCurrentValue);


                        // Each write first seeks back to its recorded field, since reading the
                        // current value moved the stream past it.
                        pEasySetupReader.BaseStream.Position = currentPosOfLengthValue;
                        pEasySetupReader.BaseStream.Write(newLengthValueBuffer, 0, 8);

                        pEasySetupReader.BaseStream.Position = currentPosOfCurrentValue;
                        pEasySetupReader.BaseStream.Write(newCurrentValueBuffer, 0, 4);

                        bRetVal = true;
                        break;
                    }
                }

            }

            catch (Exception excp)
            {
                
                throw;
            }

            finally
            {
                pEasySetupReader.Close();
                unsafeReadStream.Close();
                // Unmapping in finally releases the mapping even when the walk throws.
                if (mappedLinearAddrLocalCopy > 0)
                {
                    Interop.gbtlib.NativeYccMethods.UnMapMemEx(mappedLinearAddrLocalCopy);
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Batch form of the in-place write, over one mapping. The list is consumed in order while
        /// the blocks are walked forward once, so an entry is matched only if entries are sorted by
        /// ascending DeviceIndex. With entries 3 then 1, block 3 is written and entry 1 matches no
        /// later block. A repeated index matches only its first entry.
        /// </summary>
        private unsafe bool UpdateCurrentValueInPhysicalMemory(uint physicalMemoryAddress, ulong ulDeviceDescriptorCount, List<EasyCurrentValue> oEasyCurrentValues)
        {
            bool bRetVal = false;

            long lengthValue = 0;
            long lengthValueNew = 0;

            int oldCurrentValue = 0;
            int newCurrentValue = 0;

            long currentPosOfLengthValue = 0;
            long currentPosOfCurrentValue = 0;

            NativeUINT64 mappedLinearAddrLocalCopy = 0;

            int index = 0;
            EasyCurrentValue oEasyCurrentValue;

            mappedLinearAddrLocalCopy = Interop.gbtlib.NativeYccMethods.MapMemEx(physicalMemoryAddress, (UInt64)m_headerParser.Length);
            if (0 == mappedLinearAddrLocalCopy)
            {
                return bRetVal;
            }

            byte* pMemory = (byte*)mappedLinearAddrLocalCopy;

            UnmanagedMemoryStream unsafeReadStream = new UnmanagedMemoryStream(pMemory, m_headerParser.Length, m_headerParser.Length, FileAccess.ReadWrite);
            BinaryReader pEasySetupReader = new BinaryReader(unsafeReadStream);

            try
            {
                pEasySetupReader.ReadBytes(32); // for context signature

                for (NativeUINT64 l = 0; l < ulDeviceDescriptorCount; l++)
                {                 
                    // Once every entry has been handled, the walk stops early and later blocks are
                    // not visited.
                    if (index >= oEasyCurrentValues.Count)
                    {
                        break;
                    }

                    oEasyCurrentValue = oEasyCurrentValues[index];

                    // The range check runs per entry as it becomes current, so entries written
                    // before an out-of-range one stay written when it throws.
                    if (oEasyCurrentValue.DeviceIndex >= ulDeviceDescriptorCount)
                    {
                        throw new IndexOutOfRangeException();
                    }

                    if (l != oEasyCurrentValue.DeviceIndex)
                    {
                        int blockLength = 0;
                        RetrieveSetupDeviceLength(ref pEasySetupReader, true, out blockLength);

                        // not the SetupDevice we interested
                        pEasySetupReader.ReadBytes(blockLength);

                    }
                    else
                    {
                        // As in the single write, the value is cast to int and stored as 4 bytes.
                        newCurrentValue = (int)oEasyCurrentValue.CurrentValue;

                        pEasySetupReader.ReadInt64(); // skip
                        currentPosOfLengthValue = pEasySetupReader.BaseStream.Position;
                        lengthValue = pEasySetupReader.ReadInt64();

                        lengthValueNew = lengthValue | 0x00010000;

                        pEasySetupReader.ReadInt32(); // skip
                        currentPosOfCurrentValue = pEasySetupReader.BaseStream.Position;
                        oldCurrentValue = pEasySetupReader.ReadInt32();

                        // Even an unchanged entry must finish its block. The reader sits at offset
                        // 24, so the size is peeked with false, which rewinds to the block start
                        // before the whole block is skipped.
                        if (oldCurrentValue == newCurrentValue)
                        {
                            // no need to update value, just move to next value
                            int blockLength = 0;
                            RetrieveSetupDeviceLength(ref pEasySetupReader, false, out blockLength);
                            pEasySetupReader.ReadBytes(blockLength);

                            // Advancing index before continue moves on to the next entry, while
                            // the for loop moves l to the next block.
                            index++;
                            continue;
                        }

                        byte[] newLengthValueBuffer = BitConverter.GetBytes(lengthValueNew);
                        byte[] newCurrentValueBuffer = BitConverter.GetBytes(newCurrentValue);

                        pEasySetupReader.BaseStream.Position = currentPosOfLengthValue;
                        pEasySetupReader.BaseStream.Write(newLengthValueBuffer, 0, 8);

                        pEasySetupReader.BaseStream.Position = currentPosOfCurrentValue;
                        pEasySetupReader.BaseStream.Write(newCurrentValueBuffer, 0, 4);
                        {
                            int blockLength = 0;
                            // After the two writes the position is back at offset 24, so the same
                            // rewind-and-skip reaches the next block.
                            RetrieveSetupDeviceLength(ref pEasySetupReader, false, out blockLength);
                            pEasySetupReader.ReadBytes(blockLength);
                        }
                        index++;
                    }
                }


                bRetVal = true;
              
            }

            catch (Exception excp)
            {
                throw;
            }

            finally
            {
                pEasySetupReader.Close();
                unsafeReadStream.Close();
                if (mappedLinearAddrLocalCopy > 0)
                {
                    Interop.gbtlib.NativeYccMethods.UnMapMemEx(mappedLinearAddrLocalCopy);
                }
            }

            return bRetVal;
        }
    }
}
