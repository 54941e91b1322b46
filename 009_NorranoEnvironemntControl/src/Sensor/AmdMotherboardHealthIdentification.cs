/*
 * Health identifiers with explicit values; MHID_Unknown 0 is the default.
 */
namespace Norrano.EnvironemntControl.Sensor
{
    public enum AmdMotherboardHealthIdentification
    {
        MHID_Unknown = 0,

        MHID_B001 = 45057,

        MHID_B003 = 45058,

        MHID_B002 = 45059,
    }
}
