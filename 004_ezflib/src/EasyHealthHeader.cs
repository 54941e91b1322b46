/*
 * Fills the base-class fields in a fixed order: port, support flag, buffer address, then the
 * parsed header. Port and address come either from firmware or from the "$HEALTH$" entry of the
 * SMI data file. The firmware path uses a flash scan for the port and SMI queries for support and
 * address. A failed step returns from the constructor early and leaves later fields at their base
 * defaults, and Supported then tells callers whether values can be read. The three constructors
 * differ only in whether the data file may be used and whether the caller supplies the port.
 */
using System;

using Microsoft.Win32;

using Interop.gbtlib;
namespace ezflib {
	class EasyHealthHeader : EasyFunctionHeader  {
		/// <summary>
		/// Must equal the signature of the SMI data file entry and of the buffer header.
		/// </summary>
		const string STR_EZHEALTH_SIGNATURE = "$HEALTH$";
		/// <summary>
		/// Function index for both SMI queries, which makes the commands 0xB063 and 0xB163.
		/// </summary>
		const UInt32 CMD_INDEX_EZHEALTH = 99;
		#region Constructor
		///////////////////////////////////////////////////////////////////////////////
		//
		//	Construtor
		//
		///////////////////////////////////////////////////////////////////////////////	
		public EasyHealthHeader() {
			// Uses the data file whenever it exists, and otherwise queries the firmware.
			bool bSuccessful = false;

			try {
				// retrieve smi port settings
				if (m_smiDataParser.FileExists == false) {
					// smi port
					bSuccessful = RetrieveSmiPort(ref m_smiPort);
					if (!bSuccessful) {
						return;
					}

					// supported status
					bSuccessful = RetrieveSupportStatus(CMD_INDEX_EZHEALTH, m_smiPort, out m_supported);
					if (!bSuccessful) {
						return;
					}

					// Runs after the support query, because RetrieceAttribute returns false while
					// m_supported is false.
					bSuccessful = RetrieceAttribute(CMD_INDEX_EZHEALTH, m_smiPort, out m_bufferPhysicalAddress);
					if (!bSuccessful) {
						return;
					}
				} else {
					SmiDataCollection smiDatas = new SmiDataCollection();
					SmiData smiData = new SmiData();

					m_smiDataParser.Read(ref smiDatas);

					// When no entry has this signature, the fields take whatever smiData holds as
					// constructed.
					RetrieveSmiData(STR_EZHEALTH_SIGNATURE, ref smiDatas, ref smiData);
					m_smiPort = smiData.Port;
					m_supported = smiData.Supported;
					m_bufferPhysicalAddress = smiData.BufferPhysicalAddress;
				}

				// header info
				bSuccessful = RetrieveHeaderInfo(CMD_INDEX_EZHEALTH, m_smiPort, m_bufferPhysicalAddress, STR_EZHEALTH_SIGNATURE, out m_ezsHeader);
				// Header parsing needs a non-zero port and address and m_supported true, so a file
				// entry marked unsupported stops at this point.
				if (!bSuccessful) {
					return;
				}

			} catch (Exception e) {
				throw;
			}
		}//constructor
		/// <summary>
		/// Passing false forces the firmware path even when a data file exists.
		/// </summary>
		public EasyHealthHeader(bool bSmiDataFile) {
			bool bSuccessful = false;

			try {
				// retrieve smi port and phyaddr via smi function
				if (bSmiDataFile == false || (bSmiDataFile && m_smiDataParser.FileExists == false)) {
					// smi port
					bSuccessful = RetrieveSmiPort(ref m_smiPort);
					if (!bSuccessful) {
						return;
					}

					// supported status
					bSuccessful = RetrieveSupportStatus(CMD_INDEX_EZHEALTH, m_smiPort, out m_supported);
					if (!bSuccessful) {
						return;
					}

					bSuccessful = RetrieceAttribute(CMD_INDEX_EZHEALTH, m_smiPort, out m_bufferPhysicalAddress);
					if (!bSuccessful) {
						return;
					}
				} else {
					// retrieve smi port and phyaddr via definition file
					SmiDataCollection smiDatas = new SmiDataCollection();
					SmiData smiData = new SmiData();

					m_smiDataParser.Read(ref smiDatas);

					RetrieveSmiData(STR_EZHEALTH_SIGNATURE, ref smiDatas, ref smiData);
					m_smiPort = smiData.Port;
					m_supported = smiData.Supported;
					m_bufferPhysicalAddress = smiData.BufferPhysicalAddress;
				}

				// header info
				bSuccessful = RetrieveHeaderInfo(CMD_INDEX_EZHEALTH, m_smiPort, m_bufferPhysicalAddress, STR_EZHEALTH_SIGNATURE, out m_ezsHeader);
				if (!bSuccessful) {
					return;
				}

			} catch (Exception e) {
				throw;
			}
		}//constructor
		/// <summary>
		/// Takes the port from the caller instead of scanning flash; a port of 0 makes the support
		/// query fail, and the constructor returns early.
		/// </summary>
		public EasyHealthHeader(bool bSmiDataFile, int smiPort) {
			bool bSuccessful = false;

			try {
				// retrieve smi port and phyaddr via smi function
				if (bSmiDataFile == false || (bSmiDataFile && m_smiDataParser.FileExists == false)) {
					// smi port
					m_smiPort = smiPort;

					// supported status
					bSuccessful = RetrieveSupportStatus(CMD_INDEX_EZHEALTH, m_smiPort, out m_supported);
					if (!bSuccessful) {
						return;
					}

					// phy address
					bSuccessful = RetrieceAttribute(CMD_INDEX_EZHEALTH, m_smiPort, out m_bufferPhysicalAddress);
					if (!bSuccessful) {
						return;
					}
				} else {
					// retrieve smi port and phyaddr via definition file
					SmiDataCollection smiDatas = new SmiDataCollection();
					SmiData smiData = new SmiData();

					m_smiDataParser.Read(ref smiDatas);

					RetrieveSmiData(STR_EZHEALTH_SIGNATURE, ref smiDatas, ref smiData);
					m_smiPort = smiData.Port;
					m_supported = smiData.Supported;
					m_bufferPhysicalAddress = smiData.BufferPhysicalAddress;
				}

				// header info
				bSuccessful = RetrieveHeaderInfo(CMD_INDEX_EZHEALTH, m_smiPort, m_bufferPhysicalAddress, STR_EZHEALTH_SIGNATURE, out m_ezsHeader);
				if (!bSuccessful) {
					return;
				}
				
			} catch (Exception e) {
				throw;
			}
		}//constructor
		#endregion
	}//class EasyHealthHeader
}//namespace ezflib
