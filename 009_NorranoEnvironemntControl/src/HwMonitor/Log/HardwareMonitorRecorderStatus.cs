/*
 * Carries a recorder's status as EventArgs: begin and end times, remaining time, and integer
 * Interval and Duration whose units are not stated here.
 */
using System;
//---------------------------------------------------------------
namespace Norrano.EnvironemntControl.HwMonitor.Log
{
    public class HardwareMonitorRecorderStatus : EventArgs
    {
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        public TimeSpan RemainTime { get; set; }
        public int Interval { get; set; }
        public int Duration { get; set; }
    }
}
