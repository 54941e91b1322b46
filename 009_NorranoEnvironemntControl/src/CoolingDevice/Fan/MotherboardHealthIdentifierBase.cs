/*
 * Base for motherboard health identifiers. It reads a group number from an EasySmartFanComWrapper
 * created on first use, and sets Vendor to Intel unless a subclass changes it. No group counts as
 * supported unless IsSupport is overridden.
 */
using ezflib;
using Norrano.EnvironemntControl.Processor;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan
{
	internal abstract class MotherboardHealthIdentifierBase
	{
		protected Mainboard.Motherboard m_motherboardInfo;

		protected EasySmartFanComWrapper m_smartFanMgr;

		public MotherboardHealthIdentifierBase()
		{
			Vendor = ProcessorVendors.Intel;
		}

		public ProcessorVendors Vendor
		{
			get;
			protected set;
		}

		public void GetGroupNumber(out uint pGroupNumber)
		{
			RetrieveGroupNumber(out pGroupNumber);
		}

		public virtual bool IsSupport(uint groupNumber)
		{
			return false;
		}

		protected void RetrieveGroupNumber(out uint pGroupNumber)
		{
			try
			{
				if (m_smartFanMgr == null)
				{
					m_smartFanMgr = new EasySmartFanComWrapper();
				}
				m_smartFanMgr.GetGroupNumber(out pGroupNumber);
			}
			catch
			{
				// Any failure, including creating the wrapper, gives 0, which the AMD subclass
				// treats as no group.
				pGroupNumber = 0u;
			}
		}
	}
}
