/*
 * Declares the numeric codes for health device kinds and the application IDs that identify each
 * reading.
 */
using Interop.gbtlib;

namespace ezflib
{
    /// <summary>
    /// The values run from 0 to 3 with no gaps.
    /// </summary>
    public enum EASY_HEALTH_DEVICE_TYPE
    {
        Voltage = 0,
        Thermal = 1,
        Fan = 2,
        Instruction = 3,
    };
    /// <summary>
    /// The numbering is not contiguous. 11 to 15 and 26 to 31 are unused. The entries from 256
    /// onward form a separate block of digital voltage, current, phase, temperature and state
    /// readings, five of each kind.
    /// </summary>
    public enum EASY_HEALTH_APPLICATION_ID
    {
        VCORE = 1,
        VSA = 2,
        VCC3 = 3,
        VCC = 4,
        VP12 = 5,
        VBAT = 6,
        VDDR15_CH_AB = 7,
        VDDR15_CH_CD = 8,
        CPU_TIN1=9,
        PCH_TIN1=10,
        SYSTEM_TEMPERATURE_1 = 16,
        SYSTEM_TEMPERATURE_2 = 17,
        SYSTEM_TEMPERATURE_3 = 18,
        SYSTEM_TEMPERATURE_4 = 19,
        CPU_FAN = 20,
        SYSTEM_FAN_1 = 21,
        SYSTEM_FAN_2 = 22,
        SYSTEM_FAN_3 = 23,
        SYSTEM_FAN_4 = 24,
        SYSTEM_FAN_5 = 25,
        SYSTEM_FAN_6 = 32,
        POWER_FAN_1 = 33,
        POWER_FAN_2 = 34,
        POWER_FAN_3 = 35,
        POWER_FAN_4 = 36,
        /// <summary>
        /// From here the five rails repeat in the same order for each reading kind, so each kind's
        /// block starts 5 above the previous one. For example, VCORE is 256 for voltage and 261 for
        /// current.
        /// </summary>
        DIGITAL_VCORE_VOLT = 256,
        DIGITAL_VSA_VOLT = 257,
        DIGITAL_VDD1_VOLT = 258,
        DIGITAL_VDD2_VOLT = 259,
        DIGITAL_VTT_VOLT = 260,
        DIGITAL_VCORE_IOUT = 261,
        DIGITAL_VSA_IOUT = 262,
        DIGITAL_VDD1_IOUT = 263,
        DIGITAL_VDD2_IOUT = 264,
        DIGITAL_VTT_IOUT = 265,
        DIGITAL_VCORE_PHASE = 266,
        DIGITAL_VSA_PHASE = 267,
        DIGITAL_VDD1_PHASE = 268,
        DIGITAL_VDD2_PHASE = 269,
        DIGITAL_VTT_PHASE = 270,
        DIGITAL_VCORE_TEMPERATURE = 271,
        DIGITAL_VSA_TEMPERATURE = 272,
        DIGITAL_VDD1_TEMPERATURE = 273,
        DIGITAL_VDD2_TEMPERATURE = 274,
        DIGITAL_VTT_TEMPERATURE = 275,
        DIGITAL_VCORE_STATE = 276,
        DIGITAL_VSA_STATE = 277,
        DIGITAL_VDD1_STATE = 278,
        DIGITAL_VDD2_STATE = 279,
        DIGITAL_VTT_STATE = 280,
    }
}
