/*
 * Reads voltages from up to two environment-controller chips located through IT87XXFinder, scales
 * the raw readings per board, and names each reading for display. The constructor runs
 * InitObjects, which finds the first chip. It then finds the second chip for MHID_Unknown and for
 * the boards accepted by CheckSupportStatus4SecondController, and adds both counts into
 * VoltageCount. GetHardwareMonitorDatas returns one flat list: the scaled first-chip readings,
 * followed by the second-chip readings kept for that board. GetDisplayName splits the same flat
 * index at the first chip's VoltageCount, so names match readings only while both use the same
 * HealthID and chips.
 */
using System;
using System.Threading;
using Norrano.EnvironemntControl.Processor;
using Norrano.EnvironemntControl.Sensor;
using Interop.gbtlib;
using System.Collections.Generic;

namespace Norrano.EnvironemntControl.HwMonitor.Intel.Voltage
{
	internal class VoltageDetector : VoltageMeter
	{
		#region Constants

		/// <summary>
		/// Position of the one second-chip reading that is kept and named on boards other than
		/// MHID_A003.
		/// </summary>
		private const int VAL_VIN5_INDEX		= 5;
		/// <summary>
		/// Find attempts per chip; with the 500 ms pause after each miss, a chip that never answers
		/// costs about 3 seconds.
		/// </summary>
		private const int VAL_MAX_FIND_COUNT	= 6;
		private const int VAL_MAX_SLEEP_TIME	= 500;

		/// <summary>
		/// MSR read by RetrieveCpuCoreVoltage to get the MHID_A003 core voltage.
		/// </summary>
		protected const uint MSR_IA32_PERF_STS	= 0x198;

		#endregion
		#region Member Variables

		/// <summary>
		/// Created once in InitObjects and shared by both chip searches; the first-chip search
		/// passes true to Find, the second passes false.
		/// </summary>
		private IT87XXFinder m_finder;

		#endregion
		#region Constructor/Destructor

		public VoltageDetector()
			: this(MotherboardHealthIdentification.MHID_Unknown)
		{

		}

		public VoltageDetector(MotherboardHealthIdentification healthid)
		{
			// Starts from an empty, unsupported state; InitObjects overwrites these as far as it
			// gets.
			Supported		= false;
			VoltageCount	= 0;
			HealthNumber	= 0;
			HealthID		= MotherboardHealthIdentification.MHID_Unknown;

			InitObjects(healthid);
		}

		#endregion
		#region Instance Properties/Indexers

		public MotherboardHealthIdentification HealthID
		{
			get;
			protected set;
		}

		#endregion
		#region Instance Methods

		public override void GetDisplayName(int voltageIndex, out string pDisplayName)
		{
			pDisplayName = string.Empty;

			// Without a first chip no name is given, not even for second-chip indices.
			if (m_iteMgr == null || m_iteMgr.VoltageCount == 0)
			{
				return;
			}

			// A flat index below the first chip's count names a first-chip reading, and any higher
			// index belongs to the second chip. Example: with 7 first-chip readings, index 6 is on
			// the first chip and index 7 is the first second-chip reading.
			if (voltageIndex < m_iteMgr.VoltageCount)
			{
				RetrieveDisplayName(HealthID, voltageIndex, out pDisplayName);

				return;
			}

			RetrieveDisplayName4SecondController(HealthID, voltageIndex, out pDisplayName);
		}

		public override void GetHardwareMonitorDatas(ref List<float> pVoltageDatas)
		{
			// The list is rebuilt from empty on every call, so callers can reuse it.
			if (pVoltageDatas.Count > 0)
			{
				pVoltageDatas.Clear();
			}

			if (m_iteMgr == null)
			{
				return;
			}

			RetrieveHardwareMonitorDatas(HealthID, ref pVoltageDatas);

			// Same gate as InitObjects: MHID_Unknown and the boards accepted by
			// CheckSupportStatus4SecondController append second-chip readings, and other boards
			// stop here. The append adds nothing when no second chip was found.
			if (HealthID != MotherboardHealthIdentification.MHID_Unknown)
			{
				if (!CheckSupportStatus4SecondController(HealthID))
				{
					return;
				}
			}
			RetrieveHardwareMonitorDatas4SecondController(HealthID, ref pVoltageDatas);
		}

