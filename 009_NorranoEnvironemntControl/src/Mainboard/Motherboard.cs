/*
 * Identifies the mainboard: the model and BIOS strings come from BdrStructure, and a series number
 * is read from PCI configuration register 0 of bus 0, device 0x1F, function 0. The constructor
 * runs these steps in order, maps the series number to a SeriesChipsets value, and fills the list
 * used by IsSupportAutoTuning. The static GetSeriesChipsets repeats the PCI read and the mapping
 * without building an instance. IsSupportAutoTuning reads the series number from the hardware
 * again instead of using SeriesNumber.
 */
using System;
using System.Text;
using System.ServiceProcess;
using System.Collections.Generic;
using ezflib;
using Norrano.EnvironemntControl.Processor;
using Norrano.EnvironemntControl.Sensor;
using Interop.gbtlib;

namespace Norrano.EnvironemntControl.Mainboard
{
	class Motherboard
	{
		#region Constants

		/// <summary>
		/// Each value is compared with the whole dword from PCI register 0, which holds the device
		/// ID in the upper 16 bits and the vendor ID in the lower 16.
		/// </summary>
		const uint VAL_Z97SERIES	= 0x8CC48086;
		const uint VAL_H97SERIES	= 0x8CC68086;
		const uint VAL_Z87SERIES	= 0x8C448086;
		const uint VAL_Z85SERIES	= 0x8C468086;
		const uint VAL_H81SERIES	= 0x8C5C8086;
		const uint VAL_H86SERIES	= 0x8C498086;
		const uint VAL_H87SERIES	= 0x8C4A8086;
		const uint VAL_Q85SERIES	= 0x8C4C8086;
		const uint VAL_Q87SERIES	= 0x8C4E8086;
		const uint VAL_B85SERIES	= 0x8C508086;

		const uint VAL_X79SERIES	= 0x1D418086;

		const uint VAL_X99SERIES	= 0x88888086;

		#endregion
		#region Member Variables
		/// <summary>
		/// Series numbers that IsSupportAutoTuning accepts; filled by InitAutoTuningVariables.
		/// </summary>
		List<uint> m_autoTuningSupportList = null;

		#endregion
		#region Constructor/Destructor

		public Motherboard()
		{
			string motherBoardInfo			= null;
			string biosInfo					= null;

			SeriesChipsets chipsetInfo		= SeriesChipsets.Unknow;

			uint series = 0;

			RetrieveBoardInfo(out motherBoardInfo, out biosInfo);
			BiosVersion						= biosInfo;
			Model							= motherBoardInfo;

			RetrieveMotherboardSeriesNumber(out series);
			SeriesNumber					= series;
			RetrieveChipsetInfo(series, out chipsetInfo);
			Chipset							= chipsetInfo;

			// Without this step the list stays null, and IsSupportAutoTuning would always return
			// false through its swallowed exception.
			InitAutoTuningVariables();
		}

		#endregion
		#region Instance Properties/Indexers

		public string Model
		{
			get;
			protected set;
		}

		public string BiosVersion
		{
			get;
			protected set;
		}

		public uint SeriesNumber
		{
			get;
			protected set;
		}

		public SeriesChipsets Chipset
		{
			get;
			protected set;
		}

		#endregion
		#region Instance Methods

		public bool IsSupportAutoTuning()
		{
			bool bSupported = false;

			try
			{
				// Any exception, such as a failed port access, is swallowed and reported as false.
				CheckAutoTuningSupportStatus(out bSupported);
			}
			catch (Exception)
			{
			}

			return bSupported;
		}

		public static void GetSeriesChipsets(ref SeriesChipsets pChipsetInfo)
		{
			uint series = 0;
			SeriesChipsets chipsetInfo = SeriesChipsets.Unknow;

			pChipsetInfo = SeriesChipsets.Unknow;
			RetrieveMotherboardSeriesNumber(out series);
			RetrieveChipsetInfo(series, out chipsetInfo);
			pChipsetInfo = chipsetInfo;
		}

		//------Private Functions------//

		private void InitAutoTuningVariables()
		{
			// Clearing before adding keeps the list free of duplicates if it is filled again.
			if (m_autoTuningSupportList == null)
			{
				m_autoTuningSupportList = new List<uint>();
			}

			if (m_autoTuningSupportList.Count > 0)
			{
				m_autoTuningSupportList.Clear();
			}

			// Eight accepted series numbers: four literal values plus the Z87, Z97, H97 and X99
			// constants.
			m_autoTuningSupportList.Add(0x1E448086);
			m_autoTuningSupportList.Add(0x1E498086);
			m_autoTuningSupportList.Add(0x1E4A8086);
			m_autoTuningSupportList.Add(0x1E478086);
			m_autoTuningSupportList.Add(VAL_Z87SERIES);
			m_autoTuningSupportList.Add(VAL_Z97SERIES);
			m_autoTuningSupportList.Add(VAL_H97SERIES);
			m_autoTuningSupportList.Add(VAL_X99SERIES);
		}


		//------Retrieve Info------//

		//******** Retrieve ********//

