/*
 * Runs one demonstration, chosen by the first command-line argument, and prints what the library
 * calls return. Main maps the argument to a static method. Each method builds the library objects
 * it needs, calls them in a fixed order and writes the results to the console. Some of them also
 * write settings back, such as a fan curve, an overclock profile or a Bluetooth device. The
 * methods share no state, so each run starts from new objects.
 */
using System;
using System.Collections.Generic;

namespace Examples
{
    /// <summary>
    /// One example a library, run on the simulated machine: examples.exe &lt;library&gt;.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Returns the exit code: 0 after a demonstration has run, 1 when the argument is missing
        /// or is not one of the listed names. Exceptions from the library calls are not caught, so
        /// they end the process instead of producing a code.
        /// </summary>
        private static int Main(string[] args)
        {
            // With no arguments the empty string is switched on; it matches no case and so reaches
            // the usage line. Matching is ordinal and case-sensitive, so "EZFLIB" also prints the
            // usage line.
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "ezflib": Ezflib(); return 0;
                case "environment": EnvironmentControl(); return 0;
                case "bralezo": Bralezo(); return 0;
                case "overclock": Overclock(); return 0;
                case "etlib": Etlib(); return 0;
                case "hwobj": HwObj(); return 0;
                case "autogreen": AutoGreen(); return 0;
                case "hclib": HcLib(); return 0;
                default:
                    Console.WriteLine("usage: Examples.exe ezflib|environment|bralezo|overclock|etlib|hwobj|autogreen|hclib");
                    return 1;
            }
        }

        /// <summary>
        /// Board identity, the SMI data file, the setup items and the sensor readings.
        /// </summary>
        private static void Ezflib()
        {
            string model, biosVersion;
            // Both strings are filled only through the out parameters of GetMotherboardInfo.
            new ezflib.BdrStructure().GetMotherboardInfo(out model, out biosVersion);
            Console.WriteLine("Board {0}, BIOS {1}", model, biosVersion);

            ezflib.EasyTableComWrapper table = new ezflib.EasyTableComWrapper();
            // FilePath is read only after UpdateFile has run, so the printed path is whatever that
            // call left in the wrapper.
            table.UpdateFile();
            Console.WriteLine("SMI data file: {0}", table.FilePath);

            List<ezflib.EasySetupDeviceDescription> items = new List<ezflib.EasySetupDeviceDescription>();
            // The lists start empty and are passed by ref, so the wrapper may fill or replace
            // them; the loops print whatever comes back, and nothing when a list stays empty.
            new ezflib.EasySetupComWrapper().GetCurrentValue(ref items);
            foreach (ezflib.EasySetupDeviceDescription item in items)
                Console.WriteLine("Setup item {0}: current {1}, default {2} {3}{4}", item.Attribute.cApplicationId, item.CurrentValue, item.DefaultValue, item.SpecialString, item.UnitString);

            List<ezflib.EasyHealthDeviceDescription> readings = new List<ezflib.EasyHealthDeviceDescription>();
            new ezflib.EasyHealthComWrapper().GetCurrentValue(ref readings);
            // A reading is shown as CurrentValue divided by Resolution, so 3000 with resolution
            // 100 prints 30; a resolution of 0 prints 0 instead of dividing. Classification is
            // cast to the enum so that its name is printed.
            foreach (ezflib.EasyHealthDeviceDescription reading in readings)
                Console.WriteLine("Sensor {0} ({1}): {2}", reading.DeviceUUID, (ezflib.EASY_HEALTH_DEVICE_TYPE)reading.Attribute.Classification, reading.Resolution == 0 ? 0 : (double)reading.CurrentValue / reading.Resolution);
        }

        /// <summary>
        /// Tachometers set up, the fans and temperatures with their names, one fan curve, and the
        /// alert settings made from the live sensors.
        /// </summary>
        private static void EnvironmentControl()
        {
            Norrano.EnvironemntControl.CoolingDevice.Fan.FanSwitchControl switches = new Norrano.EnvironemntControl.CoolingDevice.Fan.FanSwitchControl();
            // The tachometers are set up before the counts are read.
            switches.SetupFanTachometers();
            // {0:X} prints HealthNumber in hexadecimal, so 255 prints FF.
            Console.WriteLine("Fan group {0:X}: {1} fans, {2} temperature inputs", switches.HealthNumber, switches.FanCount, switches.TemperatureInputCount);

            Norrano.EnvironemntControl.CoolingDevice.Fan.FanControl fans = new Norrano.EnvironemntControl.CoolingDevice.Fan.FanControl();
            List<float> temperatures = new List<float>(), speeds = new List<float>();
            // Both lists are filled by ref in one call. The names below are looked up by list
            // index, so speed i is printed with fan name i and temperature i with temperature name
            // i.
            fans.GetHardwareMonitorDatas(ref temperatures, ref speeds);
            for (int i = 0; i < speeds.Count; i++)
            {
                string name;
                fans.GetFanDisplayName(i, out name);
                // F0 rounds to whole numbers, so 1234.6 prints as 1235 RPM.
                Console.WriteLine("{0}: {1:F0} RPM", name, speeds[i]);
            }
            for (int i = 0; i < temperatures.Count; i++)
            {
                string name;
                fans.GetTemperatureDisplayName(i, out name);
                Console.WriteLine("{0}: {1} C", name, temperatures[i]);
            }
            Norrano.EnvironemntControl.Sensor.SmartGuardianFanConfig curve = new Norrano.EnvironemntControl.Sensor.SmartGuardianFanConfig();
            // Fills the new curve object with the settings of fan control 0.
            fans.GetProtectValue(0, ref curve);
            Console.WriteLine("Fan control 0 curve: start {0} C at PWM {1}, slope {2}, full speed at {3} C", curve.TemperatureLimitValueOfFanStart, curve.StartPWM, curve.Slope, curve.TemperatureLimitValueOfFanFullSpeed);

            int cycle = 0;
            List<Norrano.EnvironemntControl.HwMonitor.SystemAlert.SystemAlertDataConfig> fanAlerts = new List<Norrano.EnvironemntControl.HwMonitor.SystemAlert.SystemAlertDataConfig>();
            List<Norrano.EnvironemntControl.HwMonitor.SystemAlert.SystemAlertDataConfig> temperatureAlerts = new List<Norrano.EnvironemntControl.HwMonitor.SystemAlert.SystemAlertDataConfig>();
            // Fills the cycle value and both alert lists by ref, taking the limits from the live
            // sensors.
            new Norrano.EnvironemntControl.HwMonitor.SystemAlert.SystemAlertDataConfigManager().LoadAlertDefaultConfig(ref cycle, ref fanAlerts, ref temperatureAlerts);
            foreach (Norrano.EnvironemntControl.HwMonitor.SystemAlert.SystemAlertDataConfig alert in fanAlerts)
                Console.WriteLine("Alert when {0} is under {1} {2}", alert.Title, alert.CurrentLimitValue, alert.Unit);
        }

        /// <summary>
        /// Sensor readings from the firmware, the fan controls, and the standard preset curve on fan
        /// control 0.
        /// </summary>
        private static void Bralezo()
        {
            bralezo.HardwareMonitorControl monitor = new bralezo.HardwareMonitorControl();
            // The source type is set before any data is requested.
            monitor.Initialize(bralezo.HW_MONITOR_SOURCE_TYPE.SMI);
            bralezo.Sensor.HwMonitoredDataCollection readings = new bralezo.Sensor.HwMonitoredDataCollection();
            // The collection is passed by ref and is printed as the call leaves it, one line per
            // reading.
            monitor.GetCurrentMonitoredData(ref readings);
            foreach (bralezo.Sensor.HwMonitoredData reading in readings)
                Console.WriteLine("{0} {1}: {2} {3}", reading.Type, reading.Title, reading.Value, reading.Unit);

            bralezo.FanControl fans = new bralezo.FanControl();
            Console.WriteLine("{0} fan controls", fans.FanControlCount);
            Norrano.EnvironemntControl.Sensor.SmartGuardianFanConfig s1 = new Norrano.EnvironemntControl.Sensor.SmartGuardianFanConfig();
            Norrano.EnvironemntControl.Sensor.SmartGuardianFanConfig s2 = new Norrano.EnvironemntControl.Sensor.SmartGuardianFanConfig();
            // Fills the two curve points of the standard preset.
            new bralezo.FanControlProfileModulator().GetStandardModeProfile(ref s1, ref s2);
            // Writes both points to fan control 0. Because they are passed by ref, the values
            // printed afterwards are the ones left after this call.
            fans.SetProtectValue(0, ref s1, ref s2);
            Console.WriteLine("Standard curve on fan control 0: PWM {0} from {1} C, PWM {2} from {3} C", s1.StartPWM, s1.TemperatureLimitValueOfFanStart, s2.StartPWM, s2.TemperatureLimitValueOfFanStart);
        }

        /// <summary>
        /// The overclock items of each type with their values, the processor, and the profiles
        /// recreated and one applied.
        /// </summary>
        private static void Overclock()
        {
            bralezo.OverclockControl overclock = new bralezo.OverclockControl();
            // Enum.GetValues walks every OVERCLOCK_CONTROL_TYPE value, and each type gets a fresh
            // list, so items never carry over between types.
            foreach (bralezo.OVERCLOCK_CONTROL_TYPE type in Enum.GetValues(typeof(bralezo.OVERCLOCK_CONTROL_TYPE)))
            {
                List<bralezo.DataStructure.TunningConfigData> items = new List<bralezo.DataStructure.TunningConfigData>();
                overclock.GetData(type, ref items);
                foreach (bralezo.DataStructure.TunningConfigData item in items)
                    Console.WriteLine("{0} {1} ({2}): {3} {4}", type, item.Title, item.ApplicationId, item.CurrentValue, item.Unit);
            }

            bralezo.ProcessorInfo processor = new bralezo.ProcessorInfo();
            // The system information object is built around the same overclock object used above.
            new bralezo.SystemInfoControl(overclock).GetProcessorInfo(ref processor);
            Console.WriteLine("{0}: {1} cores, {2} threads, {3}", processor.Name, processor.CoreCount, processor.ThreadCount, processor.Instrcutions);

            // The profiles are recreated first, and then profile 1 is applied.
            overclock.RecreateProfiles();
            bool reboot;
            // reboot is printed exactly as this call returns it.
            overclock.SetDataFromProfile(1, out reboot);
            int profileIndex;
            // The index printed is the one reported after the profile was applied, not the 1 that
            // was requested.
            overclock.GetCurrentProfileIndex(out profileIndex);
            Console.WriteLine("Profile {0} applied, reboot {1}", profileIndex, reboot);
        }

        /// <summary>
        /// Quick boost set to its overclock mode, and the level read back.
        /// </summary>
        private static void Etlib()
        {
            // ini_OC runs before the level is read, so the printed level is the one after that
            // call; it is read from a new QuickBoostControl.
            new ET_LIB.OC_Cls().ini_OC();
            Console.WriteLine("Quick boost level: {0}", new bralezo.QuickBoost.QuickBoostControl().CurrentLevel);
        }

        /// <summary>
        /// The tuning tool's base clock and voltage support (GTuner.exe on the PATH).
        /// </summary>
        private static void HwObj()
        {
            HW_OBJ.Tune tune = new HW_OBJ.Tune();
            // Both values come straight from the Tune calls and are printed as returned.
            Console.WriteLine("Base clock {0} MHz, voltage tuner {1}", tune.Get_FSB(), tune.Get_Tuner_SUP());
        }

        /// <summary>
        /// The auto-logon settings, the Bluetooth devices in reach, and the first device bound to
        /// the user.
        /// </summary>
        private static void AutoGreen()
        {
            Norrano.AutoGreen.AutoGreenConfig config = new Norrano.AutoGreen.AutoGreenConfig();
            uint scanTime = 0;
            // scanTime starts at 0 and keeps that value unless the read fills it.
            config.ReadDeviceScanTime(ref scanTime);
            Console.WriteLine("User {0}, scan time {1} s, password on wake-up {2}", config.UserName, scanTime, config.IsEnableRequirePasswordOnWakeup());

            Norrano.AutoGreen.BluetoothControl radio = new Norrano.AutoGreen.BluetoothControl();
            // Init is called before the device list is requested.
            radio.Init();
            List<Norrano.AutoGreen.BluetoothDeviceInfo> devices = new List<Norrano.AutoGreen.BluetoothDeviceInfo>();
            radio.GetDeviceInfos(ref devices);
            foreach (Norrano.AutoGreen.BluetoothDeviceInfo device in devices)
                Console.WriteLine("{0} {1}: paired {2}", device.Name, device.Address, device.Authenticated);
            // Only the first device in the returned order is bound; when none are in reach, the
            // configuration is left unchanged.
            if (devices.Count > 0)
                config.WriteBluetoothDeviceInfo(devices[0].Name, devices[0].Address);
        }

        /// <summary>
        /// The home-cloud server started: its share folder, web port and router map, and a device
        /// bound through the login request that part 006 sends.
        /// </summary>
        private static void HcLib()
        {
            HCLIB.HC_CLass cloud = new HCLIB.HC_CLass();
            // The port is the string returned for a key path, a value name and "0" as the third
            // argument, and it is placed in the URL as is.
            string port = new NETWORK_LIB.MUT().Get_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\CloudStation\HOMECLOUD", "Web_Port", "0");
            Console.WriteLine("Share folder {0}, web port {1}", cloud.SFolder, port);
            cloud.Set_MAP();
            // Set_MAP and SCAN_ROUTER both run before Map_str is enumerated.
            cloud.SCAN_ROUTER();
            foreach (string map in cloud.Map_str)
                Console.WriteLine("Port map: {0}", map);
            // DownloadString sends an HTTP GET to the local server and blocks until the reply
            // arrives. If nothing answers on that port, it throws a WebException, which ends the
            // process.
            string reply = new System.Net.WebClient().DownloadString("http://127.0.0.1:" + port + "/Login.xml?Type=FB&FromDev=EXAMPLE");
            Console.WriteLine("Login: {0}", reply);
        }
    }
}