		//------Private Functions------//
		//------------------Init------------------//

		private void InitObjects(MotherboardHealthIdentification healthid)
		{
			// HealthID and HealthNumber are set even when the early return below skips detection.
			HealthNumber	= (uint)healthid;
			HealthID		= healthid;
			if (m_iteMgr != null)
			{
				return;
			}

			int voltageCount = 0;
			bool bError = false;
			try
			{
				if (m_finder == null)
				{
					m_finder = new IT87XXFinder();
				}

				voltageCount = 0;
				// m_iteMgr is passed as the out argument, so InitIT87XX writes straight into the
				// field and its checks on m_iteMgr see each Find result.
				InitIT87XX(healthid, out m_iteMgr, out voltageCount);

				VoltageCount = voltageCount;
				// Other boards keep only the first chip's count; this return still runs the
				// finally block, so Supported becomes true.
				if (healthid != MotherboardHealthIdentification.MHID_Unknown)
				{
					if (!CheckSupportStatus4SecondController(healthid))
					{
						return;
					}
				}
				voltageCount = 0;

				// Adds the second chip's share: 1 reading, or for MHID_A003 its reading count
				// minus the two skipped inputs.
				InitIT87XX4SecondController(healthid, out m_ite8790Mgr, out voltageCount);
				VoltageCount += voltageCount;
			}
			catch
			{
				bError = true;
			}
			finally
			{
				// Supported reports only whether an exception escaped; a search that finds no chip
				// still leaves it true with VoltageCount 0.
				Supported = !bError;
			}
			
		}

		private bool CheckSupportStatus4SecondController(MotherboardHealthIdentification healthid)
		{
			bool bSupported = false;

			// MHID_Unknown is rejected here, but every caller tests for it first and lets it
			// through, so for this method only known boards matter.
			if (healthid == MotherboardHealthIdentification.MHID_Unknown)
			{
				return bSupported;
			}

			switch (healthid)
			{
			case	MotherboardHealthIdentification.MHID_A001:
			case	MotherboardHealthIdentification.MHID_A002:
			case	MotherboardHealthIdentification.MHID_A003:
					bSupported = true;
					break;
			default:
					bSupported = false;
					break;
			}

			return bSupported;
		}

		private void InitIT87XX(MotherboardHealthIdentification healthid, out IT87XX pEnvironmentController, out int pVoltageCount)
		{
			pEnvironmentController	= null;
			pVoltageCount = 0;

			if (m_finder == null)
			{
				return;
			}

			// Retries Find up to VAL_MAX_FIND_COUNT times and sleeps VAL_MAX_SLEEP_TIME ms after
			// every miss, the last one included.
			for (int i = 0; i < VAL_MAX_FIND_COUNT; i++)
			{
				m_finder.Find(true, out pEnvironmentController);

				// Reads the field rather than the parameter; when called from InitObjects both are
				// the same storage, so the loop stops on the first successful Find.
				if (m_iteMgr != null)
				{
					break;
				}
				Thread.Sleep(VAL_MAX_SLEEP_TIME);
			}

			if (pEnvironmentController == null)
			{
				return;
			}

			// Reads the count through m_iteMgr, which is the controller just stored through the
			// out parameter.
			pVoltageCount = m_iteMgr.VoltageCount;
		}

		//------------------Datas------------------//

		private void RetrieveHardwareMonitorDatas(MotherboardHealthIdentification healthid, ref List<float> pVoltageDatas)
		{
			if (m_iteMgr == null)
			{
				return;
			}

			List<float> voltageDatas = new List<float>();

			// Update refreshes the chip before its readings are copied into a fresh list; an empty
			// read adds nothing to pVoltageDatas.
			m_iteMgr.Update();
			m_iteMgr.GetVoltageHardwareMonitorDatas(ref voltageDatas);

			if (voltageDatas.Count == 0)
			{
				return;
			}

			// MHID_A003 uses its own scaling, which also replaces reading 0 with the MSR core
			// voltage.
			switch (healthid)
			{
			case MotherboardHealthIdentification.MHID_A003:
				AdjustVoltageHardwareMonitorDatas4MHID_A003(ref voltageDatas);
				break;
			default:
				AdjustVoltageHardwareMonitorDatas(ref voltageDatas);
				break;
			}

			foreach (float data in voltageDatas)
			{
				pVoltageDatas.Add(data);
			}
		}

