/*
 * Counts the fans reported by HwMonitorSmi and, when a chip whose ID appears in DetectIT87's
 * switch is found on the 2E port, reads or sets its fan tachometer enables through the IT87XX
 * wrapper. The constructor stores FanCount and then probes each register/value port pair. The
 * shared registerPort and valuePort fields carry the current pair into IT87Enter, Select,
 * ReadByte, ReadWord and IT87Exit. Each public tachometer method returns early, leaving any
 * outputs false, when no chip was found or FanCount is 0.
 */
using System;
using Interop.gbtlib;
using bralezo.Sensor;

namespace bralezo
{
    public class FanSwitchControl
    {
        protected const byte CONFIGURATION_CONTROL_REGISTER = 0x02;
        protected const byte DEVCIE_SELECT_REGISTER = 0x07;
        protected const byte CHIP_ID_REGISTER = 0x20;
        protected const byte CHIP_REVISION_REGISTER = 0x21;
        protected const byte BASE_ADDRESS_REGISTER = 0x60;
        protected const byte IT87_ENVIRONMENT_CONTROLLER_LDN = 0x04;
        protected const byte IT87_GPIO_LDN = 0x07;
        protected const byte IT87_CHIP_VERSION_REGISTER = 0x22;
        protected const byte IT87_SHARE_MEMORY_FLASH_INTERFACE_CONFIGURATION_REGISTER = 0x0f;
        /// <summary>
        /// Paired by index with VALUE_PORTS; the constructor walks both arrays together.
        /// </summary>
        protected readonly ushort[] REGISTER_PORTS = new ushort[] { Constants.TEST_REGISTER_PORT_2E, Constants.TEST_REGISTER_PORT_4E };
        protected readonly ushort[] VALUE_PORTS = new ushort[] { Constants.TEST_VALUE_PORT_2F, Constants.TEST_VALUE_PORT_4F };
        /// <summary>
        /// Holds the current port pair, which is assigned before each probe and read by every raw
        /// I/O helper.
        /// </summary>
        protected ushort registerPort;
        protected ushort valuePort;
        /// <summary>
        /// Assigned only by DetectIT87. A null value means no matching chip was found.
        /// </summary>
        private IT87XX m_iteMgr;

        public FanSwitchControl()
        {
            HwMonitoredDataCollection monitorData = new HwMonitoredDataCollection();
            HwMonitorSmi hwMonitorSmi = new HwMonitorSmi();

            // Fills monitorData with fan readings, of which only the count is kept.
            hwMonitorSmi.GetCurrentMonitoredData(SENSOR_TYPE.Fan, ref monitorData);

            FanCount = monitorData.Count;
            
            // DetectIT87 returns immediately for any port other than 2E, so only that pair can
            // create m_iteMgr.
            for (int i = 0; i < REGISTER_PORTS.Length; ++i)
            {
                registerPort = REGISTER_PORTS[i];
                valuePort = VALUE_PORTS[i];

                DetectIT87();
            }
        }

        public int FanCount
        {
            get;
            set;
        }

        /// <summary>
        /// The outputs are cleared first so that the early returns still yield false.
        /// </summary>
        public void GetFanTachometerEnableStatus(out Boolean fanTac1Enable, out Boolean fanTac2Enable, out Boolean fanTac3Enable)
        {
            fanTac1Enable = false;
            fanTac2Enable = false;
            fanTac3Enable = false;

            if (m_iteMgr == null) return;
            if (FanCount == 0) return;

            m_iteMgr.GetFanTachometerEnableStatus(out fanTac1Enable, out fanTac2Enable, out fanTac3Enable);
        }

        public void EnableFanTachometerEnableStatus(Boolean fanTac1Enable, Boolean fanTac2Enable, Boolean fanTac3Enable)
        {
            if (m_iteMgr == null) return;
            if (FanCount == 0) return;

            m_iteMgr.EnableFanTachometer(fanTac1Enable, fanTac2Enable, fanTac3Enable);
        }

