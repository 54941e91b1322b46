/*
 * Sets six integer frequency settings, three K/NK pairs, from an Intel die code name that is
 * either detected by a new IntelCPU or passed in. Sandy Bridge and Ivy Bridge get stepped values,
 * Haswell gets 100 for all six, and any other code name makes the constructor throw.
 */
using bralezo.CPU;
using System;
using Norrano.EnvironemntControl.Processor.Intel;

namespace bralezo.QuickBoost {


	internal class QuickBoostIntelBclk{

		public QuickBoostIntelBclk() {
			IntelCodeName cpuArchitecture = IntelCodeName.Unknown;
			// Detection runs on every parameterless construction.
			IntelCPU iCpu = new IntelCPU();
			cpuArchitecture = iCpu.DieCodeName;
			Init(cpuArchitecture);
		}

		public QuickBoostIntelBclk(IntelCodeName codeName) {
			Init(codeName);
		}

		#region Properties

		public int FrequencyK1 {
			get;
			set;
		}
		public int FrequencyNK1 {
			get;
			set;
		}

		public int FrequencyK2 {
			get;
			set;
		}
		public int FrequencyNK2 {
			get;
			set;
		}

		public int FrequencyK3 {
			get;
			set;
		}
		public int FrequencyNK3 {
			get;
			set;
		}
		#endregion

		private void Init(IntelCodeName cpuArchitecture) {
			switch (cpuArchitecture) {
				case IntelCodeName.SandyBridge:
				case IntelCodeName.IvyBridge:
					// Each NK value is one below its K value, e.g. K1 102, NK1 101.
					FrequencyK1 = 102;
					FrequencyNK1 = 101;
					FrequencyK2 = 103;
					FrequencyNK2 = 102;
					FrequencyK3 = 104;
					FrequencyNK3 = 103;
					break;
				case IntelCodeName.Haswell:
					FrequencyK1 = 100;
					FrequencyNK1 = 100;
					FrequencyK2 = 100;
					FrequencyNK2 = 100;
					FrequencyK3 = 100;
					FrequencyNK3 = 100;
					break;
				case IntelCodeName.SandyBridgeE:
				case IntelCodeName.IvyBridgeE:
				// The E variants, Unknown and unlisted names all throw NotSupportedException.
				default:
					throw new NotSupportedException();
			}
		}
	}
}