		private void RetrieveDisplayName(MotherboardHealthIdentification healthid, int voltageIndex, out string pDisplayText)
		{
			pDisplayText = string.Empty;

			if (m_iteMgr == null)
			{
				return;
			}

			switch (healthid)
			{
			case MotherboardHealthIdentification.MHID_A003:
				RetrieveDisplayName4MHID_A003(voltageIndex, out pDisplayText);
				break;
			default:
				RetrieveDisplayName(voltageIndex, out pDisplayText);
				break;
			}
		}

		private void RetrieveDisplayName(int voltageIndex, out string pDisplayText)
		{
			pDisplayText = string.Empty;

			if (m_iteMgr == null)
			{
				return;
			}

			// An index at or beyond the first chip's count yields an empty name.
			if (voltageIndex >= m_iteMgr.VoltageCount)
			{
				return;
			}

			switch (voltageIndex)
			{
			case	0:	pDisplayText	= "CPU";			break;
			case	1:	pDisplayText	= "+3.3V";			break;
			case	2:	pDisplayText	= "+12V";			break;
			case	3:	pDisplayText	= "+5V";			break;
			case	4:	pDisplayText	= "CPU VAXG";		break;
			case	5:	pDisplayText	= "CPU VRIN";		break;
			case	6:	pDisplayText	= "DRAM Voltage";	break;
			default:	pDisplayText	= string.Format("Voltage {0}", voltageIndex); break;
			}
		}

		private void RetrieveDisplayName4MHID_A003(int voltageIndex, out string pDisplayText)
		{
			pDisplayText = string.Empty;

			if (m_iteMgr == null)
			{
				return;
			}

			if (voltageIndex >= m_iteMgr.VoltageCount)
			{
				return;
			}

			switch (voltageIndex)
			{
			case	0:	pDisplayText	= "CPU Vcore";			break;
			case	1:	pDisplayText	= "DDRVPP CH(A/B)";		break;
			case	2:	pDisplayText	= "+12V";				break;
			case	3:	pDisplayText	= "+5V";				break;
			case	4:	pDisplayText	= "PCH Core";			break;
			case	5:	pDisplayText	= "CPU VCCIO";			break;
			case	6:	pDisplayText	= "DDRVPP CH(C/D)";		break;
			default:	pDisplayText	= string.Format("Voltage {0}", voltageIndex); break;
			}
		}

		/// <summary>
		/// Converts raw readings to rail voltages with fixed factors: index 1 times 1.649, index 2
		/// times 6, index 3 times 15/6 = 2.5, and other indices unchanged. Example: raw 2.0 becomes
		/// 12.0 at index 2 and 5.0 at index 3.
		/// </summary>
		private void AdjustVoltageHardwareMonitorDatas(ref List<float> pVoltageDatas)
		{
			float vin0 = 1.649f;
			float vin2 = 6f;
			float vin3 = (15f) / 6f;

			float sorgVoltage	= 0;
			float sadjVoltage	= 0;
			float roundingValue	= 0;

			int iCount = 0;

			if (pVoltageDatas == null)
			{
				return;
			}

			if (pVoltageDatas.Count == 0)
			{
				return;
			}

			iCount = pVoltageDatas.Count;

			for (int i = 0; i < iCount; i++)
			{
				sadjVoltage	= 0;
				roundingValue	= 0;
				sorgVoltage = pVoltageDatas[i];
				// Zero readings are left at zero and not scaled.
				if (sorgVoltage != 0)
				{
					switch (i)
					{
					case	1:
							roundingValue = sorgVoltage * vin0;
							break;
					case	2:
							roundingValue = sorgVoltage * vin2;
							break;
					case	3:
							roundingValue = sorgVoltage * vin3;
							break;
					default:
							roundingValue = sorgVoltage;
							break;
					}

					// A non-positive result is stored as 0, because sadjVoltage was reset to 0 for
					// this index.
					if (roundingValue > 0)
					{
						// Rounds to five decimals with halves away from zero, in double, then
						// converts back to float. Example: 2.016 × 1.649 = 3.324384 becomes
						// 3.32438.
						sadjVoltage = Convert.ToSingle(Math.Round(roundingValue, 5, MidpointRounding.AwayFromZero));
					}

					pVoltageDatas[i] = sadjVoltage;
				}
			}
		}