        public void GetFanTachometer4And5EnableStatus(out Boolean fanTac4Enable, out Boolean fanTac5Enable)
        {
            fanTac4Enable = false;
            fanTac5Enable = false;

            if (m_iteMgr == null) return;
            if (FanCount == 0) return;

            m_iteMgr.GetFanTachometer4And5EnableStatus(out fanTac4Enable, out fanTac5Enable);
        }

        public void EnableFanTachometer4And5(Boolean fanTac4Enable, Boolean fanTac5Enable)
        {
            if (m_iteMgr == null) return;
            if (FanCount == 0) return;

            m_iteMgr.EnableFanTachometer4And5(fanTac4Enable, fanTac5Enable);
        }

        
        /// <summary>
        /// Sets the tachometers from FanCount. A count of 2 enables tachometers 1 and 2; 3 or 6
        /// enables 1 to 3; 4 enables 1 to 3 plus 4. In each of those cases tachometer 5 is turned
        /// off. Counts of 5, 7 or any other value change nothing.
        /// </summary>
        public void SetupFanTachometers()
        {
            if (m_iteMgr == null) return;
            if (FanCount == 0) return;

            switch (FanCount)
            {
                case 2:
                    m_iteMgr.EnableFanTachometer(true, true, false);
                    m_iteMgr.EnableFanTachometer4And5(false, false);
                    break;
                case 3:
                case 6:
                    m_iteMgr.EnableFanTachometer(true, true, true);
                    m_iteMgr.EnableFanTachometer4And5(false, false);
                    break;
                case 4:
                    m_iteMgr.EnableFanTachometer(true, true, true);
                    m_iteMgr.EnableFanTachometer4And5(true, false);
                    break;
                case 5:
                case 7:
                    break;
            }
        }

        /// <summary>
        /// Writes a four-byte sequence to the register port. The two known ports differ only in the
        /// last byte, and any other port gets no sequence at all.
        /// </summary>
        protected void IT87Enter()
        {
            if (registerPort == Constants.TEST_REGISTER_PORT_2E)
            {
                NativeYccMethods.gb_outp(registerPort, 0x87);
                NativeYccMethods.gb_outp(registerPort, 0x01);
                NativeYccMethods.gb_outp(registerPort, 0x55);
                NativeYccMethods.gb_outp(registerPort, 0x55);
            }
            else if (registerPort == Constants.TEST_REGISTER_PORT_4E)
            {
                NativeYccMethods.gb_outp(registerPort, 0x87);
                NativeYccMethods.gb_outp(registerPort, 0x01);
                NativeYccMethods.gb_outp(registerPort, 0x55);
                NativeYccMethods.gb_outp(registerPort, 0xAA);
            }
        }

        /// <summary>
        /// Writes 0x02 to CONFIGURATION_CONTROL_REGISTER through the current port pair. It pairs
        /// with IT87Enter.
        /// </summary>
        protected void IT87Exit()
        {
            NativeYccMethods.gb_outp(registerPort, CONFIGURATION_CONTROL_REGISTER);
            NativeYccMethods.gb_outp(valuePort, 0x02);
        }

