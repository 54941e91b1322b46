using System;
using System.Threading;
using Interop.gbtlib;

namespace Norrano.EnvironemntControl.Sensor
{
    /// <summary>
    /// Finds the ITE Super I/O chips: the primary at ports 0x2E/0x2F (IT8620E, IT8628E, IT8728F),
    /// the secondary at 0x4E/0x4F (IT8790F, IT8791E). Configuration mode is entered with the key
    /// 0x87 0x01 0x55 0x55 (0xAA for the secondary) and left by register 0x02; the chip id is
    /// registers 0x20-0x21, the environment controller's base address registers 0x60-0x61 of
    /// logical device 4, the GPIO base registers 0x62-0x63 of logical device 7, and the H2RAM
    /// address bits register 0xF6 of logical device 0x0F.
    /// </summary>
    class IT87XXFinder
    {
        #region Constant definitions
        private const UInt16 PRIMARY_INDEX_PORT = 0x2E;
        private const UInt16 SECONDARY_INDEX_PORT = 0x4E;
        private const Byte CONFIGURATION_CONTROL_REGISTER = 0x02;
        private const Byte LOGICAL_DEVICE_SELECT_REGISTER = 0x07;
        private const Byte CHIP_ID_REGISTER = 0x20;
        private const Byte CHIP_VERSION_REGISTER = 0x22;
        private const Byte BASE_ADDRESS_REGISTER = 0x60;
        private const Byte GPIO_BASE_ADDRESS_REGISTER = 0x62;
        private const Byte ACTIVATE_REGISTER = 0x30;
        private const Byte H2RAM_ADDRESS_REGISTER = 0xF6;
        private const Byte FSPI_CONFIGURATION_REGISTER = 0xF5;
        private const Byte ENVIRONMENT_CONTROLLER_LDN = 0x04;
        private const Byte GPIO_LDN = 0x07;
        private const Byte SHARE_MEMORY_FLASH_INTERFACE_LDN = 0x0F;
        #endregion

        /// <summary>
        /// The environment controller of the primary (true) or secondary (false) chip; null when
        /// none answers.
        /// </summary>
        public void Find(Boolean bPrimary, out IT87XX pEnvironmentController)
        {
            pEnvironmentController = null;
            Chip chip;
            UInt16 baseAddress, gpioAddress, h2ramAddressBits;
            Byte version;
            if (!Probe(bPrimary ? PRIMARY_INDEX_PORT : SECONDARY_INDEX_PORT, out chip, out baseAddress, out gpioAddress, out h2ramAddressBits, out version))
                return;

            IT87XX controller;
            switch (chip)
            {
                case Chip.IT8620E:
                case Chip.IT8628E: controller = new IT8620(chip, baseAddress, gpioAddress, version); break;
                case Chip.IT8728F: controller = new IT8728(chip, baseAddress, gpioAddress, version); break;
                case Chip.IT8790F:
                case Chip.IT8791E: controller = new IT8790(chip, baseAddress, gpioAddress, version); break;
                default: return;
            }
            if (controller.MaxPwmValue > 0)
                pEnvironmentController = controller;
        }

        /// <summary>
        /// The smart fan controller in the secondary chip's H2RAM; null when none answers.
        /// </summary>
        public void Find(out ITH2RamSmartFan pH2RamController)
        {
            pH2RamController = null;
            Chip chip;
            UInt16 baseAddress, gpioAddress, h2ramAddressBits;
            Byte version;
            if (!Probe(SECONDARY_INDEX_PORT, out chip, out baseAddress, out gpioAddress, out h2ramAddressBits, out version))
                return;
            if (chip != Chip.IT8790F && chip != Chip.IT8791E)
                return;

            ITH2RamSmartFan controller = new ITH2RamSmartFan(chip, baseAddress, gpioAddress, h2ramAddressBits, version);
            if (controller.Supported)
                pH2RamController = controller;
        }

        /// <summary>
        /// The sub-zero temperature reader of a secondary IT8791E; null when there is none.
        /// </summary>
        public void Find(out IT879XSubzero pSubzeroReader)
        {
            pSubzeroReader = null;
            Chip chip;
            UInt16 baseAddress, gpioAddress, h2ramAddressBits;
            Byte version;
            if (Probe(SECONDARY_INDEX_PORT, out chip, out baseAddress, out gpioAddress, out h2ramAddressBits, out version) && chip == Chip.IT8791E)
                pSubzeroReader = new IT879XSubzero(chip, (UInt32)(baseAddress + Isa.ADDRESS_REGISTER_OFFSET), (UInt32)(baseAddress + Isa.DATA_REGISTER_OFFSET));
        }

