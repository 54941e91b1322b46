/*
 * Reads the firmware version of an IT8790F or IT8791E chip through a window of host memory that
 * the chip shares with the host. The base class holds the chip's index/data port pair and the
 * shared-window state, and offers byte access either through the ports or through a pointer into
 * the mapped window. To use the window, a caller sets H2RamBaseAddress and calls
 * EnableShareMemory(true), which flips bit 0 of two PCI configuration registers on bus 0, device
 * 31, function 0 and maps the range. The caller then reads with ReadByteEx or ReadUInt32Ex and
 * calls EnableShareMemory(false) to restore the bits and unmap. The derived class runs that whole
 * sequence once, inside its constructor.
 */
using System;
using System.Threading;

using Norrano.Utilities;
using Interop.gbtlib;
using Norrano.EnvironemntControl.BusProtocol;

namespace Norrano.EnvironemntControl.Sensor
{
    public class ITH2RamFlashBiosBusyEventArg : EventArgs
    {
        public Boolean FlashBiosNow
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The Ex accessors need both H2RamBaseAddress and H2RamPhysicalAddress to be nonzero, and
    /// CheckEnableShareMemory treats a zero H2RamPhysicalAddress as disabled, so any code that
    /// unmaps the window must also zero that property.
    /// </summary>
    class ITH2RamBase
    {
        #region Constant definiton
        protected const Byte ITE_VENDOR_ID                  = 0x90; // Vendor ID = ITE (0x90)
        protected const Byte ADDRESS_REGISTER_OFFSET        = 0x05; // Index port (Base register + 0x05)
        protected const Byte DATA_REGISTER_OFFSET           = 0x06; // Data port  (Base register + 0x06)
        protected const Byte CONFIGURATION_REGISTER         = 0x00; // Config Control Register - ADR
        protected const Byte VENDOR_ID_REGISTER             = 0x58; //Device VendorID - BYTE8 - ADR;

        #endregion Constant definiton

        #region Public properties
        public Chip chip { get; protected set; }

        public Byte Version { get; protected set; }

        public Boolean Supported { get; protected set; }

        public UInt16 BaseAddress { get; protected set; }

        /// <summary>
        /// Index port, set to BaseAddress + 5 by the derived constructor; ReadByte and WriteByte
        /// select a register by writing its number here before touching DataRegister.
        /// </summary>
        public UInt16 AddressRegister { get; protected set; }

        public UInt16 DataRegister { get; protected set; }

        public UInt16 GpioAddress { get; protected set; }

        /// <summary>
        /// Host address of the shared window that is passed to MapMemEx; the derived class sets it
        /// to 0xFF000000 | (h2ramAddressBits &lt;&lt; 16), plus 0x0A00.
        /// </summary>
        public UInt32 H2RamBaseAddress { get; protected set; }

        /// <summary>
        /// Holds the address returned by MapMemEx, which the Ex accessors dereference directly;
        /// zero means nothing is mapped.
        /// </summary>
        public UInt64 H2RamPhysicalAddress { get; protected set; }

        public UInt16 H2RamAddressBits { get; protected set; }
        #endregion Public properties

