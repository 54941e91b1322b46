using System;
using System.Collections.Generic;

namespace Examples
{
    /// <summary>
    /// One example a library, run on the simulated machine: examples.exe &lt;library&gt;.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "ezflib": Ezflib(); return 0;
                default:
                    Console.WriteLine("usage: Examples.exe ezflib");
                    return 1;
            }
        }

        /// <summary>
        /// Board identity, the SMI data file, the setup items and the sensor readings.
        /// </summary>
        private static void Ezflib()
        {
            string model, biosVersion;
            new ezflib.BdrStructure().GetMotherboardInfo(out model, out biosVersion);
            Console.WriteLine("Board {0}, BIOS {1}", model, biosVersion);

            ezflib.EasyTableComWrapper table = new ezflib.EasyTableComWrapper();
            table.UpdateFile();
            Console.WriteLine("SMI data file: {0}", table.FilePath);

            List<ezflib.EasySetupDeviceDescription> items = new List<ezflib.EasySetupDeviceDescription>();
            new ezflib.EasySetupComWrapper().GetCurrentValue(ref items);
            foreach (ezflib.EasySetupDeviceDescription item in items)
                Console.WriteLine("Setup item {0}: current {1}, default {2} {3}{4}", item.Attribute.cApplicationId, item.CurrentValue, item.DefaultValue, item.SpecialString, item.UnitString);

            List<ezflib.EasyHealthDeviceDescription> readings = new List<ezflib.EasyHealthDeviceDescription>();
            new ezflib.EasyHealthComWrapper().GetCurrentValue(ref readings);
            foreach (ezflib.EasyHealthDeviceDescription reading in readings)
                Console.WriteLine("Sensor {0} ({1}): {2}", reading.DeviceUUID, (ezflib.EASY_HEALTH_DEVICE_TYPE)reading.Attribute.Classification, reading.Resolution == 0 ? 0 : (double)reading.CurrentValue / reading.Resolution);
        }
    }
}
