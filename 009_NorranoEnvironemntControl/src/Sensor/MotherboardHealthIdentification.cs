/*
 * Motherboard health identifiers with explicit values, and MHID_Unknown as 0.
 */
namespace Norrano.EnvironemntControl.Sensor
{
    public enum MotherboardHealthIdentification
    {
        MHID_Unknown = 0,
        MHID_A001 = 40961,
        MHID_A002 = 40962,
        MHID_B001 = 45057,
        MHID_B002 = 45058,
        MHID_B003 = 45059,
        MHID_C001 = 49153,
        MHID_C002 = 49154,
        MHID_C003 = 49155,
        MHID_D001 = 53249,
        /// <summary>
        /// MHID_A003 to MHID_A005 come after MHID_D001 but have smaller values, so declaration
        /// order differs from value order. Enum.GetValues returns members sorted by value, not as
        /// declared.
        /// </summary>
        MHID_A003 = 40963,
        MHID_A004 = 40964,
        MHID_A005 = 40965,
        MHID_E001 = 57345,
        MHID_E002 = 57346,
        MHID_E003 = 57347,
        MHID_E004 = 57348,
        MHID_E005 = 57349,
        MHID_E006 = 57350,
        MHID_E007 = 57351,
        MHID_E008 = 57352,
        MHID_E009 = 57353,
        MHID_F001 = 61441
    }
}
