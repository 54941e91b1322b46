/*
 * Locates the software SMI port by scanning a mapped flash window for a "$BDR" block. It then asks
 * the SMI handler whether a numbered function is supported and where that function's buffer lives,
 * and finally maps the 32-byte header at that physical address and parses it. Subclasses fill the
 * protected fields in that order: port, support flag, buffer address, header. RetrieceAttribute
 * and RetrieveHeaderInfo return false while m_supported is false. The results are exposed through
 * read-only properties and through GetVersion, which splits the revision byte into two nibbles.
 * Physical memory is reached only through NativeYccMethods.MapMemEx and UnMapMemEx, and the
 * handler only through SMICmd.
 */
using System;

using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;

using Interop.gbtlib;
namespace ezflib {
	#region Contant
	/// <summary>
	/// Major and minor version, filled by GetVersion from the high and low nibbles of the header
	/// revision byte.
	/// </summary>
	struct EASY_FUNCTION_VERSION {
		public int majorVersion;
		public int minorVersion;
	}
	/// <summary>
	/// Parsed form of the 32-byte header that RetrieveHeaderInfo reads: an 8-character signature at
	/// offset 0, a 16-bit length at 8, the revision at 10, the checksum at 11 and a 16-bit
	/// descriptor count at 16.
	/// </summary>
	struct EASY_FUNCTION_HEADER {
		public string signature;
		public Int32 bufferLength;
		public Byte checksum;
		public Byte revision;
		public UInt32 deviceDescriptorCount;
	}
	#endregion
	class EasyFunctionHeader {
		/// <summary>
		/// Number of bytes mapped and parsed as the header; in EasyHealthData the per-device
		/// descriptors start right after these 32 bytes.
		/// </summary>
		const int MAX_LEN_EASY_FUNCTION_HEADER = 32;
		/// <summary>
		/// Marker searched for in the flash window by RetrieveSmiPort; the port value sits at a
		/// fixed offset after it.
		/// </summary>
		const string STR_BDR_SIGNATURE = "$BDR";
		const int MAX_LEN_EASY_FUNCTION_SIGNATURE = 8;
		#region Parameter - Protected
		/// <summary>
		/// Software SMI port. Zero means unknown, and every SMI and header method returns false
		/// when given 0.
		/// </summary>
		protected Int32 m_smiPort = 0;
		/// <summary>
		/// Set by RetrieveSupportStatus or copied from the SMI data file by a subclass;
		/// RetrieceAttribute and RetrieveHeaderInfo do nothing while it is false.
		/// </summary>
		protected Boolean m_supported = false;
		/// <summary>
		/// Filled by RetrieveHeaderInfo; keeps the zeroed constructor values when any step fails.
		/// </summary>
		protected EASY_FUNCTION_HEADER m_ezsHeader;

