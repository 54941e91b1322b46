/*
 * Numbers overclock profile slots one to five, with zero as unknown and six as the bound.
 */
using Microsoft.Win32;


namespace bralezo
{
    public enum OverclockProfileIndex : int
    {
        UnknownProfile = 0x00,
        Profile1  = 0x01,
        Profile2  = 0x02,
        Profile3  = 0x03,
        Profile4  = 0x04,
        Profile5  = 0x05,
        MaxProfile = 0x06,
    };
}
