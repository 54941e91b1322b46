/*
 * Reads the firmware version and two probe temperatures of an IT8791E through an index/data port
 * pair, using the ReadWord and ReadByte helpers. The constructor validates the chip and the ports,
 * reads the firmware version, then reads both temperatures once. Supported becomes true only if a
 * version and at least one nonzero temperature were read, and every later read depends on it. Each
 * Read call goes back to the hardware, and IsSensorConnected compares the raw reading with
 * VAL_SUBZERO1_NO_PLUGIN or VAL_SUBZERO2_NO_PLUGIN.
 */
using System;
using System.Text;
using System.ServiceProcess;
using Microsoft.Win32;
using Norrano.Utilities;
using Interop.gbtlib;

namespace Norrano.EnvironemntControl.Sensor
{
    partial class IT879XSubzero 
    {
        public Chip Chipset { get; protected set; }

        public UInt32 IndexPort { get; protected set; }

        public UInt32 DataPort { get; protected set; }

        public bool Supported { get; protected set; }

        public UInt32 IT879xFirmwareVersion { get; protected set; }

        public UInt64 IT895xFirmwareVersion { get; protected set; }

        public Int32 Count { get; protected set; }

        /// <summary>
        /// Every property is reset first, so a constructor that returns early leaves an unsupported
        /// object with zero ports and a Count of 0. Only Chip.IT8791E passes this check; IT8790F
        /// falls into the rejected default branch.
        /// </summary>
        public IT879XSubzero(Chip targetChipset, UInt32 indexPort, UInt32 dataPort)
        {
            Boolean supportedChipset = false;
            UInt32 firmwareVersion1 = 0;
            UInt64 firmwareVersion2 = 0;
            UInt16 index = 0;
            UInt16 data = 0;
            Int32 temperature1 = 0;
            Int32 temperature2 = 0;

            Chipset                 = Chip.Unknown;
            IndexPort               = 0;
            DataPort                = 0;
            Supported               = false;
            IT879xFirmwareVersion   = 0;
            IT895xFirmwareVersion   = 0;
            Count                   = 0;

            switch (targetChipset)
            {
                case Chip.IT8791E:
                    supportedChipset = true;
                    break;
                case Chip.IT8790F:
                default:
                    supportedChipset = false;
                    break;
            }

            if (!supportedChipset)
            {
                return;
            }

            if (indexPort   == 0) { return; }
            if (dataPort    == 0) { return; }

            Chipset     = targetChipset;
            IndexPort   = indexPort;
            DataPort    = dataPort;

            // Convert.ToUInt16 throws OverflowException for any port above 0xFFFF.
            index = Convert.ToUInt16(indexPort);
            data = Convert.ToUInt16(dataPort);

            RetrieveFirmwareVersion(index, data, out firmwareVersion1, out firmwareVersion2);

            // A zero version word at offset 0x10 already leaves the second value at zero, so this
            // test rejects exactly the chips whose version word reads 0.
            if ((firmwareVersion1 == 0) && (firmwareVersion2 == 0))
            {
                return;
            }

            IT879xFirmwareVersion = firmwareVersion1;
            IT895xFirmwareVersion = firmwareVersion2;

            RetrieveCurrentTemperature(index, data, out temperature1, out temperature2);

            // Both temperatures reading exactly 0 is taken as no sensor chip; any nonzero reading
            // counts as present, including a no-plugin marker value.
            Supported = CheckSensorChipsetExist(temperature1, temperature2);

            if (Supported)
            {
                Count = VAL_MAX_SUBZERO_COUNT;
            }
        }

        
        /// <summary>
        /// Reads both probes from the hardware and checks the chosen one against its no-plugin
        /// value. An index of 2 or more, or an unsupported object, gives false without any read.
        /// </summary>
        public Boolean IsSensorConnected(Int32 targetIndex)
        {
            const Int32 VAL_MAX_TARGET_INDEX = (Int32)2;

            Boolean bValue = false;
            Int32 temperature = 0;
            Int32 value1 = 0;
            Int32 value2 = 0;

            if (targetIndex >= VAL_MAX_TARGET_INDEX)
            {
                return bValue;
            }

            if (!Supported)
            {
                return bValue;
            }

            Read(out value1, out value2);

            if (targetIndex == 0)
            {
                temperature = value1;
            }
            else
            {
                temperature = value2;
            }

            bValue = CheckTemperatureProbePlugIn(targetIndex, temperature);

            return bValue;
        }

        /// <summary>
        /// This method does not check Supported itself, but the two-output Read it calls returns
        /// zeros when the object is unsupported.
        /// </summary>
        public void Read(Int32 targetIndex, out Int32 pTemperature)
        {
            const Int32 VAL_MAX_TARGET_INDEX = (Int32)2;

            Int32 value1 = 0;
            Int32 value2 = 0;

            pTemperature = 0;

            if (targetIndex >= VAL_MAX_TARGET_INDEX)
            {
                return;
            }

            Read(out value1, out value2);

            // Any index below 2 other than 0, negative values included, selects probe 2.
            pTemperature = (targetIndex == 0) ? value1 : value2;
        }