		/// <summary>
		/// Physical address of the function buffer, obtained from RetrieceAttribute or the SMI data
		/// file; the second RetrieveHeaderInfo overload maps this field directly.
		/// </summary>
		protected UInt32 m_bufferPhysicalAddress = 0;
		/// <summary>
		/// Subclasses test its FileExists to choose between reading the port and address from the
		/// file or querying the firmware.
		/// </summary>
		protected SmiDataFile m_smiDataParser = new SmiDataFile();
		/// <summary>
		/// 63-byte copy of the block found by RetrieveSmiPort: 4 signature bytes, 57 bytes, then
		/// the 2-byte port.
		/// </summary>
		protected Byte[] m_bdrBlock;
		#endregion
		#region Constructor
		///////////////////////////////////////////////////////////////////////////////
		//
		//	Construtor
		//
		///////////////////////////////////////////////////////////////////////////////
		public EasyFunctionHeader() {
			// Everything starts at zero or empty, so the properties read 0 until a subclass
			// constructor completes the retrieval chain.
			m_smiPort = 0;
			m_supported = false;
			m_bufferPhysicalAddress = 0;
			m_ezsHeader.signature = string.Empty;
			m_ezsHeader.bufferLength = 0;
			m_ezsHeader.checksum = 0;
			m_ezsHeader.revision = 0;
			m_ezsHeader.deviceDescriptorCount = 0;
		}//constructor
		#endregion
		#region Property - Public
		///////////////////////////////////////////////////////////////////////////////
		//
		//	Supported
		//
		///////////////////////////////////////////////////////////////////////////////		
		public Boolean Supported {
			get {
				return m_supported;
			}
		}//Supported
		///////////////////////////////////////////////////////////////////////////////
		//
		//	SwSmiPort
		//
		///////////////////////////////////////////////////////////////////////////////		
		public Int32 SwSmiPort {
			get {
				return m_smiPort;
			}
		}//SwSmiPort
		///////////////////////////////////////////////////////////////////////////////
		//
		//	Signature
		//
		///////////////////////////////////////////////////////////////////////////////		
		public string Signature {
			get {
				return m_ezsHeader.signature;
			}
		}
		///////////////////////////////////////////////////////////////////////////////
		//
		//	Length
		//
		///////////////////////////////////////////////////////////////////////////////		
		public Int32 Length {
			get {
				return m_ezsHeader.bufferLength;
			}
		}
		///////////////////////////////////////////////////////////////////////////////
		//
		//	Revision
		//
		///////////////////////////////////////////////////////////////////////////////		
		public Int32 Revision {
			get {
				return m_ezsHeader.revision;
			}
		}
		///////////////////////////////////////////////////////////////////////////////
		//
		//	Checksum
		//
		///////////////////////////////////////////////////////////////////////////////		
		public Int32 Checksum {
			get {
				return m_ezsHeader.checksum;
			}
		}
		///////////////////////////////////////////////////////////////////////////////
		//
		//	DeviceDescriptorCount
		//
		///////////////////////////////////////////////////////////////////////////////		
		public UInt32 DeviceDescriptorCount {
			get {
				return m_ezsHeader.deviceDescriptorCount;
			}
		}
		///////////////////////////////////////////////////////////////////////////////
		//
		//	BufferPhysicalAddress
		//
		///////////////////////////////////////////////////////////////////////////////		
		public UInt32 BufferPhysicalAddress {
			get {
				return m_bufferPhysicalAddress;
			}
		}
		