		private void RetrieveBiosVersion(out string pBiosVersion)
		{
			StringBuilder bufP = new StringBuilder(255);
			StringBuilder bufS = new StringBuilder(255);

			pBiosVersion = string.Empty;

			try
			{
				// Queries the native API for the BIOS version; the text comes back in the second
				// buffer, which holds 255 characters.
				NativeMbApi.GBFunc((int)NativeMbApi._Func_Inquire.FI_BIOS_Version, 0, bufP, bufS);
				pBiosVersion = bufS.ToString();
			}
			catch (Exception)
			{
				throw;
			}
		}

		private void RetrieveModel(out string pModel)
		{
			StringBuilder bufP = new StringBuilder(255);
			StringBuilder bufS = new StringBuilder(255);

			pModel = string.Empty;

			try
			{
				// Same query pattern with FI_Product_Name; the model is read from bufS.
				NativeMbApi.GBFunc((int)NativeMbApi._Func_Inquire.FI_Product_Name, 0, bufP, bufS);
				pModel = bufS.ToString();
			}
			catch (Exception)
			{
				throw;
			}
		}

		//******** Retrieve ********//
		private void RetrieveBoardInfo(out string pModel, out string pBiosVersion)
		{
			BdrStructure bdrStructure = new BdrStructure();

			// BdrStructure supplies both strings in one call.
			bdrStructure.GetMotherboardInfo(out pModel, out pBiosVersion);
		}

		//******** Retrieve ********//
		private static void RetrieveChipsetInfo(uint seriesNumber, out SeriesChipsets pChipsetInfo)
		{
			pChipsetInfo = SeriesChipsets.Unknow;

			// A series number of 0, returned when the PCI read gives 0, maps to Unknow before the
			// CPU is queried.
			if (seriesNumber == 0)
			{
				return;
			}

			GenericCPU genericCPU = new GenericCPU();

			// The CPU vendor picks the branch: any non-Intel CPU yields AMD_A85X whatever the
			// series number.
			if (genericCPU.Vendor == ProcessorVendors.Intel)
			{
				// Z97 is folded into the Z87 value, as H97 is into H87 below; numbers not listed,
				// such as VAL_X79SERIES, stay Unknow.
				if (seriesNumber == VAL_Z87SERIES || seriesNumber == VAL_Z97SERIES)
				{
					pChipsetInfo = SeriesChipsets.Intel_Z87Series;
				}
				else if (seriesNumber == VAL_Z85SERIES)
				{
					pChipsetInfo = SeriesChipsets.Intel_Z85Series;
				}
				else if (seriesNumber == VAL_H81SERIES)
				{
					pChipsetInfo = SeriesChipsets.Intel_H81Series;
				}
				else if (seriesNumber == VAL_H86SERIES)
				{
					pChipsetInfo = SeriesChipsets.Intel_H86Series;
				}
				else if (seriesNumber == VAL_H87SERIES || seriesNumber == VAL_H97SERIES)
				{
					pChipsetInfo = SeriesChipsets.Intel_H87Series;
				}
				else if (seriesNumber == VAL_Q85SERIES)
				{
					pChipsetInfo = SeriesChipsets.Intel_Q85Series;
				}
				else if (seriesNumber == VAL_Q87SERIES)
				{
					pChipsetInfo = SeriesChipsets.Intel_Q87Series;
				}
				else if (seriesNumber == VAL_B85SERIES)
				{
					pChipsetInfo = SeriesChipsets.Intel_B85Series;
				}
				else if (seriesNumber == VAL_X99SERIES)
				{
					pChipsetInfo = SeriesChipsets.Intel_X99Series;
				}
			}
			else
			{
				pChipsetInfo = SeriesChipsets.AMD_A85X;
			}
			
		}

		private static void RetrieveMotherboardSeriesNumber(out uint pSeriesNumber)
		{
			uint configAdd = 0;
			uint bus = 0;
			uint dev = 0;
			uint fun = 0;
			uint pciReg = 0;
			uint enablePci = 0x80000000;
			uint rData = 0;

			try
			{
				pSeriesNumber = 0;

				//writes
				bus = 0;
				dev = 0x1F;
				fun = 0;
				pciReg = 0;
				configAdd = enablePci;
				// Builds a PCI configuration address: enable bit 31, bus in bits 16 to 23, device
				// in 11 to 15, function in 8 to 10, register in the low byte. Example: device 0x1F
				// gives 0x1F << 11 = 0xF800, so configAdd = 0x8000F800.
				configAdd |= (bus << 16) | (dev << 11) | (fun << 8) | pciReg;

				// Writing the address to port 0xCF8 selects the register, and the dword is then
				// read from 0xCFC, so these two calls must stay in this order.
				NativeYccMethods.gb_outpd(0x0CF8, (UInt64)configAdd);
				rData = NativeYccMethods.gb_inpd(0x0CFC);

				// A zero read leaves pSeriesNumber at 0.
				if (rData == 0)
				{
					return;
				}

				pSeriesNumber = rData;
			}
			catch (Exception)
			{
				throw;
			}
		}

		//------Check------//

		private void CheckAutoTuningSupportStatus(out bool bSupported)
		{
			uint series = 0;

			bSupported = false;

			// An empty list means no board is accepted.
			if (m_autoTuningSupportList.Count == 0)
			{
				return;
			}

			try
			{
				// Reads the hardware on every call, so the result follows the current PCI read
				// rather than the value stored at construction.
				RetrieveMotherboardSeriesNumber(out series);

				foreach (uint item in m_autoTuningSupportList)
				{
					if (series == item)
					{
						bSupported = true;
						break;
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		#endregion
	}
}
