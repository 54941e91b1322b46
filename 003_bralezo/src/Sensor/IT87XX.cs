/*
 * Wraps two kinds of ITE environment controller from the Norrano.EnvironemntControl library.
 * IT87XX picks a driver by chip (IT8620F or IT8728F) and forwards fan tachometer, output-mode and
 * SmartGuardian calls to it. IT87XXH2R drives the IT8790F H2RAM smart fan with staged curves. Both
 * classes read fan speeds in the constructor and again on each Update, and publish them through
 * Fans, which is replaced as a whole array each time. Neither class keeps state beyond its driver
 * and the last Fans array, so a caller must call Update to see new speeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrano.EnvironemntControl.Sensor;
using NecChip = Norrano.EnvironemntControl.Sensor.Chip;

namespace bralezo.Sensor
{
    /// <summary>
    /// ITE Super I/O chips by their chip id.
    /// </summary>
    enum Chip : ushort
    {
        /// <summary>
        /// Unknown is 0 and matches no supported case, so passing it to either constructor throws
        /// NotSupportedException.
        /// </summary>
        Unknown = 0,
        IT8712F = 0x8712,
        IT8716F = 0x8716,
        IT8718F = 0x8718,
        IT8620F = 0x8620,
        IT8720F = 0x8720,
        IT8721F = 0x8721,
        IT8726F = 0x8726,
        IT8728F = 0x8728,
        IT8771E = 0x8771,
        IT8772E = 0x8772,
        IT8790F = 0x8790
    }

    /// <summary>
    /// The Super I/O configuration ports and the chip ids.
    /// </summary>
    static class Constants
    {
        public const ushort TEST_REGISTER_PORT_2E = 0x2E;
        public const ushort TEST_VALUE_PORT_2F = 0x2F;
        public const ushort TEST_REGISTER_PORT_4E = 0x4E;
        public const ushort TEST_VALUE_PORT_4F = 0x4F;
        /// <summary>
        /// The chip ids below repeat the Chip enum values as plain ushort constants, so either form
        /// names the same chip.
        /// </summary>
        public const ushort _IT8712F = 0x8712;
        public const ushort _IT8716F = 0x8716;
        public const ushort _IT8718F = 0x8718;
        public const ushort _IT8620F = 0x8620;
        public const ushort _IT8720F = 0x8720;
        public const ushort _IT8721F = 0x8721;
        public const ushort _IT8726F = 0x8726;
        public const ushort _IT8728F = 0x8728;
        public const ushort _IT8771E = 0x8771;
        public const ushort _IT8772E = 0x8772;
        public const ushort _IT8790F = 0x8790;
    }

    /// <summary>
    /// The environment controller of a primary Super I/O, driven through the chip drivers of
    /// Norrano.EnvironemntControl (IT8620 and IT8728 layouts); Fans holds one speed a tachometer,
    /// null for a disabled one, read when the wrapper is made and again on each Update.
    /// </summary>
    class IT87XX
    {
        /// <summary>
        /// The library driver chosen by the constructor; every member below reads through it or
        /// forwards to it.
        /// </summary>
        private readonly Norrano.EnvironemntControl.Sensor.IT87XX m_chip;

        public IT87XX(Chip chip, UInt16 environmentControllerAddress, UInt16 gpioAddress, Byte version)
        {
            // Only the IT8620F and IT8728F layouts are accepted, and IT8620F is handed to the
            // library as its IT8620E chip value. Any other Chip, including Unknown, throws before
            // a driver exists.
            switch (chip)
            {
                case Chip.IT8620F: m_chip = new IT8620(NecChip.IT8620E, environmentControllerAddress, gpioAddress, version); break;
                case Chip.IT8728F: m_chip = new IT8728(NecChip.IT8728F, environmentControllerAddress, gpioAddress, version); break;
                default: throw new NotSupportedException();
            }
            // Filling Fans here means Fans is never null once construction succeeds.
            Update();
        }

        /// <summary>
        /// These counts and the PWM maximum are passed through from the driver unchanged; the two
        /// register counts come from separate driver properties.
        /// </summary>
        public int MaxFanControlRegister { get { return m_chip.FanControlRegisterCount; } }
        public int MaxActualFanControlRegister { get { return m_chip.ActualFanControlRegisterCount; } }
        public int MaxPwmValue { get { return m_chip.MaxPwmValue; } }
        public float?[] Fans { get; private set; }

        public void Update()
        {
            // The driver is refreshed first, so the speed list and enable bits below are read
            // after its Update.
            m_chip.Update();
            List<float> speeds = new List<float>();
            m_chip.GetFanHardwareMonitorDatas(ref speeds);
            // ToArray runs the lazy Select at once, so each tachometer's enable status is queried
            // during this Update, by its position i in the speed list. Example: speeds {1350, 900,
            // 0} with the tachometer at index 2 disabled give Fans {1350, 900, null}.
            Fans = speeds.Select((speed, i) =>
            {
                bool enabled;
                m_chip.GetFanTachometerEnableStatus((Byte)i, out enabled);
                return enabled ? speed : (float?)null;
            }).ToArray();
        }

        /// <summary>
        /// These methods forward unchanged to the driver; GetFanCtrlOutputSelection forwards to the
        /// driver's GetFanControlOutputModeSelection.
        /// </summary>
        public void GetFanTachometerEnableStatus(Byte index, out bool pEnabled) { m_chip.GetFanTachometerEnableStatus(index, out pEnabled); }
        public void GetFanTachometerEnableStatus(out bool t1, out bool t2, out bool t3) { m_chip.GetFanTachometerEnableStatus(out t1, out t2, out t3); }
        public void EnableFanTachometer(bool t1, bool t2, bool t3) { m_chip.EnableFanTachometer(t1, t2, t3); }
        public void GetFanTachometer4And5EnableStatus(out bool t4, out bool t5) { m_chip.GetFanTachometer4And5EnableStatus(out t4, out t5); }
        public void EnableFanTachometer4And5(bool t4, bool t5) { m_chip.EnableFanTachometer4And5(t4, t5); }
        public void GetFanCtrlOutputSelection(Byte index, out FanControlOutputModeSelection pMode) { m_chip.GetFanControlOutputModeSelection(index, out pMode); }
        public void SetFanSmartGuardianConfig(int index, ref SmartGuardianFanConfig config) { m_chip.SetFanSmartGuardianConfig(index, ref config); }
        public void GetFanSmartGuardianConfig(int index, ref SmartGuardianFanConfig config) { m_chip.GetFanSmartGuardianConfig(index, ref config); }
    }

    /// <summary>
    /// The smart fan controller in the H2RAM window of a secondary IT8790F, driven through
    /// Norrano.EnvironemntControl's ITH2RamSmartFan; each curve has two or three slope stages.
    /// </summary>
    class IT87XXH2R
    {
        private readonly ITH2RamSmartFan m_controller;

        public IT87XXH2R(Chip chip, UInt16 environmentControllerAddress, UInt16 gpioAddress, UInt16 h2ramAddressBits, Byte version)
        {
            // Only IT8790F is accepted; any other chip throws before a library object is created.
            if (chip != Chip.IT8790F) throw new NotSupportedException();
            m_controller = new ITH2RamSmartFan(NecChip.IT8790F, environmentControllerAddress, gpioAddress, h2ramAddressBits, version);
            // An unsupported H2RAM controller also throws, so a constructed instance always holds
            // a supported controller before Update fills Fans.
            if (!m_controller.Supported) throw new NotSupportedException();
            Update();
        }

        public int MaxFanControlRegister { get { return m_controller.FanControlRegisterCount; } }
        public float?[] Fans { get; private set; }

        public void Update()
        {
            m_controller.Update();
            List<float> speeds = new List<float>();
            m_controller.GetFanHardwareMonitorDatas(ref speeds);
            // There is no enable check here: every speed becomes a non-null entry, unlike
            // IT87XX.Fans.
            Fans = speeds.Select(speed => (float?)speed).ToArray();
        }

        public void SetFanSmartGuardianConfig(int index, ref SmartGuardianFanConfig stage1, ref SmartGuardianFanConfig stage2)
        {
            // Stages are added in the order stage1, stage2, giving a two-stage curve; the
            // three-stage overload below adds stage3 last.
            SmartGuardianFanConfigCollection stages = new SmartGuardianFanConfigCollection { stage1, stage2 };
            m_controller.SetFanSmartGuardianConfig(index, ref stages);
        }

        public void SetFanSmartGuardianConfig(int index, ref SmartGuardianFanConfig stage1, ref SmartGuardianFanConfig stage2, ref SmartGuardianFanConfig stage3)
        {
            SmartGuardianFanConfigCollection stages = new SmartGuardianFanConfigCollection { stage1, stage2, stage3 };
            m_controller.SetFanSmartGuardianConfig(index, ref stages);
        }

        /// <summary>
        /// Passes a single PWM value to the controller instead of a staged curve.
        /// </summary>
        public void SetFanSmartGuardianConfig(int index, int pwmValue)
        {
            m_controller.SetFanSmartGuardianConfig(index, pwmValue);
        }

        public void GetFanSmartGuardianConfig(int index, ref SmartGuardianFanConfig stage1, ref SmartGuardianFanConfig stage2)
        {
            // Read always takes three refs, so this throwaway config fills the third slot; any
            // third stage copied into it is discarded.
            SmartGuardianFanConfig unused = new SmartGuardianFanConfig();
            Read(index, 2, ref stage1, ref stage2, ref unused);
        }

        public void GetFanSmartGuardianConfig(int index, ref SmartGuardianFanConfig stage1, ref SmartGuardianFanConfig stage2, ref SmartGuardianFanConfig stage3)
        {
            Read(index, 3, ref stage1, ref stage2, ref stage3);
        }

        /// <summary>
        /// SetCalibrationPwm and ResetCalibrationPwm forward straight to the controller.
        /// </summary>
        public void SetCalibrationPwm(Byte startPwm) { m_controller.SetCalibrationPwm(startPwm); }
        public void ResetCalibrationPwm() { m_controller.ResetCalibrationPwm(); }

        /// <summary>
        /// Asks the library for stageCount stages and copies back as many as it returned, in order.
        /// Slots beyond the returned count keep the caller's values. Example: asking for 3 stages
        /// and getting 2 back leaves stage3 as it was passed in.
        /// </summary>
        private void Read(int index, int stageCount, ref SmartGuardianFanConfig stage1, ref SmartGuardianFanConfig stage2, ref SmartGuardianFanConfig stage3)
        {
            SmartGuardianFanConfigCollection stages = new SmartGuardianFanConfigCollection();
            m_controller.GetFanSmartGuardianConfig(index, stageCount, ref stages);
            if (stages.Count > 0) stage1 = stages[0];
            if (stages.Count > 1) stage2 = stages[1];
            if (stages.Count > 2) stage3 = stages[2];
        }
    }
}
