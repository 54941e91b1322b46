/*
 * OnOffMode, ManualMode and DutyMode all equal 0, and SmartGuardianMode is 1.
 */
namespace Norrano.EnvironemntControl.Sensor
{
    public enum FanControlOutputModeSelection
    {
        OnOffMode,
        ManualMode = OnOffMode,
        DutyMode = OnOffMode,
        SmartGuardianMode
    }
}