        #region Protected function
        /// <summary>
        /// Enabling clears bit 0 of PCI register 0xD8, sets bit 0 of register 0x98, waits 500 ms,
        /// then maps shareMemorySize bytes at H2RamBaseAddress. Disabling sets bit 0 of 0xD8,
        /// clears bit 0 of 0x98 and unmaps. The other bits of each register are written back as
        /// they were read. Exceptions from the register write or the mapping reach the caller.
        /// </summary>
        protected void EnableShareMemory(Boolean bEnable, UInt32 shareMemorySize)
        {
            UInt32 shareMemoryCapabilityValue          = 0;
            UInt32 environmentControlCapabilityValue   = 0;
            UInt32 newShareMemoryCapabilityValue       = 0;
            UInt32 newEnvironmentControlCapabilityValue= 0;
            UInt64 memorySize = 0;

            // An enable request for zero bytes has nothing to map, so the registers are left
            // untouched.
            if (bEnable && shareMemorySize == 0)
            {
                return;
            }

            memorySize = shareMemorySize;

            // Skips the work when the state already matches. Because CheckEnableShareMemory
            // reports false whenever nothing is mapped, a disable call with no mapping returns
            // here without touching the registers.
            if (CheckEnableShareMemory() == bEnable)
            {
                return;
            }

            try
            {
                RetrieveRegisterValue4ShareMemory(out shareMemoryCapabilityValue, out environmentControlCapabilityValue);

                if (bEnable)
                {
                    newShareMemoryCapabilityValue       = BitWiseHelper.ZeroBit(shareMemoryCapabilityValue, 0);
                    newEnvironmentControlCapabilityValue= BitWiseHelper.BitSet(environmentControlCapabilityValue, 0);
                }
                else
                {
                    newShareMemoryCapabilityValue       = Convert.ToUInt32(BitWiseHelper.BitSet(shareMemoryCapabilityValue, 0));
                    newEnvironmentControlCapabilityValue= Convert.ToUInt32(BitWiseHelper.ZeroBit(environmentControlCapabilityValue, 0));
                }

                UpdateRegisterValue4ShareMemory(newShareMemoryCapabilityValue, newEnvironmentControlCapabilityValue);

                // Gives the chip time to act on the new register bits before the window is mapped
                // or the call returns.
                Thread.Sleep(500);
                
                if (bEnable)
                {
                    // An existing mapping is kept rather than mapped a second time.
                    if (H2RamPhysicalAddress != 0)
                    {
                        return;
                    }

                    H2RamPhysicalAddress = NativeYccMethods.MapMemEx((long)H2RamBaseAddress, memorySize);

                    if (H2RamPhysicalAddress == 0)
                    {
                        H2RamPhysicalAddress = 0;
                    }
                }
                else
                {
                    if (H2RamPhysicalAddress == 0)
                    {
                        return;
                    }

                    // Zeroing the address afterwards stops the Ex accessors from dereferencing the
                    // released mapping.
                    NativeYccMethods.UnMapMemEx(H2RamPhysicalAddress);
                    H2RamPhysicalAddress = 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reports the window as enabled only when a mapping exists, bit 0 of register 0xD8 is 0
        /// and bit 0 of register 0x98 is 1. For example, readings of 0x00000002 and 0x00000003 give
        /// true, because only bit 0 of each is tested. Any exception during the read yields false.
        /// </summary>
        protected Boolean CheckEnableShareMemory()
        {
            UInt32 shareMemoryCapabilityValue = 0;
            UInt32 environmentControlCapabilityValue = 0;
            UInt32 tempValue = 0;
            Boolean bDisableShareMemory = false;
            Boolean bEnableEnvironemntControl = false;
            Boolean bValue = false;

            if (H2RamPhysicalAddress == 0)
            {
                return bValue;
            }

            try
            {
                RetrieveRegisterValue4ShareMemory(out shareMemoryCapabilityValue, out environmentControlCapabilityValue);

                tempValue = shareMemoryCapabilityValue & 0x01;
                bDisableShareMemory = (tempValue == 0);

                tempValue = environmentControlCapabilityValue & 0x01;
                // True exactly when bit 0 of register 0x98 is set.
                bEnableEnvironemntControl = (tempValue == 0x01 ? Boolean.TrueString : Boolean.FalseString) == Boolean.TrueString;

                if (bDisableShareMemory)
                {
                    if (bEnableEnvironemntControl)
                    {
                        bValue = true;
                    }
                }
            }
            catch
            {
                bValue = false;
            }

            return bValue;
        }

        /// <summary>
        /// Reads the 32-bit values of PCI configuration registers 0xD8 and 0x98 on bus 0, device
        /// 31, function 0. Each read writes the encoded address to the configuration address port
        /// and then reads the data port. Each pair must stay adjacent, or another access could
        /// change the selected register in between. Any exception yields zero for both outputs.
        /// </summary>
        protected void RetrieveRegisterValue4ShareMemory(out UInt32 pShareMemoryCapabilityValue, out UInt32 pEnvironmentControlCapabilityValue)
        {
            pShareMemoryCapabilityValue = 0;
            pEnvironmentControlCapabilityValue = 0;

            UInt32 bus              = 0;
            UInt32 device           = 31;
            UInt32 function         = 0;
            UInt32 registerAddress  = 0;
            UInt32 addr             = 0;
            UInt32 value            = 0;

            try
            {
                registerAddress = 0xD8;
                addr = PciFunctionAddress.ToAddress(bus, device, function, registerAddress);
                NativeYccMethods.gb_outpd(ACPI_Port.PCI_Conf_Addr_Reg, addr);
                value = NativeYccMethods.gb_inpd(ACPI_Port.PCI_Conf_Data_Reg);
                pShareMemoryCapabilityValue = value;

                registerAddress = 0x98;
                addr = PciFunctionAddress.ToAddress(bus, device, function, registerAddress);
                NativeYccMethods.gb_outpd(ACPI_Port.PCI_Conf_Addr_Reg, addr);
                value = NativeYccMethods.gb_inpd(ACPI_Port.PCI_Conf_Data_Reg);
                pEnvironmentControlCapabilityValue = value;
            }
            catch
            {
                pShareMemoryCapabilityValue = 0;
                pEnvironmentControlCapabilityValue = 0;
            }
        }

        /// <summary>
        /// Writes both values back with the same address-then-data sequence, register 0xD8 first;
        /// unlike the read, this method lets exceptions propagate.
        /// </summary>
        protected void UpdateRegisterValue4ShareMemory(UInt32 shareMemoryCapabilityValue, UInt32 environmentControlCapabilityValue)
        {
            UInt32 addr = 0;
            UInt32 bus = 0;
            UInt32 device = 31;
            UInt32 function = 0;
            UInt32 registerAddress = 0;

            try
            {
                bus = 0;
                device = 31;
                function = 0;
                registerAddress = 0xD8;
                addr = PciFunctionAddress.ToAddress(bus, device, function,registerAddress);
                NativeYccMethods.gb_outpd(ACPI_Port.PCI_Conf_Addr_Reg, addr);
                NativeYccMethods.gb_outpd(ACPI_Port.PCI_Conf_Data_Reg, shareMemoryCapabilityValue);

                registerAddress = 0x98;
                addr = PciFunctionAddress.ToAddress(bus, device, function,registerAddress);
                NativeYccMethods.gb_outpd(ACPI_Port.PCI_Conf_Addr_Reg, addr);
                NativeYccMethods.gb_outpd(ACPI_Port.PCI_Conf_Data_Reg, environmentControlCapabilityValue);
            }
            catch
            {
                throw;
            }
        }
      
        /// <summary>
        /// Keeps the upper 16 bits of PCI register 0x98 and adds ecSpaceOffsetBase; for example, a
        /// reading of 0xFEDC0001 with offset 0x0A00 gives 0xFEDC0A00. A zero reading returns 0
        /// without adding the offset.
        /// </summary>
        protected UInt32 RetrieveH2RamInterfaceMemoryAddress(UInt32 ecSpaceOffsetBase)
        {
            UInt32 addr = 0;
            UInt32 bus = 0;
            UInt32 device   = 31;
            UInt32 function = 0;
            UInt32 registerAddress = 0x98;
            UInt32 value = 0;
            UInt32 baseAddress = 0;


            try
            {
                bus = 0;
                device = 31;
                function = 0;
                registerAddress = 0x98;
                addr = PciFunctionAddress.ToAddress(bus, device, function, registerAddress);
                NativeYccMethods.gb_outpd(ACPI_Port.PCI_Conf_Addr_Reg, addr);
                value = NativeYccMethods.gb_inpd(ACPI_Port.PCI_Conf_Data_Reg);

                if (value == 0)
                {
                    return baseAddress;
                }

                baseAddress = (value & 0xFFFF0000);
                baseAddress += ecSpaceOffsetBase;
            }
            catch
            {
                throw;
            }

            return baseAddress;
        }

        /// <summary>
        /// Selects the register through the index port, then reads the data port. valid is true
        /// only if reading the index port afterwards returns the same register number that was
        /// written.
        /// </summary>
        protected Byte ReadByte(Byte register, out Boolean valid)
        {
            NativeYccMethods.gb_outp(AddressRegister, register);
            Byte value = NativeYccMethods.gb_inp(DataRegister);
            valid = (register == NativeYccMethods.gb_inp(AddressRegister)); 

            return value;
        }

        /// <summary>
        /// Performs the same index-then-data sequence for a write; the result is the same read-back
        /// check that ReadByte uses.
        /// </summary>
        protected Boolean WriteByte(Byte register, Byte value)
        {
            NativeYccMethods.gb_outp(AddressRegister, register);
            NativeYccMethods.gb_outp(DataRegister, value);
            return (register == NativeYccMethods.gb_inp(AddressRegister));
        }

        /// <summary>
        /// Reads one byte at spaceOffset past the mapped address, and returns 0 with valid false
        /// when either H2RamBaseAddress or H2RamPhysicalAddress is zero. The caller must keep
        /// spaceOffset inside the mapped size, because the offset is used exactly as given.
        /// </summary>
        unsafe protected Byte ReadByteEx(Int32 spaceOffset, out Boolean valid)
        {
            Byte bittedValue = 0;
            Byte* pData = null;
            UInt64 offset = 0;

            valid = false;

            if (H2RamBaseAddress == 0)
            {
                return bittedValue;
            }

            if (H2RamPhysicalAddress == 0)
            {
                return bittedValue;
            }

            offset = (UInt64)spaceOffset;

            pData = (Byte*)(H2RamPhysicalAddress+offset);
            bittedValue = *pData;

            valid = true;
            return bittedValue;
        }

        /// <summary>
        /// Byte-write counterpart of ReadByteEx with the same zero-address guards; it returns false
        /// when nothing was written.
        /// </summary>
        unsafe protected Boolean WriteByteEx(Int32 spaceOffset, Byte value)
        {
            Boolean bValue = false;

            Byte* pData = null;
            UInt64 offset = 0;

            if (H2RamBaseAddress == 0)
            {
                return bValue;
            }

            if (H2RamPhysicalAddress == 0)
            {
                return bValue;
            }

            offset = (UInt64)spaceOffset;
            pData = ((Byte*)(H2RamPhysicalAddress + offset));
            *pData = value;

            bValue = true;

            return bValue;
        }

        /// <summary>
        /// Reads four bytes at spaceOffset as one UInt32 in host byte order; the same guards apply,
        /// and spaceOffset + 4 must fit inside the mapping.
        /// </summary>
        unsafe protected UInt32 ReadUInt32Ex(Int32 spaceOffset, out Boolean valid)
        {
            UInt32 bittedValue = 0;
            UInt32* pData = null;
            UInt64 offset = 0;

            valid = false;

            if (H2RamBaseAddress == 0)
            {
                return bittedValue;
            }

            if (H2RamPhysicalAddress == 0)
            {
                return bittedValue;
            }

            offset = (UInt64)spaceOffset;

            pData = ((UInt32*)(H2RamPhysicalAddress + offset));
            bittedValue = *pData;
            valid = true;

            return bittedValue;
        }

        /// <summary>
        /// Four-byte write counterpart of ReadUInt32Ex; it returns true once the value has been
        /// stored.
        /// </summary>
        unsafe protected Boolean WriteUInt32Ex(Int32 spaceOffset, UInt32 value)
        {
            Boolean bValue = false;

            UInt32* pData = null;
            UInt64 offset = 0;

            if (H2RamBaseAddress == 0)
            {
                return bValue;
            }

            if (H2RamPhysicalAddress == 0)
            {
                return bValue;
            }

            offset = (UInt64)spaceOffset;
            pData = ((UInt32*)(H2RamPhysicalAddress + offset));
            *pData = value;

            bValue = true;
            return bValue;
        }

        #endregion Protected function
    }

    //For getting FW version
    class ITH2RamFirmwareVersion : ITH2RamBase
    {
        #region Constant definiton
        /// <summary>
        /// Number of bytes mapped whenever this class enables the shared window.
        /// </summary>
        const Int32 MAX_EC_SPACE_BUFFER_SIZE        = (Int32)255;
        /// <summary>
        /// Added to the H2Ram base address, so the EC_SPACE_OFFSET values below are relative to
        /// this point.
        /// </summary>
        const Int32 EC_SPACE_OFFSET_BASE            = (Int32)0x0A00;
        const Int32 EC_SPACE_OFFSET_EC1_VER_MAIN    = (Int32)0x00;
        const Int32 EC_SPACE_OFFSET_EC1_VER_SUB     = (Int32)0x01;
        const Int32 EC_SPACE_OFFSET_EC2_VER_BYTE0   = (Int32)0x02;
        const Int32 EC_SPACE_OFFSET_EC2_VER_BYTE1   = (Int32)0x03;
        const Int32 EC_SPACE_OFFSET_EC2_VER_BYTE2   = (Int32)0x04;
        const Int32 EC_SPACE_OFFSET_EC2_VER_BYTE3   = (Int32)0x05;
        const Int32 EC_SPACE_OFFSET_EC2_VER_BYTE4   = (Int32)0x06;
        #endregion Constant definiton

        #region Public properties
        public Int32 MainVersion { get; protected set; }

        public Int32 SubVersion { get; protected set; }
        #endregion Public properties

        /// <summary>
        /// Throws NotSupportedException for any chip other than IT8790F or IT8791E. Through the
        /// port pair, it then checks that the vendor ID register reads 0x90 and that bit 4 (0x10)
        /// of the configuration register is set; failing either check leaves Supported false.
        /// Otherwise it maps the window, reads two version bytes and unmaps, setting Supported only
        /// when the two bytes are not both zero.
        /// </summary>
        public ITH2RamFirmwareVersion(
              Chip chip
            , UInt16 baseAddress
            , UInt16 gpioAddress
            , UInt16 h2ramAddressBits
            , Byte version)
        {
            Boolean biosSupported = false;
            Int32 mainVersion = 0;
            Int32 subVersion = 0;

            if ((chip == Chip.IT8790F) || (chip == Chip.IT8791E))
            {
                biosSupported = true;
            }

            if (!biosSupported)
            {
                throw new NotSupportedException();
            }

            this.BaseAddress    = baseAddress;
            this.chip           = chip;
            this.Version        = version;
            // The index/data pair sits at base + 5 and base + 6; for example, base 0x0A30 gives
            // ports 0x0A35 and 0x0A36.
            this.AddressRegister = (UInt16)(baseAddress + ADDRESS_REGISTER_OFFSET);
            this.DataRegister = (UInt16)(baseAddress + DATA_REGISTER_OFFSET);

            this.GpioAddress        = gpioAddress;
            this.Supported          = false;

            Boolean readValid = false;
            Byte Value = ReadByte(VENDOR_ID_REGISTER, out readValid);

            if (!readValid)
            {
                return;
            }

            if (Value != ITE_VENDOR_ID)
            {
                return;
            }

            Value = ReadByte(CONFIGURATION_REGISTER, out readValid);

            Boolean chippedConfigurationSetting = ((Value & 0x10) != 0);

            //verify capability support H2ram
            if (!chippedConfigurationSetting)
            {
                return;
            }

            if (!readValid)
            {
                return;
            }

            // Example: h2ramAddressBits 0x00FC gives 0xFF000000 | 0x00FC0000 = 0xFFFC0000, and
            // adding 0x0A00 gives 0xFFFC0A00.
            UInt32 address = (UInt32)(h2ramAddressBits);
            UInt32 pAddress = 0xFF000000 | (address << 16);
            pAddress += EC_SPACE_OFFSET_BASE;

            H2RamBaseAddress = pAddress;
            // Starts unmapped so that EnableShareMemory maps the new address instead of keeping an
            // earlier one.
            H2RamPhysicalAddress = 0;

            EnableShareMemory(true);

            //Get IT8791 version
            RetrieveIT8791Version(out mainVersion, out subVersion);

            // Restores the register bits and releases the mapping before the version is judged, so
            // the window is closed again when the constructor returns normally.
            EnableShareMemory(false);

            // Two zero bytes, or a failed read, count as no firmware.
            if ((mainVersion == 0) && (subVersion == 0))
            {
                //Unsupported
                return;
            }

            MainVersion = mainVersion;
            SubVersion = subVersion;
            Supported = true;
        }


        /// <summary>
        /// Maps MAX_EC_SPACE_BUFFER_SIZE bytes, the only window size this class uses.
        /// </summary>
        void EnableShareMemory(Boolean bEnable)
        {
            this.EnableShareMemory(bEnable, MAX_EC_SPACE_BUFFER_SIZE);
        }

        /// <summary>
        /// Reads the main version at offset 0 and the sub version at offset 1 of the window. Both
        /// outputs stay 0 unless both reads succeed; for example, bytes 0x03 and 0x15 give main 3
        /// and sub 21.
        /// </summary>
        void RetrieveIT8791Version(
          out Int32 pMainVersion
        ,out Int32 pSubVerxion
        )
        {
            Int32 spaceOffset = 0;
            Byte  rawData = 0;
            Boolean valid = false;

            pMainVersion = 0;
            pSubVerxion = 0;

            //Get Main version
            spaceOffset = EC_SPACE_OFFSET_EC1_VER_MAIN;
            rawData = ReadByteEx(spaceOffset, out valid);

            if (!valid)
            {
                return;
            }

            //Get Sub version
            spaceOffset = EC_SPACE_OFFSET_EC1_VER_SUB;
            Byte subVersion = ReadByteEx(spaceOffset, out valid);

            if (!valid)
            {
                return;
            }

            pMainVersion = rawData;
            pSubVerxion = subVersion;
        }
    }   
}
