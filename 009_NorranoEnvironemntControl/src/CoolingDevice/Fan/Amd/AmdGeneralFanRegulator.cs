/*
 * Builds display names for AMD fan controls: index 0 is the CPU fan, other indexes become numbered
 * system fans, and a failure while translating the index falls back to a plain system-fan label.
 */
using Norrano.EnvironemntControl.CoolingDevice.Fan.Intel;
using System;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan.Amd
{
	internal class AmdGeneralFanRegulator : FanRegulator
	{
		public override void GetFanControlDisplayName(int fanControlIndex, out string displayName)
		{
			displayName = string.Empty;
			// Unsupported hardware throws before the try block, so this exception reaches the
			// caller.
			if (!IsSupported)
			{
				throw new NotSupportedException();
			}
			try
			{
				// The translated value is not used, but if translation throws, the catch block
				// picks the generic label.
				TranslateIT87FanControlIndex(fanControlIndex);
				if (fanControlIndex == 0)
				{
					displayName = "CPU Fan";
				}
				else
				{
					displayName = string.Format("System Fan {0}", fanControlIndex);
				}
			}
			catch
			{
				displayName = "System Fan";
			}
		}
	}
}