		#endregion
		#region Function - Public
		///////////////////////////////////////////////////////////////////////////////
		//
		//	GetVersion()
		//
		///////////////////////////////////////////////////////////////////////////////
		public void GetVersion(out EASY_FUNCTION_VERSION pVal) {
			/// init pVal
			pVal.majorVersion = 0;
			pVal.minorVersion = 0;

			// Throws NotSupportedException when unsupported; pVal has already been zeroed at that
			// point.
			if (m_supported == false) {
				throw new NotSupportedException();
			}
			
			// The revision byte packs major in the high nibble and minor in the low one: for 0x23,
			// major is 0x23 >> 4 = 2 and minor is 0x23 & 0x0F = 3.
			int temp = m_ezsHeader.revision;
			pVal.majorVersion = temp >>= 0x04;

			temp = m_ezsHeader.revision;
			pVal.minorVersion = temp &= 0x0f;
		}//GetVersion
		#endregion
		#region Function - Protected
		///////////////////////////////////////////////////////////////////////////////
		//
		//	RetrieveSupportStatus()
		//
		///////////////////////////////////////////////////////////////////////////////
		protected bool RetrieveSupportStatus(UInt32 functionIndex, int smiPort, out bool pVal) {
			// The return value only says whether the SMI call went through; the support answer
			// itself is placed in pVal.
			bool bSuccessful = false;

			UInt32 nCmdIndex = 0;
			UInt32 ebx = 0;
			UInt32 ecx = 0;
			UInt32 edx = 0;
			UInt32 esi = 0;
			UInt32 edi = 0;
			UInt32 ebp = 0;

			/// init pVal!!!
			pVal = false;

			// invalid smi port
			if (smiPort == 0) return bSuccessful;

			try {

				// The support command is 0xB000 plus the function index; for index 99 that is
				// 0xB063.
				nCmdIndex = 0xB000 + functionIndex;
				esi = ebp = edi = edx = ecx = 0;
				// The port travels in the fourth SMICmd argument; RetrieceAttribute puts it in the
				// same position under the name edx.
				ebx = (UInt32)smiPort; // SW SMI Value Port: Default Value is 0x9E.
				if (NativeYccMethods.SMICmd(ref nCmdIndex, ref ecx, ref edx, ref ebx, ref esi, ref edi, ref ebp) == false) {
					return bSuccessful;
				}

				// A command register of 0 after the call means supported. Any other value means
				// unsupported, yet the call still counts as successful.
				pVal = (nCmdIndex == 0) ? true : false;
				bSuccessful = true;
			} catch (Exception exception) {
				// Logs the message and rethrows, so callers receive the original exception.
				Console.WriteLine(exception.Message);
				throw;
			}

			return bSuccessful;
		}//RetrieveSupportStatus
		///////////////////////////////////////////////////////////////////////////////
		//
		//	RetrieceAttribute()
		//
		///////////////////////////////////////////////////////////////////////////////
		protected bool RetrieceAttribute(UInt32 functionIndex, int smiPort, out UInt32 bufferPhysicalAddress) {
			// Asks the handler for the buffer address. It succeeds only when the port is set, the
			// function is supported, the call goes through and a non-zero address comes back.
			bool bSuccessful = false;

			UInt32 nCmdIndex = 0;
			UInt32 ebx = 0;
			UInt32 ecx = 0;
			UInt32 edx = 0;
			UInt32 esi = 0;
			UInt32 edi = 0;
			UInt32 ebp = 0;

			bufferPhysicalAddress= 0;

			// invalid smi port
			if (smiPort == 0) return bSuccessful;

			if (!m_supported) return bSuccessful;

			try {
				// The attribute query is 0x100 above the support query: for index 99 that is
				// 0xB163.
				nCmdIndex = 0xB000 + 0x0100 + functionIndex;
				esi = ebp = edi = edx = ecx = ebx = 0;
				edx = (UInt32)smiPort;// SW SMI Value Port: Default Value is 0x9E.
				// Argument order differs from RetrieveSupportStatus: ebx goes second and is where
				// the returned address is read, while the port in edx again goes fourth.
				if (NativeYccMethods.SMICmd(ref nCmdIndex, ref ebx, ref ecx, ref edx, ref esi, ref edi, ref ebp) == false) {
					return bSuccessful;
				}

				// A zero address means no buffer was published, and it is treated as failure.
				if (ebx == 0x00) {
					return bSuccessful;
				}

				bufferPhysicalAddress = ebx;
				bSuccessful = true;

			} catch (Exception exception) {
				Console.WriteLine(exception.Message);
				throw;
			}

			return bSuccessful;
		}//RetrieceAttribute
		///////////////////////////////////////////////////////////////////////////////
		//
		//	RetrieveHeaderInfo()
		//
		///////////////////////////////////////////////////////////////////////////////
		protected bool RetrieveHeaderInfo(UInt32 functionIndex, int smiPort, UInt32 bufferPhysicalAddress, string signature, out EASY_FUNCTION_HEADER ezsHeader) {
			// Maps only the 32 header bytes, copies them to a managed array and unmaps before
			// parsing, so the mapping is held just for the copy.
			bool bSuccessful = false;

			UInt32 mapMemPhysicalAddress = 0;
			UInt64 mapmemPhysicalAddress = 0;

			ezsHeader.signature = string.Empty;
			ezsHeader.bufferLength = 0;
			ezsHeader.checksum = 0;
			ezsHeader.revision = 0;
			ezsHeader.deviceDescriptorCount = 0;

			// invalid smi port
			if (smiPort == 0) return bSuccessful;

			// invalid buffer physical address 
			if (bufferPhysicalAddress == 0) return bSuccessful;

			// RetrieveSupportStatus must have set m_supported before this call can succeed.
			if (!m_supported) return bSuccessful;

			Byte[] buf;
			try {
				mapMemPhysicalAddress = bufferPhysicalAddress;
				mapmemPhysicalAddress = NativeYccMethods.MapMemEx(mapMemPhysicalAddress, MAX_LEN_EASY_FUNCTION_HEADER);
				// A zero mapping means MapMemEx failed, and nothing needs unmapping then.
				if (mapmemPhysicalAddress == 0) return bSuccessful;

				buf = new Byte[MAX_LEN_EASY_FUNCTION_HEADER];
				MarshalCopyRawData(mapmemPhysicalAddress, buf, MAX_LEN_EASY_FUNCTION_HEADER);
				NativeYccMethods.UnMapMemEx(mapmemPhysicalAddress);
			} catch (Exception exception) {
				throw;
			}

			MemoryStream stream = new MemoryStream(buf);
			BinaryReader reader = new BinaryReader(stream);
			try {
				string SIGNATURE = signature;
				string signatureChar = string.Empty;
				// Reads 8 characters and trims trailing NULs, so a shorter signature padded with
				// NUL still matches; on a mismatch ezsHeader keeps its zeroed values.
				signatureChar = new string(reader.ReadChars(MAX_LEN_EASY_FUNCTION_SIGNATURE)).TrimEnd('\0');
				if (signatureChar.CompareTo(SIGNATURE) != 0) {
					return bSuccessful;
				}

				// bufferLength == EZH_HEADER + EZH_PARAM * deviceCount
				ezsHeader.signature = signatureChar;
				// After the signature come the 16-bit length at offset 8, the revision at 10, the
				// checksum at 11, four reserved bytes at 12 to 15 and the 16-bit descriptor count
				// at 16.
				ezsHeader.bufferLength = (Int32)reader.ReadInt16();
				ezsHeader.revision = reader.ReadByte();
				ezsHeader.checksum = reader.ReadByte();
				reader.ReadBytes(6 - 2);// reserved bits
				ezsHeader.deviceDescriptorCount = (UInt32)reader.ReadUInt16();

				bSuccessful = true;
			} catch (EndOfStreamException e) {

			} catch (IOException e) {
				throw;
			} finally {
				// Reader and stream are closed on every path, including the early return for a
				// wrong signature.
				reader.Close();
				stream.Close();
			}

			return bSuccessful;
		}//RetrieveHeaderInfo
		///////////////////////////////////////////////////////////////////////////////
		//
		//	RetrieveHeaderInfo()
		//
		///////////////////////////////////////////////////////////////////////////////
		protected bool RetrieveHeaderInfo(UInt32 functionIndex, int smiPort, string signature, UInt32 bufferPhysicalAddress, out EASY_FUNCTION_HEADER ezsHeader) {
			// Parses the same way as the overload above, but maps the address held in
			// m_bufferPhysicalAddress, so that field must be set first. This overload is selected
			// by its argument order, with the signature before the address.
			bool bSuccessful = false;

			UInt32 mapMemPhysicalAddress = 0;
			UInt64 mapmemPhysicalAddress = 0;

			ezsHeader.signature = string.Empty;
			ezsHeader.bufferLength = 0;
			ezsHeader.checksum = 0;
			ezsHeader.revision = 0;
			ezsHeader.deviceDescriptorCount = 0;

			// invalid smi port
			if (smiPort == 0) return bSuccessful;

			if (!m_supported) return bSuccessful;

			Byte[] buf;
			try {
				mapMemPhysicalAddress = m_bufferPhysicalAddress;
				mapmemPhysicalAddress = NativeYccMethods.MapMemEx(mapMemPhysicalAddress, MAX_LEN_EASY_FUNCTION_HEADER);
				if (mapmemPhysicalAddress == 0) return bSuccessful;

				buf = new Byte[MAX_LEN_EASY_FUNCTION_HEADER];
				MarshalCopyRawData(mapmemPhysicalAddress, buf, MAX_LEN_EASY_FUNCTION_HEADER);
				NativeYccMethods.UnMapMemEx(mapmemPhysicalAddress);
			} catch (Exception exception) {
				throw;
			}

			MemoryStream stream = new MemoryStream(buf);
			BinaryReader reader = new BinaryReader(stream);
			try {
				string SIGNATURE = signature;
				string signatureChar = string.Empty;
				signatureChar = new string(reader.ReadChars(MAX_LEN_EASY_FUNCTION_SIGNATURE)).TrimEnd('\0');
				if (signatureChar.CompareTo(SIGNATURE) != 0) {
					return bSuccessful;
				}
				
				// EZH_HEADER + EZH_PARAM * deviceCount
				ezsHeader.signature = signatureChar;
				ezsHeader.bufferLength = (Int32)reader.ReadInt16();
				ezsHeader.revision = reader.ReadByte();
				ezsHeader.checksum = reader.ReadByte();
				reader.ReadBytes(6 - 2 );// reserved bits
				ezsHeader.deviceDescriptorCount = (UInt32)reader.ReadUInt16();

				bSuccessful = true;
			} catch (EndOfStreamException e) {
			
			} catch (IOException e) {
				throw;
			} finally {
				reader.Close();
				stream.Close();
			}

			return bSuccessful;
		}//RetrieveHeaderInfo
		
