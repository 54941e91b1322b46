
/*
 * Declares enums for preference options and smart fan levels, numbered from zero.
 */
namespace bralezo
{
    public enum PreferencesOption : int
    {
        Overclock = 0,
        SmartFan,
        ApplyButton
    }
    public enum SMART_FAN_LEVEL
    {
        Unknow = 0,
        Silent,
        Standard,
        Extreme
    }
}