        /// <summary>
        /// Lends the secondary chip's flash interface (logical device 0x0F) to the fan controller:
        /// bActivate sets its activate register, bFanControl bit 0 of its register 0xF5.
        /// </summary>
        public void EnableFSPI4Secondary(Boolean bActivate, Boolean bFanControl)
        {
            if (!Enter(SECONDARY_INDEX_PORT)) return;
            Select(SECONDARY_INDEX_PORT, SHARE_MEMORY_FLASH_INTERFACE_LDN);
            Write(SECONDARY_INDEX_PORT, ACTIVATE_REGISTER, (Byte)(bActivate ? 0x01 : 0x00));
            Byte value = Read(SECONDARY_INDEX_PORT, FSPI_CONFIGURATION_REGISTER);
            Write(SECONDARY_INDEX_PORT, FSPI_CONFIGURATION_REGISTER, (Byte)(bFanControl ? value | 0x01 : value & 0xFE));
            Exit(SECONDARY_INDEX_PORT);
        }

        /// <summary>
        /// Puts the secondary controller's three fan controls in SmartGuardian mode (true) or
        /// software mode (false).
        /// </summary>
        public void EnableSmartFanControl4Secondary(Boolean bEnable)
        {
            IT87XX secondary;
            Find(false, out secondary);
            if (secondary != null)
                secondary.EnableSmartGuardianMode(bEnable);
        }

        #region Configuration space
        private Boolean Probe(UInt16 indexPort, out Chip pChip, out UInt16 pBaseAddress, out UInt16 pGpioAddress, out UInt16 pH2RamAddressBits, out Byte pVersion)
        {
            pChip = Chip.Unknown;
            pBaseAddress = pGpioAddress = pH2RamAddressBits = 0;
            pVersion = 0;
            if (!Enter(indexPort)) return false;

            UInt16 chipId = ReadWord(indexPort, CHIP_ID_REGISTER);
            if (Enum.IsDefined(typeof(Chip), chipId) && chipId != 0)
            {
                pChip = (Chip)chipId;
                pVersion = (Byte)(Read(indexPort, CHIP_VERSION_REGISTER) & 0x0F);
                Select(indexPort, ENVIRONMENT_CONTROLLER_LDN);
                pBaseAddress = ReadStableWord(indexPort, BASE_ADDRESS_REGISTER);
                Select(indexPort, GPIO_LDN);
                pGpioAddress = ReadStableWord(indexPort, GPIO_BASE_ADDRESS_REGISTER);
                Select(indexPort, SHARE_MEMORY_FLASH_INTERFACE_LDN);
                pH2RamAddressBits = Read(indexPort, H2RAM_ADDRESS_REGISTER);
            }
            Exit(indexPort);
            return pChip != Chip.Unknown && pBaseAddress >= 0x100 && (pBaseAddress & 0xF007) == 0;
        }

        /// <summary>
        /// Sends the key; false when nothing answers at the port (chip id 0x0000 or 0xFFFF).
        /// </summary>
        private static Boolean Enter(UInt16 indexPort)
        {
            NativeYccMethods.gb_outp(indexPort, 0x87);
            NativeYccMethods.gb_outp(indexPort, 0x01);
            NativeYccMethods.gb_outp(indexPort, 0x55);
            NativeYccMethods.gb_outp(indexPort, (Byte)(indexPort == PRIMARY_INDEX_PORT ? 0x55 : 0xAA));
            UInt16 chipId = ReadWord(indexPort, CHIP_ID_REGISTER);
            return chipId != 0x0000 && chipId != 0xFFFF;
        }

        private static void Exit(UInt16 indexPort)
        {
            Write(indexPort, CONFIGURATION_CONTROL_REGISTER, 0x02);
        }

        private static void Select(UInt16 indexPort, Byte logicalDeviceNumber)
        {
            Write(indexPort, LOGICAL_DEVICE_SELECT_REGISTER, logicalDeviceNumber);
        }

        private static Byte Read(UInt16 indexPort, Byte register)
        {
            NativeYccMethods.gb_outp(indexPort, register);
            return NativeYccMethods.gb_inp((UInt16)(indexPort + 1));
        }

        private static void Write(UInt16 indexPort, Byte register, Byte value)
        {
            NativeYccMethods.gb_outp(indexPort, register);
            NativeYccMethods.gb_outp((UInt16)(indexPort + 1), value);
        }

        private static UInt16 ReadWord(UInt16 indexPort, Byte register)
        {
            return (UInt16)((Read(indexPort, register) << 8) | Read(indexPort, (Byte)(register + 1)));
        }

        /// <summary>
        /// A base address is read twice, 1 ms apart; 0 when the two reads differ.
        /// </summary>
        private static UInt16 ReadStableWord(UInt16 indexPort, Byte register)
        {
            UInt16 first = ReadWord(indexPort, register);
            Thread.Sleep(1);
            return (first == ReadWord(indexPort, register)) ? first : (UInt16)0;
        }
        #endregion
    }
}
