/*
 * Entry point that runs a fixed chain of calls into the Norrano library, each on a freshly created
 * object that is used once and then dropped.
 */
using System;


namespace mixinit
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // If any step fails, every later step is skipped, and the empty catch discards the
            // exception, so the process ends without reporting it.
            try
            {
                new Norrano.SystemManagement.WorkingDirectory(false).Change2ExeDirectory();

                Norrano.EnvironemntControl.EasyFunctions.EasyTableControl easyTableControl = new Norrano.EnvironemntControl.EasyFunctions.EasyTableControl();

                easyTableControl.UpdateSmiDataFile();

                Norrano.EnvironemntControl.Mainboard.MotherboardVerification tmpInfoWindowsRegistry = new Norrano.EnvironemntControl.Mainboard.MotherboardVerification("ThermalConsole");

                tmpInfoWindowsRegistry.CreateHardwareRegInfo();

                Norrano.EnvironemntControl.CoolingDevice.Fan.FanSwitchControl fanSwitchControl = new Norrano.EnvironemntControl.CoolingDevice.Fan.FanSwitchControl();

                fanSwitchControl.SetupFanTachometers();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