        /// <summary>
        /// Runs only for the 2E port and maps the chip ID through the switch. It reads the two base
        /// addresses twice with a 1 ms pause, plus the low nibble of register 0x22, which equals
        /// IT87_CHIP_VERSION_REGISTER. m_iteMgr is created only if both addresses pass: the reads
        /// must match, the value must be at least 0x100, and no 0xF007 bit may be set.
        /// </summary>
        protected bool DetectIT87()
        {
            Boolean result = false;
            UInt16 fanC0SpValue1 = 0x0000;
            UInt16 fanC0SpValue2 = 0x0000;
            Byte fanC0CtrlVersion = 0x00;

            UInt16 fanC1SpValue1 = 0x0000;
            UInt16 fanC1SpValue2 = 0x0000;

            if (registerPort != Constants.TEST_REGISTER_PORT_2E) return result;

            IT87Enter();

            UInt16 chipId = ReadWord(CHIP_ID_REGISTER);
            Chip chip;
            switch (chipId)
            {
                case Constants._IT8712F: chip = Chip.IT8712F; break;
                case Constants._IT8716F: chip = Chip.IT8716F; break;
                case Constants._IT8718F: chip = Chip.IT8718F; break;
                case Constants._IT8620F: chip = Chip.IT8620F; break;
                case Constants._IT8720F: chip = Chip.IT8720F; break;
                case Constants._IT8721F: chip = Chip.IT8721F; break;
                case Constants._IT8726F: chip = Chip.IT8726F; break;
                case Constants._IT8728F: chip = Chip.IT8728F; break;
                case Constants._IT8771E: chip = Chip.IT8771E; break;
                case Constants._IT8772E: chip = Chip.IT8772E; break;
                default: chip = Chip.Unknown; break;
            }
            // An unknown ID of 0 or 0xffff returns without calling IT87Exit; any other unknown ID
            // calls IT87Exit first.
            if (chip == Chip.Unknown)
            {
                switch (chipId)
                {
                    case 0:
                    case 0xffff:
                        return result;
                    default:
                        IT87Exit();
                        return result;
                }
            }

            Select(IT87_ENVIRONMENT_CONTROLLER_LDN);
            fanC0SpValue1 = ReadWord(BASE_ADDRESS_REGISTER);
            System.Threading.Thread.Sleep(1);
            fanC0SpValue2 = ReadWord(BASE_ADDRESS_REGISTER);

            fanC0CtrlVersion = (Byte)(ReadByte(0x22) & 0x0F);

            Select(IT87_GPIO_LDN);
            fanC1SpValue1 = ReadWord(BASE_ADDRESS_REGISTER + 2);
            System.Threading.Thread.Sleep(1);
            fanC1SpValue2 = ReadWord(BASE_ADDRESS_REGISTER + 2);

            IT87Exit();

            if ((fanC0SpValue1 != fanC0SpValue2) ||
                (fanC0SpValue1 < 0x100) ||
                (fanC0SpValue1 & 0xF007) != 0)
            {
                return result;
            }

            if ((fanC1SpValue1 != fanC1SpValue2) ||
                (fanC1SpValue1 < 0x100) ||
                (fanC1SpValue1 & 0xF007) != 0)
            {
                return result;
            }

            m_iteMgr = new IT87XX(chip, (UInt16)fanC0SpValue1, (UInt16)fanC1SpValue1, fanC0CtrlVersion);
            result = true;

            return result;
        }

        /// <summary>
        /// Uses index/data access: the register number is written to registerPort and the value is
        /// read back from valuePort, so the port pair must already be set.
        /// </summary>
        protected Byte ReadByte(Byte register)
        {
            NativeYccMethods.gb_outp(registerPort, register);

            return NativeYccMethods.gb_inp(valuePort);
        }

        /// <summary>
        /// The high byte comes from register and the low byte from register + 1. For example, 0x12
        /// followed by 0x34 gives 0x1234.
        /// </summary>
        protected UInt16 ReadWord(Byte register)
        {
            return (UInt16)((UInt16)ReadByte(register) << 8 | ReadByte((Byte)(register + 0x1)));
        }

        /// <summary>
        /// Writes the logical device number through register 0x07, the same value as
        /// DEVCIE_SELECT_REGISTER. Later reads then apply to that device.
        /// </summary>
        protected void Select(Byte logicalDeviceNumber)
        {
            NativeYccMethods.gb_outp(registerPort, 0x07);
            NativeYccMethods.gb_outp(valuePort, logicalDeviceNumber);
        }
    }

}
