/*
 * Reads live EasyHealth values from the firmware buffer described by an EasyHealthHeader, and maps
 * application ids to display names from a per-language XML table. Each value request maps the
 * buffer and sets a refresh bit in every hardware-monitor descriptor. It then calls
 * UpdateAttribute with the command index and port, copies the buffer into m_dataBuffer and parses
 * the copy. The buffer is a 32-byte header followed by DeviceDescriptorCount descriptors of 32
 * bytes each. Each descriptor holds a 64-bit word with name and UUID, a 32-bit attribute word, and
 * then resolution, default, current, warning and critical values as 32-bit integers. Title lookups
 * recheck the registry language on every call and reload the table when it has changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using Interop.gbtlib;

namespace ezflib {
	class EasyHealthData : EasyDataBase {
		/// <summary>
		/// Function index handed to UpdateAttribute; equal to the one EasyHealthHeader uses for its
		/// SMI queries.
		/// </summary>
		const UInt32 CMD_INDEX_EZHEALTH = 99;
		/// <summary>
		/// Expected signature at the start of the copied buffer; parsing stops early when it
		/// differs.
		/// </summary>
		const string STR_EZHEALTH_SIGNATURE = "$HEALTH$";
		const int MAX_LEN_EZHEALTH_SIGNATURE = 8;
		/// <summary>
		/// Middle part of the language file name, between the architecture abbreviation and the
		/// header revision.
		/// </summary>
		const string STR_LANGUAGE_FILE_NAME = "EasyHealth";
		#region Constructor
		///////////////////////////////////////////////////////////////////////////////
		//
		//	Constructor
		//
		///////////////////////////////////////////////////////////////////////////////
		public EasyHealthData() {
			// The header constructor does all of the SMI work. When it fails, Supported is false,
			// no buffer is allocated here and the value getters return without reading.
			m_headerParser = new EasyHealthHeader();
			if (m_headerParser.Supported) {
				// The buffer is sized once from the header length, and every later copy fills
				// exactly that many bytes.
				m_dataBuffer = new Byte[m_headerParser.Length];
				Array.Clear(m_dataBuffer, 0, m_dataBuffer.Length);
				m_bufferPhysicalAddress = m_headerParser.BufferPhysicalAddress;

				// The title table stays empty when no XML file exists for the current language,
				// architecture and revision, and GetTitle gives the numeric id. Values can still be read.
				m_deviceStringTableSupported = InitStringTablePath();
				if (m_deviceStringTableSupported) {
					RetrieveDeviceStringCollectionFromXmlFile(LanguageFilePath, ref m_deviceStrings);
				}
			}
		}
		#endregion
		#region Function - Public
		///////////////////////////////////////////////////////////////////////////////////
		//
		//	GetCurrentValue()
		//
		///////////////////////////////////////////////////////////////////////////////////
		public virtual void GetCurrentValue(UInt64 ulDeviceIndex, ref EasyHealthDeviceDescription pEasyHealthDeviceDescription) {
			// Fills one description for the descriptor at ulDeviceIndex, hardware monitor or not.
			// The output is zeroed first, so an unsupported device or a failed mapping returns
			// zeros.
			UInt32 mapMemPhysicalAddress = 0;
			UInt64 mapmemPhysicalAddress = 0;

			pEasyHealthDeviceDescription.DeviceName = 0;
			pEasyHealthDeviceDescription.DeviceUUID = 0;
			pEasyHealthDeviceDescription.DefaultValue = 0;
			pEasyHealthDeviceDescription.CurrentValue = 0;
			pEasyHealthDeviceDescription.Resolution = 0;
			pEasyHealthDeviceDescription.ThresholdWarningValue = 0;
			pEasyHealthDeviceDescription.ThresholdCriticalValue = 0;
			pEasyHealthDeviceDescription.Attribute.ApplicationId = 0;
			pEasyHealthDeviceDescription.Attribute.Classification = 0;

			// 확장 기능을 사용할 수 없겠군...ㅡㅡ;
			if (m_headerParser.Supported == false) {
				return;
			}

			//////////////////////////////////////
			// Input Arguments Validation Check //
			//////////////////////////////////////
			if (ulDeviceIndex >= m_headerParser.DeviceDescriptorCount) {
				// Valid indexes run from 0 to DeviceDescriptorCount - 1.
				throw new IndexOutOfRangeException();
			}

			try {
				////////////////////////////////////////////
				// Retrieve Data Buffer by using ezsHeader//
				////////////////////////////////////////////
				// 값을 요청하려면 해당 값이 업데이트 되도록 해야 함(그래야 SMI Handler가 해당 Buffer에 대한 준비를 함)
				mapMemPhysicalAddress = m_bufferPhysicalAddress;
				mapmemPhysicalAddress = NativeYccMethods.MapMemEx(mapMemPhysicalAddress, (UInt64)m_headerParser.Length);

				// A failed mapping returns with the zeroed output, and there is nothing to unmap.
				if (mapmemPhysicalAddress == 0) return;

				// update the refresh bit to notify the smi handler for updating requested value
				EnableRefreshBitInPhysicalMemory(mapmemPhysicalAddress, m_headerParser.DeviceDescriptorCount);
				// Refresh bits are written before UpdateAttribute runs and the copy is taken after
				// it, so the copy holds the values prepared for this request.
				UpdateAttribute(CMD_INDEX_EZHEALTH, m_headerParser.SwSmiPort);
				// fill the data buffer with the requested data list
				MarshalCopyRawData(mapmemPhysicalAddress, m_dataBuffer, m_headerParser.Length);
				////////////////////////////////////////////
				// resolve 'ulDeviceIndex' based request //
				////////////////////////////////////////////
				RetrieveCurrentValueFromDataBuffer(ulDeviceIndex, m_headerParser.DeviceDescriptorCount, ref m_dataBuffer, ref pEasyHealthDeviceDescription);
			} catch (Exception e) {
				throw;
			} finally {
				// must be called after MapMemEx()
				if (mapmemPhysicalAddress > 0) {
					NativeYccMethods.UnMapMemEx(mapmemPhysicalAddress);
				}
			}
		}//GetCurrentValue
		///////////////////////////////////////////////////////////////////////////////////
		//
		//	GetCurrentValue()
		//
		///////////////////////////////////////////////////////////////////////////////////
		public virtual void GetCurrentValue(ref List<EasyHealthDeviceDescription> pEasyHealthDeviceDescriptions) {
			// Rebuilds the list from scratch. Only descriptors whose first word has a zero top
			// byte (hardware monitors) are added, so the list can be shorter than
			// DeviceDescriptorCount.
			UInt32 mapMemPhysicalAddress = 0;
			UInt64 mapmemPhysicalAddress = 0;
			if (pEasyHealthDeviceDescriptions.Count > 0) {
				pEasyHealthDeviceDescriptions.Clear();
			}

			// 확장 기능을 사용할 수 없겠군...ㅡㅡ;
			if (m_headerParser.Supported == false) {
				return;
			}

			// With no descriptors nothing is mapped and the list stays empty.
			if (m_headerParser.DeviceDescriptorCount == 0) {
				return;
			}
			try {
				////////////////////////////////////////////
				// Retrieve Data Buffer by using ezsHeader//
				////////////////////////////////////////////
				// 값을 요청 하려면 해당 값이 업데이트 되도록 해야 함(그래야 SMI Handler가 해당 Buffer에 대한 준비를 함)
				mapMemPhysicalAddress = m_bufferPhysicalAddress;
				mapmemPhysicalAddress = NativeYccMethods.MapMemEx(mapMemPhysicalAddress, (UInt64)m_headerParser.Length);

				if (mapmemPhysicalAddress == 0) return;

				// update the refresh bit to notify the smi handler for updating requested value
				EnableRefreshBitInPhysicalMemory(mapmemPhysicalAddress, m_headerParser.DeviceDescriptorCount);
				UpdateAttribute(CMD_INDEX_EZHEALTH, m_headerParser.SwSmiPort);

				// fill the data buffer with the requested data list
				MarshalCopyRawData(mapmemPhysicalAddress, m_dataBuffer, m_headerParser.Length);
				////////////////////////////////////////////
				// resolve 'ulDeviceIndex' based request //
				////////////////////////////////////////////
				RetrieveCurrentValueFromDataBuffer((UInt64)m_headerParser.DeviceDescriptorCount, ref m_dataBuffer, ref pEasyHealthDeviceDescriptions);
			} catch (Exception e) {
				throw;
			} finally {
				// must be called after MapMemEx()
				if (mapmemPhysicalAddress > 0) {
					NativeYccMethods.UnMapMemEx(mapmemPhysicalAddress);
				}
			}
		}//GetCurrentValue
		///////////////////////////////////////////////////////////////////////////////////
		//
		//	GetTitle()
		//
		///////////////////////////////////////////////////////////////////////////////////
		public virtual void GetTitle(UInt16 applicationID, out String pVal) {
			// Returns the name of the table entry whose Index equals applicationID. When no entry
			// matches it returns the id in decimal, so 7 gives "7".
			int targetIndex = (int)applicationID;

			string languageCode = string.Empty;

			pVal = string.Empty;

			try {
				RetrieveLanguageCodeFromRegistry(out languageCode);
				// If the new language has no file, ReInitStringTablePath fails and the previous
				// table and cached code stay in place, so the check repeats on the next call.
				if (languageCode != AabbreviationLanguageCode) {
					m_deviceStringTableSupported = ReInitStringTablePath(languageCode);
					if (m_deviceStringTableSupported) {
						RetrieveDeviceStringCollectionFromXmlFile(LanguageFilePath, ref m_deviceStrings);
					}
				}

				// Linear search in which the first matching entry wins if indexes repeat.
				foreach (DeviceString string1 in m_deviceStrings) {
					if (targetIndex == string1.Index) {
						pVal = string1.Name;
						break;
					}
				}

				if (pVal.Length == 0) {
					pVal = applicationID.ToString();
				}
			} catch (Exception e) {
				throw;
			}
		}//GetTitle
		#endregion
		#region Function - Protected
		///////////////////////////////////////////////////////////////////////////////
		//
		//	EnableRefreshBitInPhysicalMemory()
		//
		///////////////////////////////////////////////////////////////////////////////
		unsafe protected bool EnableRefreshBitInPhysicalMemory(UInt64 mapmemPhysicalAddress, UInt64 ulDeviceDescriptorCount) {
			// Walks the mapped buffer in 32-byte descriptors after the 32-byte header. For each
			// descriptor whose byte 7 is zero it sets bit 0 of byte 10, which is bit 16 of the
			// attribute word, and it writes straight into physical memory.
			bool bSuccessful = false;

			Byte* lpCurrentPointer = null;
			try {
				lpCurrentPointer = (Byte*)mapmemPhysicalAddress;

				//////////////////////////////////////////////////////////////
				// Move the pointer to the position of device attribute info//
				//////////////////////////////////////////////////////////////
				lpCurrentPointer += 32;

				for (UInt64 ii = 0; ii < ulDeviceDescriptorCount; ii++) {

					lpCurrentPointer += 8 - 1 - 1;// reserved bits
					lpCurrentPointer++;
					// Byte 7 is the top byte of the little-endian first word, the same byte the
					// parsers test to recognise hardware monitors.
					if (*lpCurrentPointer == 0x00) {
						// Goes back to offset 6, adds 2 + 2 to reach offset 10 where the flag is
						// set, then adds 2 + 20 to land on offset 32, the next descriptor.
						lpCurrentPointer--;
						lpCurrentPointer += 2;

						lpCurrentPointer += 2;
						*lpCurrentPointer |= (Byte)0x01;
						lpCurrentPointer += 2;

						lpCurrentPointer += 16 + 4;
					} else {
						// Otherwise goes back to offset 6 and skips 26 to offset 32, keeping the
						// same 32-byte stride.
						lpCurrentPointer--;
						lpCurrentPointer += 24 + 2;
					}
				}

				bSuccessful = true;
			} catch (Exception e) {
				throw;
			}
			return bSuccessful;
		}//EnableRefreshBitInPhysicalMemory
		///////////////////////////////////////////////////////////////////////////////
		//
		//	InitStringTablePath()
		//
		///////////////////////////////////////////////////////////////////////////////
		protected bool InitStringTablePath() {
			// Builds the path from the working directory, the language folder, the language code
			// and then the architecture abbreviation, "EasyHealth", the revision and ".xml". It
			// records the code and path only if the file exists. The revision is the raw header
			// byte in decimal, so 0x12 gives EasyHealth18.xml.
			bool bSuccessful = false;
			string strLanguageCode = string.Empty;
			string strProcessorArchitecture = string.Empty;
			string strFileName = string.Empty;
			string strDirectoryName = string.Empty;
			string strPath = string.Empty;

			try {
				RetrieveLanguageCodeFromRegistry(out strLanguageCode);
				RetrieveAbbreviationProcessorArchitecture(out strProcessorArchitecture);

				// Resolved against the process working directory from
				// Directory.GetCurrentDirectory.
				strDirectoryName = Path.Combine(Directory.GetCurrentDirectory(), STR_LANGUAGE_FOLDER_NAME, strLanguageCode);
				strFileName = string.Format("{0}{1}{2}.xml", strProcessorArchitecture, STR_LANGUAGE_FILE_NAME, m_headerParser.Revision);
				strPath = Path.Combine(strDirectoryName, strFileName);

				if (File.Exists(strPath) == false) {
					return bSuccessful;
				}

				AabbreviationLanguageCode = strLanguageCode;
				LanguageFilePath = strPath;

				bSuccessful = true;
			} catch (Exception e) {
				throw;
			}
			return bSuccessful;
		}//InitStringTablePath
		///////////////////////////////////////////////////////////////////////////////
		//
		//	ReInitStringTablePath()
		//
		///////////////////////////////////////////////////////////////////////////////
		protected bool ReInitStringTablePath(string languageCode) {
			// An empty code falls back to the registry. A code equal to the cached one returns
			// true without touching the path or the table.
			bool bSuccessful = false;
			string strLanguageCode = string.Empty;
			string strProcessorArchitecture = string.Empty;
			string strFileName = string.Empty;
			string strDirectoryName = string.Empty;
			string strPath = string.Empty;

			try {
				strLanguageCode = languageCode;
				if (strLanguageCode.Length == 0) {
					RetrieveLanguageCodeFromRegistry(out strLanguageCode);
				}
				if (strLanguageCode == AabbreviationLanguageCode) {
					bSuccessful = true;
					return bSuccessful;
				}

				RetrieveAbbreviationProcessorArchitecture(out strProcessorArchitecture);

				strDirectoryName = Path.Combine(Directory.GetCurrentDirectory(), STR_LANGUAGE_FOLDER_NAME, strLanguageCode);
				strFileName = string.Format("{0}{1}{2}.xml", strProcessorArchitecture, STR_LANGUAGE_FILE_NAME, m_headerParser.Revision);
				strPath = Path.Combine(strDirectoryName, strFileName);

				if (File.Exists(strPath) == false) {
					return bSuccessful;
				}

				AabbreviationLanguageCode = strLanguageCode;
				LanguageFilePath = strPath;
				// Old strings are cleared only after the new file is confirmed to exist, so a
				// missing file keeps the previous table usable.
				m_deviceStrings.Clear();

				bSuccessful = true;
			} catch (Exception e) {
				throw;
			}
			return bSuccessful;
		}//ReInitStringTablePath
		#endregion
		#region Function - Private
		///////////////////////////////////////////////////////////////////////////////
		//
		//	AssignTo()
		//
		///////////////////////////////////////////////////////////////////////////////
		bool AssignTo(ref EasyHealthDeviceDescription pSrcVal, ref EasyHealthDeviceDescription pDestVal) {
			// Copies every description field from source to destination and always returns true.
			bool bSuccessful = false;

			pDestVal.Attribute.ApplicationId = pSrcVal.Attribute.ApplicationId;
			pDestVal.Attribute.Classification = pSrcVal.Attribute.Classification;
			pDestVal.bHardwareMonitor = pSrcVal.bHardwareMonitor;
			pDestVal.DeviceName = pSrcVal.DeviceName;
			pDestVal.DeviceUUID = pSrcVal.DeviceUUID;
			pDestVal.Resolution = pSrcVal.Resolution;

			pDestVal.DefaultValue = pSrcVal.DefaultValue;
			pDestVal.CurrentValue = pSrcVal.CurrentValue;
			pDestVal.ThresholdWarningValue = pSrcVal.ThresholdWarningValue;
			pDestVal.ThresholdCriticalValue = pSrcVal.ThresholdCriticalValue;

			bSuccessful = true;
			return bSuccessful;
		}//AssignTo
		///////////////////////////////////////////////////////////////////////////////
		//
		//	RetrieceChecksumFromDataBuffer()
		//
		///////////////////////////////////////////////////////////////////////////////
		bool RetrieceChecksumFromDataBuffer(ref Byte[] dataBuffer, out Byte pVal) {
			// Reads the checksum byte at offset 11: signature at 0 to 7, then three skipped bytes
			// (length and revision), then the checksum.
			bool bSuccessful = false;
			Byte checksum = 0;

			pVal = 0;
			// Buffers shorter than the 32-byte header are rejected.
			if (dataBuffer.Length == 0) return bSuccessful;
			if (dataBuffer.Length < 32) return bSuccessful; // EZH_HEADER 의 길이는 32 byte..

			MemoryStream stream = new MemoryStream(dataBuffer);
			BinaryReader reader = new BinaryReader(stream);
			try {
				const string SIGNATURE = ezflib.EasyHealthData.STR_EZHEALTH_SIGNATURE;
				string signature = string.Empty;
				signature = new string(reader.ReadChars(ezflib.EasyHealthData.MAX_LEN_EZHEALTH_SIGNATURE)).TrimEnd('\0');
				// A signature of all NUL bytes trims to empty and is accepted with pVal 0; any
				// other mismatch fails.
				if (signature.Length == 0) {
					bSuccessful = true;
					return bSuccessful;
				}
				if (signature.CompareTo(SIGNATURE) != 0) {
					return bSuccessful;
				}

				reader.ReadBytes(3);
				checksum = reader.ReadByte();

				bSuccessful = true;
				pVal = checksum;
			} catch (EndOfStreamException e) {
				Console.WriteLine(string.Format("{0} caught and ignored. Using default values.", e.GetType().Name));
			} catch (IOException e) {
				throw;
			} finally {
				reader.Close();
				stream.Close();
			}
			return bSuccessful;
		}//RetreiveChecksumFromDataBuffer
		///////////////////////////////////////////////////////////////////////////////
		//
		//	RetrieveCurrentValueFromDataBuffer()
		//
		///////////////////////////////////////////////////////////////////////////////
		void RetrieveCurrentValueFromDataBuffer(UInt64 ulDeviceIndex, UInt64 ulDeviceDescriptorCount, ref Byte[] dataBuffer, ref EasyHealthDeviceDescription pEasyHealthDeviceDescription) {
			// Parses only the descriptor at ulDeviceIndex. After the header it skips 32 bytes per
			// earlier descriptor, so index 2 starts at 32 + 2 * 32 = 96.
			if (dataBuffer.Length == 0) return;
			if (ulDeviceDescriptorCount == 0) return;
			if (ulDeviceIndex >= ulDeviceDescriptorCount) {
				throw new ArgumentOutOfRangeException();
			}

			MemoryStream stream = new MemoryStream(dataBuffer);
			BinaryReader reader = new BinaryReader(stream);
			try {
				const string SIGNATURE = ezflib.EasyHealthData.STR_EZHEALTH_SIGNATURE;
				string signature = string.Empty;

				signature = new string(reader.ReadChars(ezflib.EasyHealthData.MAX_LEN_EZHEALTH_SIGNATURE)).TrimEnd('\0');
				if (signature.CompareTo(SIGNATURE) != 0) {
					return;
				}
				// Skips the 24 header bytes that follow the signature.
				reader.ReadBytes(32 - ezflib.EasyHealthData.MAX_LEN_EZHEALTH_SIGNATURE);// 사실...이짓을 한 번 하긴 해야 하는 데 말이지?...	음하하하...ㅡㅡ;

				UInt64 deviceInfo1 = 0;
				UInt32 deviceInfo2 = 0;
				for (UInt64 ii = 0; ii < ulDeviceDescriptorCount; ii++) {

					if (ii != ulDeviceIndex) {
						int blockLength = 0;

						RetrieveSetupDeviceLength(ref reader, out blockLength);
						reader.ReadBytes(blockLength);
					} else {
						deviceInfo1 = (UInt64)reader.ReadUInt64();

						pEasyHealthDeviceDescription = new EasyHealthDeviceDescription();
						// The low 48 bits are the name and the top 16 are the UUID. For
						// 0x0012000000000005 the name is 5 and the UUID 0x0012, and its zero top
						// byte marks a hardware monitor.
						pEasyHealthDeviceDescription.DeviceName = (UInt64)(deviceInfo1 & 0x0000FFFFFFFFFFFF);
						pEasyHealthDeviceDescription.DeviceUUID = (UInt16)((deviceInfo1 >> 48) & 0x000000000000FFFF);
						// Masking and then shifting by 48 leaves only the top byte, in bits 8 to
						// 15, so the test is true exactly when byte 7 is zero.
						if ((deviceInfo1 & 0xFF00000000000000) >> 48 == 0x0000) {
							/// Hardware Monitor
							pEasyHealthDeviceDescription.bHardwareMonitor = true;
						} else {
							/// Smart EZ Function
							pEasyHealthDeviceDescription.bHardwareMonitor = false;
						}

						deviceInfo2 = (UInt32)reader.ReadUInt32();
						// The application id is in bits 0 to 7 and the classification in bits 8 to
						// 15; higher bits, including the refresh flag at bit 16, are not copied.
						pEasyHealthDeviceDescription.Attribute.ApplicationId = (byte)(deviceInfo2 & 0x000000FF);
						pEasyHealthDeviceDescription.Attribute.Classification = (byte)((deviceInfo2 >> 8) & 0x000000FF);
						pEasyHealthDeviceDescription.Resolution = (UInt32)reader.ReadUInt32();

						pEasyHealthDeviceDescription.DefaultValue = (UInt32)reader.ReadUInt32();
						pEasyHealthDeviceDescription.CurrentValue = (UInt32)reader.ReadUInt32();
						pEasyHealthDeviceDescription.ThresholdWarningValue = (UInt32)reader.ReadUInt32();
						pEasyHealthDeviceDescription.ThresholdCriticalValue = (UInt32)reader.ReadUInt32();
						break;
					}
				}
			} catch (EndOfStreamException e) {
				// A truncated buffer leaves the fields read so far and defaults for the rest.
				Console.WriteLine(string.Format("{0} caught and ignored. Using default values.", e.GetType().Name));
			} catch (IOException e) {
				throw;
			} finally {
				reader.Close();
				stream.Close();
			}
		}//RetrieveCurrentValueFromDataBuffer
		///////////////////////////////////////////////////////////////////////////////
		//
		//	RetrieveCurrentValueFromDataBuffer()
		//
		///////////////////////////////////////////////////////////////////////////////
		void RetrieveCurrentValueFromDataBuffer(UInt64 ulDeviceDescriptorCount, ref Byte[] dataBuffer, ref List<EasyHealthDeviceDescription> pEasyHealthDeviceDescriptions) {
			// Every descriptor is read in full so the reader stays on the 32-byte stride, even for
			// entries that are then dropped.
			if (pEasyHealthDeviceDescriptions.Count > 0) {
				pEasyHealthDeviceDescriptions.Clear();
			}
			if (ulDeviceDescriptorCount == 0) return;
			if (dataBuffer.Length == 0) return;

			MemoryStream stream = new MemoryStream(dataBuffer);
			BinaryReader reader = new BinaryReader(stream);
			try {
				const string SIGNATURE = ezflib.EasyHealthData.STR_EZHEALTH_SIGNATURE;
				string signature = string.Empty;

				signature = new string(reader.ReadChars(ezflib.EasyHealthData.MAX_LEN_EZHEALTH_SIGNATURE)).TrimEnd('\0');
				if (signature.CompareTo(SIGNATURE) != 0) {
					return;
				}
				reader.ReadBytes(32 - ezflib.EasyHealthData.MAX_LEN_EZHEALTH_SIGNATURE);	// 사실...이짓을 한 번 하긴 해야 하는 데 말이지?...	음하하하...ㅡㅡ;

				UInt64 deviceInfo1 = 0;
				UInt32 deviceInfo2 = 0;
				for (UInt64 ii = 0; ii < ulDeviceDescriptorCount; ii++) {

					EasyHealthDeviceDescription newItem = new EasyHealthDeviceDescription();

					deviceInfo1 = (UInt64)reader.ReadUInt64();

					newItem = new EasyHealthDeviceDescription();
					newItem.DeviceName = (UInt64)(deviceInfo1 & 0x0000FFFFFFFFFFFF);
					newItem.DeviceUUID = (UInt16)((deviceInfo1 >> 48) & 0x000000000000FFFF);
					if ((deviceInfo1 & 0xFF00000000000000) >> 48 == 0x0000) {
						/// Hardware Monitor
						newItem.bHardwareMonitor = true;
					} else {
						/// Smart EZ Function
						newItem.bHardwareMonitor = false;
					}

					deviceInfo2 = (UInt32)reader.ReadUInt32();
					newItem.Attribute.ApplicationId = (byte)(deviceInfo2 & 0x000000FF);
					newItem.Attribute.Classification = (byte)((deviceInfo2 >> 8) & 0x000000FF);

					newItem.Resolution = (UInt32)reader.ReadUInt32();
					newItem.DefaultValue = (UInt32)reader.ReadUInt32();
					newItem.CurrentValue = (UInt32)reader.ReadUInt32();
					newItem.ThresholdWarningValue = (UInt32)reader.ReadUInt32();
					newItem.ThresholdCriticalValue = (UInt32)reader.ReadUInt32();

					// Only descriptors with a zero top byte are added; the rest are read and
					// discarded.
					deviceInfo1 &= 0xFF00000000000000;
					if (deviceInfo1 == 0) {
						pEasyHealthDeviceDescriptions.Add(newItem);
					}
				}
			} catch (EndOfStreamException e) {
				// With a truncated buffer, the entries completed before the end stay in the list.
				Console.WriteLine(string.Format("{0} caught and ignored. Using default values.", e.GetType().Name));
			} catch (IOException e) {
				throw;
			} finally {
				reader.Close();
				stream.Close();
			}
		}//RetrieveCurrentValueFromDataBuffer
		///////////////////////////////////////////////////////////////////////////////
		//
		//	RetrieveSetupDeviceLength()
		//
		///////////////////////////////////////////////////////////////////////////////
		void RetrieveSetupDeviceLength(ref BinaryReader pBinaryReader, out int blockLength) {
			// Always yields the fixed descriptor size of 32 bytes (8 plus six 4-byte fields); the
			// reader is not consulted.
			blockLength = 0;

			const int DEVICE_LENGTH = 8 + 4 + 4 + 4 + 4 + 4 + 4;
			try {
				blockLength = DEVICE_LENGTH;
			} catch (EndOfStreamException e) {
				Console.WriteLine(string.Format("{0} caught and ignored. Using default values.", e.GetType().Name));
			} catch (IOException e) {
				throw;
			}
		}//RetrieveSetupDeviceLength
		#endregion
	}//class EasyHealthData
}//namespace ezflib