		///////////////////////////////////////////////////////////////////////////////
		//
		//	RetrieveSmiPort()
		//
		///////////////////////////////////////////////////////////////////////////////
		unsafe protected bool RetrieveSmiPort(ref Int32 pVal) {
			// Finds the software SMI port by scanning the mapped flash window for "$BDR" and
			// reading the little-endian 16-bit value 57 bytes past the end of the signature.
			bool bSuccessful = false;
			Byte* lpPointer = null;
			Int64 flashPhysicalAddress = 0;
			Int32 searchLength = 0;
			string dSignature = string.Empty;
			string signature = string.Empty;
			Byte* ptrPointer = null;
			Int64 first = 0;
			Int64 second = 0;
			bool bFound = false;
			UInt64 mapmemPhysicalAddress = 0;

			// init pVal
			pVal = 0;

			flashPhysicalAddress = 0;
			// The flash base comes from RetrieveFlashPhysicalAddress; without it no search is
			// attempted.
			bSuccessful = RetrieveFlashPhysicalAddress(out flashPhysicalAddress);
			if (!bSuccessful) return bSuccessful;

			
			try {
				// Maps 0xFFFFF bytes from the flash base, the same length that bounds the search
				// loop.
				mapmemPhysicalAddress = NativeYccMethods.MapMemEx(flashPhysicalAddress, 0XFFFFF);

				if (mapmemPhysicalAddress == 0) return bSuccessful;

				lpPointer = (Byte*)mapmemPhysicalAddress;
				searchLength = 0xFFFFF;
				dSignature = STR_BDR_SIGNATURE;

				// Scans byte by byte, and only a '$' starts the four-character compare.
				for (int ii = 0; ii < searchLength; ii++) {

					ptrPointer = lpPointer;
					ptrPointer += ii;
					signature = string.Empty;

					if (*ptrPointer == '$') {
						// After this loop ptrPointer sits 4 bytes past the '$', so the offsets
						// below count from the end of the signature.
						for (int jj = 0; jj < 4; jj++) {
							signature += Convert.ToChar(*ptrPointer);
							ptrPointer++;
						}

						if (dSignature.CompareTo(signature) == 0) {
							/// BCP Settings Extensive Data Syntax  
							///	$BDR(4 byte) +		/// '$BDR', signature
							///	Bcp Header(57 byte) + /// 
							/// SW SMI Port(2 byte)
							first = *(Byte*)(ptrPointer + 57);
							// The port is little-endian: bytes 0x9E then 0x00 give 0x9E | (0x00 <<
							// 8) = 0x009E.
							second = *(Byte*)(ptrPointer + 58) << 8;
							first = (first | second);
							m_bdrBlock = new Byte[63];
							// Copies 63 bytes starting at the '$' (ptrPointer - 4): 4 signature
							// bytes, 57 bytes, then the 2 port bytes.
							Marshal.Copy(new IntPtr(ptrPointer - 4), m_bdrBlock, 0, 63);
							bFound = true;
							break;
						}
					}
				}// for

				NativeYccMethods.UnMapMemEx(mapmemPhysicalAddress);
			} catch (Exception exception) {
				Console.WriteLine(exception.Message);
				throw;
			}

			// pVal stays 0 when no block was found.
			if (!bFound) {
				return bSuccessful;
			}

			// return smi port value
			pVal = (Int32)first; 
			return bSuccessful;
		}//RetrieveSmiPort
		/// <summary>
		/// Copies the fields of the first entry whose Signature equals the argument into pSmiData.
		/// With no match, pSmiData is left as passed in. An empty signature or an empty collection
		/// throws ArgumentException.
		/// </summary>
		protected void RetrieveSmiData(string signature,ref SmiDataCollection pSmiDatas, ref SmiData pSmiData) {
			if (signature.Length == 0) {
				throw new ArgumentException();
			}
			if (pSmiDatas.Count == 0) {
				throw new ArgumentException();
			}

			foreach(SmiData item in pSmiDatas) {
				if (item.Signature == signature) {
					pSmiData.Signature = item.Signature;
					pSmiData.Supported = item.Supported;
					pSmiData.Port = item.Port;
					pSmiData.BufferPhysicalAddress = item.BufferPhysicalAddress;
					break;
				}
			}
		}//RetrieveSmiData
		///////////////////////////////////////////////////////////////////////////////
		//
		//	MarshalCopyRawData()
		//
		///////////////////////////////////////////////////////////////////////////////
		unsafe protected void MarshalCopyRawData(UInt64 mapmemPhysicalAddress, Byte[] destination, int length) {
			// Treats the value returned by MapMemEx as a process pointer and copies length bytes
			// into destination from index 0; destination must hold at least length bytes.
			Byte* src = (Byte*)mapmemPhysicalAddress;
			IntPtr ptr = new IntPtr(src);

			Marshal.Copy(ptr, destination, 0, length);
		}//MarshalCopyRawData
		#endregion
		#region Function - Private
		///////////////////////////////////////////////////////////////////////////////
		//
		//	RetrieveFlashPhysicalAddress()
		//							  
		///////////////////////////////////////////////////////////////////////////////
		unsafe bool RetrieveFlashPhysicalAddress(out Int64 pVal) {
			// Maps the 16 bytes at 0xFFFFFFF0 and builds a 32-bit address from bytes 12 to 15,
			// with byte 15 as the most significant.
			bool bSuccessful = false;
			Byte* lpPointer = null;
			Int64 physicalAddress = 0;
			Int64 part = 0;
			byte byteValue = 0;
			UInt64 mapmemPhysicalAddress = 0;

			try {
				// init pVal
				pVal = 0;

				mapmemPhysicalAddress = NativeYccMethods.MapMemEx((Int64)0xFFFFFFF0, 16);
				if (mapmemPhysicalAddress == 0) return bSuccessful;

				lpPointer = (Byte*)mapmemPhysicalAddress;
				// Bytes 12 to 15 of 00 00 F0 FF give (0xFF << 24) | (0xF0 << 16) | (0x00 << 8) |
				// 0x00 = 0xFFF00000.
				byteValue = (byte)*(Byte*)(lpPointer+15);
				part = byteValue;
				part <<= 24;
				physicalAddress = part;

				byteValue = (byte)*(Byte*)(lpPointer + 14);
				part = byteValue;
				part <<= 16;
				physicalAddress |= part;

				byteValue = (byte)*(Byte*)(lpPointer + 13);
				part = byteValue;
				part <<= 8;
				physicalAddress |= part;

				byteValue = (byte)*(Byte*)(lpPointer + 12);
				part = byteValue;
				physicalAddress |= part;
				// The mapping is released before pVal is set, so the result is a plain number and
				// not a pointer into the mapping.
				NativeYccMethods.UnMapMemEx(mapmemPhysicalAddress);

				pVal = physicalAddress;
				bSuccessful = true;
			} catch (Exception exception) {
				Console.WriteLine(exception.Message);

				// pVal is reset to 0 before the exception is rethrown.
				pVal = 0;
				throw;
			}

			return bSuccessful;
		}//RetrieveFlashPhysicalAddress
		#endregion
	}//class EasyFunctionHeader
}//namespace ezflib