        /// <summary>
        /// Reads the hardware on every call; nothing is cached from the constructor.
        /// </summary>
        public void Read(out Int32 pTemperature1, out Int32 pTemperature2)
        {
            UInt16 addr = 0;
            UInt16 data = 0;

            pTemperature1 = 0;
            pTemperature2 = 0;

            if (!Supported)
            {
                return;
            }

            addr = Convert.ToUInt16(IndexPort);
            data = Convert.ToUInt16(DataPort);

            RetrieveCurrentTemperature(addr, data, out pTemperature1, out pTemperature2);
        }


        //Firmware Version
        void RetrieveFirmwareVersion(UInt16 indexPort, UInt16 dataPort, out UInt32 it879xVersion, out UInt64 it895xVersion)
        {
            UInt16 temp = 0;
            Byte   value = 0;
            Byte[] val64 = new Byte[8];

            it879xVersion = 0;
            it895xVersion = 0;

            if (indexPort == 0)
            {
                return;
            }

            if (dataPort == 0)
            {
                return;
            }

            //Get IT879X Data
            temp = ReadWord(indexPort, dataPort, OFFSET_IT879X_FW_MAIN_VERSION);
            // A zero word at offset 0x10 ends the read with both versions zero, which the
            // constructor treats as no chip.
            it879xVersion = temp;

            if (it879xVersion == 0)
            {
                return;
            }

            try
            {
                //Get IT895X Data
                value = ReadByte(indexPort, dataPort, OFFSET_IT895X_FW_VERSION0);
                // The five bytes at offsets 0x12 to 0x16 go into val64 in reverse order. On a
                // little-endian host, bytes 01 02 03 04 05 therefore become 0x0102030405, with the
                // top three bytes zero.
                val64[4] = value;

                value = ReadByte(indexPort, dataPort, OFFSET_IT895X_FW_VERSION1);
                val64[3] = value;

                value = ReadByte(indexPort, dataPort, OFFSET_IT895X_FW_VERSION2);
                val64[2] = value;

                value = ReadByte(indexPort, dataPort, OFFSET_IT895X_FW_VERSION3);
                val64[1] = value;

                value = ReadByte(indexPort, dataPort, OFFSET_IT895X_FW_VERSION4);
                val64[0] = value;

                it895xVersion = BitConverter.ToUInt64(val64, 0);
            }
            catch
            {
                it895xVersion = 0;
            }
        }

        /// <summary>
        /// Reads the words at offsets 0x18 and 0x1A and turns each into a signed 16-bit value
        /// through a byte round trip, so 0xFF32 becomes -206. Any exception gives zero for both
        /// outputs.
        /// </summary>
        void RetrieveCurrentTemperature(UInt16 indexPort, UInt16 dataPort, out Int32 pTemperature1, out Int32 pTemperature2)
        {
            UInt16 temp = 0;
            Byte[] bs = new Byte[2];

            pTemperature1 = 0;
            pTemperature2 = 0;

            if (indexPort == 0)
            {
                return;
            }

            if (dataPort == 0)
            {
                return;
            }

            try
            {
                temp = ReadWord(indexPort, dataPort, OFFSET_SUBZERO1_MSB);
                bs = BitConverter.GetBytes(temp);
                pTemperature1 = BitConverter.ToInt16(bs, 0);

                temp = ReadWord(indexPort, dataPort, OFFSET_SUBZERO2_MSB);
                bs = BitConverter.GetBytes(temp);
                pTemperature2 = BitConverter.ToInt16(bs, 0);
            }
            catch
            {
                pTemperature1 = 0;
                pTemperature2 = 0;
            }
        }

        /// <summary>
        /// Note that a genuine reading of exactly 0 on both probes also makes this return false.
        /// </summary>
        Boolean CheckSensorChipsetExist(Int32 temperature1, Int32 temperature2)
        {
            Boolean bValue = true;

            if ((temperature1 == 0) && (temperature2 == 0))
            {
                bValue = false;
            }

            return bValue;
        }

        /// <summary>
        /// Casts the signed reading back to 16 unsigned bits before comparing, so -206 becomes
        /// 0xFF32, which matches VAL_SUBZERO1_NO_PLUGIN and gives false. A negative index matches
        /// no case and also gives false.
        /// </summary>
        Boolean CheckTemperatureProbePlugIn(Int32 targetIndex, Int32 targetTemperature)
        {
            Boolean bValue = false;

            if (targetIndex >= VAL_MAX_SUBZERO_COUNT)
            {
                return bValue;
            }

            switch (targetIndex)
            {
                case 0:
                    bValue = ((UInt16)targetTemperature != VAL_SUBZERO1_NO_PLUGIN);
                    break;
                case 1:
                    // Index 1 is compared against the probe 2 marker.
                    bValue = ((UInt16)targetTemperature != VAL_SUBZERO2_NO_PLUGIN);
                    break;
            }

            return bValue;
        }
    }
}
