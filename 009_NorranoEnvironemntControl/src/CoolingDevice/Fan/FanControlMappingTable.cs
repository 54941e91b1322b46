/*
 * Keeps a list of fan temperature inputs filled through Add. It also holds two integer lists for
 * virtual-to-physical tachometer and fan-control indexes, which start empty.
 */
using Norrano.EnvironemntControl.Sensor;
using System.Collections.Generic;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan
{
	internal class FanControlMappingTable
	{
		private List<FanTemperatureInput> m_temperatureInputTable;

		private List<int> m_fanTachometerVirtual2physicalTable;

		private List<int> m_fanControlVirtual2physicalTable;

		public FanControlMappingTable()
		{
			m_temperatureInputTable = new List<FanTemperatureInput>();
			m_fanTachometerVirtual2physicalTable = new List<int>(0);
			m_fanControlVirtual2physicalTable = new List<int>(0);
		}

		public void Add(FanTemperatureInput newTemperatureInput)
		{
			m_temperatureInputTable.Add(newTemperatureInput);
		}

		public void GetTemperature(int index, out FanTemperatureInput pTemperatureInput)
		{
			// Returns Unknown for every index without reading the stored inputs.
			pTemperatureInput = FanTemperatureInput.Unknown;
		}
	}
}
