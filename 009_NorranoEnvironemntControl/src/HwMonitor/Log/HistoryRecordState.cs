/*
 * Log recording states; Stop is 0 and so the default value.
 */
namespace Norrano.EnvironemntControl.HwMonitor.Log
{
    public enum HistoryRecordState
    {        
        Stop,
        Recording,
        Pause,
        Resume,
    }
}
