/*
 * Declares two enums naming kinds of overclock and power control, numbered from zero in order.
 */
using System.Management;

using bralezo.DataStructure;
using bralezo.CPU;

namespace bralezo
{
    public enum OVERCLOCK_CONTROL_TYPE
    {
        Frequency,
        Graphic,
        Cores,
        Voltage
    }
    public enum POWER_CONTROL_TYPE
    {
        Frequency,
        Phase,
        Voltage
    }
}
