/*
 * Scans a collection of monitored readings for values that are not above zero, skipping frequency
 * and fan readings. The first overload reports voltage and temperature together. The second checks
 * only one chosen sensor type. Each overload stops at the first match that settles its flags.
 */
using System;

namespace Norrano.EnvironemntControl.HwMonitor
{
    public static class AnalyzeHardwareMonitorData
    { 
        public static void IsAnyZero(
            ref HardwareMonitoredDataCollection sourceDatas,
            out bool pbVoltageHasZero, out bool pbTemperatureHasZero)
        {
            pbVoltageHasZero = false;
            pbTemperatureHasZero = false;
            if (sourceDatas.Count == 0) return;

            foreach (HardwareMonitoredData hwmonitoredData in sourceDatas)
            {
                if (hwmonitoredData.Type == SensorTypes.Frequency) continue;
                if (hwmonitoredData.Type == SensorTypes.Fan) continue;

                // Only readings above zero pass here. So the voltage flag is set for zero or
                // negative values, but the temperature flag needs exactly zero. A reading of -5
                // degrees leaves it false.
                if (hwmonitoredData.Value > 0) continue;
                if (hwmonitoredData.Type == SensorTypes.Voltage) pbVoltageHasZero = true;
                if (hwmonitoredData.Type == SensorTypes.Temperature && hwmonitoredData.Value == 0) pbTemperatureHasZero = true;

                // Both flags can only become true, so once both are set, further readings cannot
                // change the result.
                if (pbVoltageHasZero && pbTemperatureHasZero) break;
            }
        }

        public static void IsAnyZero(
            SensorTypes targetType,
            ref HardwareMonitoredDataCollection sourceDatas,
            out bool pbValueHasZero)
        {
            pbValueHasZero = false;
            if (sourceDatas.Count == 0) return;
            foreach (HardwareMonitoredData hwmonitoredData in sourceDatas)
            {
                if (hwmonitoredData.Type != targetType) continue;
                // Zero or a negative value of the target type counts as a hit. A reading of -1
                // sets the flag just as 0 does.
                if (hwmonitoredData.Value > 0) continue;
                pbValueHasZero = true;
                break;
            }
        }
    }
}
