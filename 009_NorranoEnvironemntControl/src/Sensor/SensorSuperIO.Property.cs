using System;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Win32;
using Interop.gbtlib;
using Norrano.Utilities;

namespace Norrano.EnvironemntControl.Sensor
{
    partial class IT879XSubzero : SuperIO
    {
        /// <summary>
        /// Two probes are read; Count takes this value only once the constructor finds a nonzero
        /// reading, otherwise Count stays 0.
        /// </summary>
        const Int32 VAL_MAX_SUBZERO_COUNT = (Int32)2;

        /// <summary>
        /// OPCODE:Temperature range from -99.9℃ to +199.9℃ 
        /// (HEX:36CH~07CFH, -99.9*5.12 ~ 199.9*5.12)
        /// Resolution 0.2℃/bit real data = 12bit = 0..4096
        /// </summary>
        const Int32 VAL_MAX_RANGE_SUBZERO = (Int32)200;

        /// <summary>
        /// OPCODE:Temperature range from -99.9℃ to +199.9℃ 
        /// (HEX:36CH~07CFH, -99.9*5.12 ~ 199.9*5.12)
        /// Resolution 0.2℃/bit real data = 12bit = 0..4096
        /// </summary>
        const Int32 VAL_MIN_RANGE_SUBZERO = (Int32)(-1 * VAL_MAX_RANGE_SUBZERO);

        /// <summary>
        /// Raw word read back for probe 1 when nothing is plugged in; the plug-in check compares
        /// the unconverted reading against it.
        /// </summary>
        const Int32 VAL_SUBZERO1_NO_PLUGIN = (Int32)0xFF32; //65330
        /// <summary>
        /// Raw word for probe 2 when unplugged; the plug-in check compares both probes against the
        /// probe 1 value, so this one is never used there.
        /// </summary>
        const Int32 VAL_SUBZERO2_NO_PLUGIN = (Int32)0xFF30; //65328
    }

    partial class IT879XSubzero 
    {
        //0x40~0x4F: Default Bank 0
        const Byte OFFSET_IT879X_FW_MAIN_VERSION = (Byte)0x10; // 1: IT8790,1: BIOS Major => [IT879x][0x40]
        /// <summary>
        /// Only the main offset is passed to ReadWord, so the sub version byte comes along in the
        /// same word read.
        /// </summary>
        const Byte OFFSET_IT879X_FW_SUB_VERSION = (Byte)0x11; // 2: BIOS Minor => [IT879x][0x41]

        //IT895x Version
        const Byte OFFSET_IT895X_FW_VERSION0 = (Byte)0x12; // 0: ??   => [IT879x][0x42]
        const Byte OFFSET_IT895X_FW_VERSION1 = (Byte)0x13; // 1: ??   => [IT879x][0x43]
        const Byte OFFSET_IT895X_FW_VERSION2 = (Byte)0x14; // 2: ??   => [IT879x][0x44]
        const Byte OFFSET_IT895X_FW_VERSION3 = (Byte)0x15; // 3: ??   => [IT879x][0x45]
        const Byte OFFSET_IT895X_FW_VERSION4 = (Byte)0x16; // 4: ??   => [IT879x][0x46]

        /// <summary>
        /// Each probe is read as one word starting at its MSB offset, so the LSB offset is never
        /// addressed on its own.
        /// </summary>
        const Byte OFFSET_SUBZERO1_MSB       = (Byte)0x18; // 0x18: SubZero Sensor1 MSB => [IT879x][0x48]
        const Byte OFFSET_SUBZERO1_LSB       = (Byte)0x19; // 0x19: SubZero Sensor1 LSB => [IT879x][0x49]
        const Byte OFFSET_SUBZERO2_MSB       = (Byte)0x1A; // 0x1A: SubZero Sensor2 MSB => [IT879x][0x4A]
        const Byte OFFSET_SUBZERO2_LSB       = (Byte)0x1B; // 0x1B: SubZero Sensor2 LSB => [IT879x][0x4B]
    }
}