		/// <summary>
		/// Same scheme for MHID_A003, except that reading 0 comes from the CPU's MSR and reading 1
		/// is kept unscaled.
		/// </summary>
		private void AdjustVoltageHardwareMonitorDatas4MHID_A003(ref List<float> pVoltageDatas)
		{
			float vin2 = 6f;
			float vin3 = (15f) / 6f;

			float sorgVoltage	= 0;
			float sadjVoltage	= 0;
			float roundingValue	= 0;

			int iCount = 0;

			if (pVoltageDatas == null)
			{
				return;
			}

			if (pVoltageDatas.Count == 0)
			{
				return;
			}

			iCount = pVoltageDatas.Count;

			for (int i = 0; i < iCount; i++)
			{
				roundingValue		= 0;
				sadjVoltage			= 0;
				sorgVoltage			= pVoltageDatas[i];
				if (sorgVoltage != 0)
				{
					switch (i)
					{
					case	0:
							sadjVoltage = 0; 
							// The chip's raw value only decides whether this branch runs; a
							// nonzero raw reading is replaced by the MSR-derived core voltage, and
							// a failed MSR read gives 0.
							RetrieveCpuCoreVoltage(out sadjVoltage);
							break;
					case	2:
							sadjVoltage = sorgVoltage * vin2;
							break;
					case	3:
							sadjVoltage = sorgVoltage * vin3;
							break;
					default:
							sadjVoltage = sorgVoltage;
							break;
					}

					// A non-positive result, including a failed MSR read, stays 0.
					if (sadjVoltage > 0)
					{
						roundingValue = Convert.ToSingle(Math.Round(sadjVoltage, 5, MidpointRounding.AwayFromZero));
					}

					pVoltageDatas[i] = roundingValue;
				}
			}
		}

		#endregion
		#region 2nd Chipset

		//------Private Functions------//

		private void InitIT87XX4SecondController(MotherboardHealthIdentification healthid, out IT87XX pEnvironmentController, out int pVoltageCount)
		{
			pEnvironmentController	= null;
			pVoltageCount = 0;

			if (m_finder == null)
			{
				return;
			}

			// Repeats the board gate from InitObjects, so this method also refuses unsupported
			// boards when called on its own.
			if (healthid != MotherboardHealthIdentification.MHID_Unknown)
			{
				if (!CheckSupportStatus4SecondController(healthid))
				{
					return;
				}
			}

			// Same retry pattern as InitIT87XX; here pEnvironmentController is the m_ite8790Mgr
			// field, so it is checked directly.
			for (int i = 0; i < VAL_MAX_FIND_COUNT; i++)
			{
				m_finder.Find(false, out pEnvironmentController);

				if (pEnvironmentController != null)
				{
					break;
				}

				Thread.Sleep(VAL_MAX_SLEEP_TIME);
			}

			if (pEnvironmentController == null)
			{
				return;
			}

			// MHID_A003 takes every second-chip reading but inputs 2 and 3; other boards take
			// only the reading at index 5.
			switch (healthid)
			{
			case	MotherboardHealthIdentification.MHID_A003:
					pVoltageCount = pEnvironmentController.VoltageCount - 2;
					break;

			default:
					pVoltageCount = 1;
					break;
			}
		}

		private void RetrieveHardwareMonitorDatas4SecondController(MotherboardHealthIdentification healthid, ref List<float> pVoltageDatas)
		{
			if (m_ite8790Mgr == null)
			{
				return;
			}

			List<float> voltageDatas = new List<float>();

			m_ite8790Mgr.Update();
			m_ite8790Mgr.GetVoltageHardwareMonitorDatas(ref voltageDatas);

			if (voltageDatas.Count == 0)
			{
				return;
			}

			switch (healthid)
			{
			case MotherboardHealthIdentification.MHID_A003:
				{
					// Skips inputs 2 and 3 and packs the rest together, so raw readings 0, 1, 4, 5
					// and so on become second-chip positions 0, 1, 2, 3 and so on.
					for (int i = 0; i < voltageDatas.Count; i++)
					{
						if (i == 2 || i == 3)
						{
							continue;
						}

						pVoltageDatas.Add(voltageDatas[i]);
					}
				}
				break;

			default:
				// Only reading 5 is kept; the second chip must return at least six readings or the
				// list indexer throws ArgumentOutOfRangeException.
				pVoltageDatas.Add(voltageDatas[VAL_VIN5_INDEX]);
				break;
			}
			
		}

