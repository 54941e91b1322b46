using System;


namespace mixinit
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            try
            {
                // Switch to the executable's folder first so the later steps resolve any relative
                // file paths against it rather than the launcher's working directory.
                Norrano.EasyTune.SystemManagement.WorkingDirectory.ChangeToExeDirectory();

                Norrano.EasyTune.EasyFunctions.EasyTableControl easyTableControl = new Norrano.EasyTune.EasyFunctions.EasyTableControl();

                easyTableControl.UpdateSmiDataFile();

                Norrano.EasyTune.Mainboard.SystemInfoWindowsRegistry tmpInfoWindowsRegistry = new Norrano.EasyTune.Mainboard.SystemInfoWindowsRegistry("ThermalConsole");

                tmpInfoWindowsRegistry.Create();

                Norrano.EasyTune.Fan.FanSwitchControl fanSwitchControl = new Norrano.EasyTune.Fan.FanSwitchControl();

                fanSwitchControl.SetupFanTachometers();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
