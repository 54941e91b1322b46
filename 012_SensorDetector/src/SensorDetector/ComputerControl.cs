/*
 * Reboot starts shutdown.exe with /r /t 0, a restart with no delay, without a console window, and
 * returns without waiting for it.
 */
using System.Diagnostics;

namespace SensorDetector
{
    /// <summary>
    /// Restarts the computer.
    /// </summary>
    public class ComputerControl
    {
        public void Reboot()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("shutdown.exe", "/r /t 0");
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            Process.Start(startInfo);
        }
    }
}