		private void RetrieveDisplayName4SecondController(MotherboardHealthIdentification healthid, int voltageIndex, out string pDisplayText)
		{
			int realIndex	= 0;

			pDisplayText	= string.Empty;

			if (m_iteMgr == null)
			{
				return;
			}

			switch (healthid)
			{
			case MotherboardHealthIdentification.MHID_A003:
				{
					// Turns the flat index into a second-chip position. Example: with 7 first-chip
					// readings, flat index 9 gives position 2, named DRAM CH(A/B).
					realIndex = voltageIndex - m_iteMgr.VoltageCount;
					RetrieveDisplayName4SecondController4MHID_A003(realIndex, out pDisplayText);
				}
				break;
			default:
				// Other boards have a single second-chip entry, so the name for input 5 is
				// returned whatever index was asked for.
				RetrieveDisplayName4SecondController(VAL_VIN5_INDEX, out pDisplayText);
				break;
			}
		}

		private void RetrieveDisplayName4SecondController(int voltageIndex, out string pDisplayText)
		{
			pDisplayText = string.Empty;

			if (m_iteMgr == null)
			{
				return;
			}
			if (m_ite8790Mgr == null)
			{
				return;
			}

			// The bound is the combined VoltageCount, not the second chip's count; VAL_VIN5_INDEX
			// passes only when the total is above 5.
			if (voltageIndex >= VoltageCount)
			{
				return;
			}

			switch (voltageIndex)
			{
				case 0: pDisplayText = "VCORE 0"; break;
				case 1: pDisplayText = "VCORE 1"; break;
				case 2: pDisplayText = "VCORE 2"; break;
				case 3: pDisplayText = "VCORE 3"; break;
				case 4: pDisplayText = "VRING"; break;
				case 5: pDisplayText = "VCCIOA"; break;
				default: pDisplayText = string.Format("Voltage {0}", voltageIndex); break;
			}
		}

		private void RetrieveDisplayName4SecondController4MHID_A003(int voltageIndex, out string pDisplayText)
		{
			pDisplayText = string.Empty;

			if (m_iteMgr == null)
			{
				return;
			}

			if (m_ite8790Mgr == null)
			{
				return;
			}

			if (voltageIndex >= VoltageCount)
			{
				return;
			}

			// Positions follow the packed order built in
			// RetrieveHardwareMonitorDatas4SecondController.
			switch (voltageIndex)
			{
			case 0:		pDisplayText = "CPU VRIN";		break;
			case 1:		pDisplayText = "PCH I/O";		break;
			case 2:		pDisplayText = "DRAM CH(A/B)";	break;
			case 3:		pDisplayText = "DRAM CH(C/D)";	break;
			default:	pDisplayText = string.Format("Voltage {0}", voltageIndex); break;
			}
		}
		#endregion

		/// <summary>
		/// Core voltage from MSR_IA32_PERF_STS is bits 32 to 47 of the register divided by 8192
		/// (2^13). Example: a field of 0x2400 = 9216 gives 1.125 V.
		/// </summary>
		private void RetrieveCpuCoreVoltage(out float pCoreVoltage)
		{
			ulong msrValue	= 0;
			ulong msr1		= 0;
			ulong msr2		= 0;

			float val		= 0;
			float denominator = 0x2000 * 1.0f; //8192

			pCoreVoltage = 0;

			try
			{
				NativeYccMethods.ReadMSR(MSR_IA32_PERF_STS, out msrValue);

				msr1	= (msrValue >> 0x20);
				msr2	= (msr1 & 0xFFFF); 

				val		= (float)msr2;
				pCoreVoltage = val / denominator;
			}
			catch
			{
				// A failed MSR read reports 0, which the MHID_A003 scaling then stores as 0.
				pCoreVoltage = 0;
			}
		}
	}
}
