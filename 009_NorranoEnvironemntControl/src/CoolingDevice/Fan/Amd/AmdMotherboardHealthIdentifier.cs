/*
 * Works out which AMD motherboard health group the board belongs to. GetGroupNumber first asks the
 * base class's smart-fan source for a number. It keeps that number only if it is non-zero and is
 * one of the supported groups. If that gives nothing or throws, it falls back to a lookup by
 * motherboard model, which returns unknown.
 */
using Norrano.EnvironemntControl.Processor;
using Norrano.EnvironemntControl.Sensor;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan.Amd
{
	internal class AmdMotherboardHealthIdentifier : MotherboardHealthIdentifierBase
	{
		public AmdMotherboardHealthIdentifier()
		{
			// The base constructor runs first and sets Intel, so this assignment replaces that
			// default.
			Vendor = ProcessorVendors.AMD;
		}

		public void GetGroupNumber(out AmdMotherboardHealthIdentification pGroupNumber)
		{
			uint num = 0u;
			AmdMotherboardHealthIdentification amdMotherboardHealthIdentification = AmdMotherboardHealthIdentification.MHID_Unknown;
			pGroupNumber = AmdMotherboardHealthIdentification.MHID_Unknown;
			try
			{
				RetrieveGroupNumber(out num);
				// The base returns 0 when reading fails, so a zero is skipped before the cast.
				if (num > 0 && IsSupport(num))
				{
					amdMotherboardHealthIdentification = (AmdMotherboardHealthIdentification)num;
					CheckSupport(amdMotherboardHealthIdentification);
					pGroupNumber = amdMotherboardHealthIdentification;
				}
			}
			catch
			{
				pGroupNumber = AmdMotherboardHealthIdentification.MHID_Unknown;
			}
			if (pGroupNumber == AmdMotherboardHealthIdentification.MHID_Unknown)
			{
				try
				{
					// The motherboard info is created on first need and kept in the shared base
					// field for later calls.
					if (m_motherboardInfo == null)
					{
						m_motherboardInfo = new Mainboard.Motherboard();
					}
					RetrieveGroupNumber(m_motherboardInfo.Model, out pGroupNumber);
				}
				catch
				{
					pGroupNumber = AmdMotherboardHealthIdentification.MHID_Unknown;
				}
			}
		}

		public override bool IsSupport(uint groupNumber)
		{
			bool result = false;
			try
			{
				// Casting a number to the enum does not throw, so a value outside the supported
				// groups simply gets false from CheckSupport.
				AmdMotherboardHealthIdentification healthid = (AmdMotherboardHealthIdentification)groupNumber;
				result = CheckSupport(healthid);
			}
			catch
			{
				result = false;
			}
			return result;
		}

		public bool IsSupport(AmdMotherboardHealthIdentification groupNumber)
		{
			return CheckSupport(groupNumber);
		}

		private void RetrieveGroupNumber(string motherboardModel, out AmdMotherboardHealthIdentification pGroupNumber)
		{
			pGroupNumber = AmdMotherboardHealthIdentification.MHID_Unknown;
		}

		private bool CheckSupport(AmdMotherboardHealthIdentification healthid)
		{
			bool result = false;
			// Only B001 and B002 count as supported; MHID_Unknown and every other value fall to
			// default.
			switch (healthid)
			{
			case AmdMotherboardHealthIdentification.MHID_B001:
			case AmdMotherboardHealthIdentification.MHID_B002:
				result = true;
				break;
			default:
				result = false;
				break;
			}
			return result;
		}
	}
}
