/*
 * Declares the data shapes for setup items and the frames that group them. ITEMTABLE and
 * FRAMETABLE have fixed sequential layouts with fixed-size ANSI text buffers, so they can be
 * copied to and from raw memory by the marshaller. DITEMTABLE and DFRAMETABLE hold the same kind
 * of fields as plain managed values. TokPriv1Luid lays out a count, one 64-bit LUID and an
 * attribute word with no padding.
 */
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Drawing.Text;
using System.Drawing.Drawing2D; //include GraphicsPath class

namespace ubssrv.BiosFunc
{
    /*BIOS 结构体*/
    /*项目结构*/
    [Serializable()]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct ITEMTABLE
    {
        /// <summary>
        /// The trailing comments give each field's byte offset and size. With Pack = 1 every field
        /// directly follows the one before it, so TUID at 12 taking 2 bytes puts Node at 14.
        /// </summary>
        public UInt16 TUID; //12,2
        public UInt16 Node; //14,2
        public UInt32 Token; //16,4
        public UInt16 IsStatic; //20,2
        public UInt32 Value;	//22,4
        public UInt32 DefValue;	//26,4
        public UInt32 Relation;	//30,4
        public UInt32 RelationValue;	//34,4
        public UInt32 SFOD;		//38,4
	    /// <summary>
	    /// ByValTStr with SizeConst 64 marshals Desc as a 64-byte ANSI buffer that includes the
	    /// terminator, so at most 63 characters survive. It spans offsets 42 to 105, and HDesc
	    /// starts at 106.
	    /// </summary>
	    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public String Desc; //42
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public String HDesc; //106
        /// <summary>
        /// The 280 bytes from offset 170 end the record. Marshal.SizeOf gives 438, which is 12 less
        /// than the largest trailing offset of 450.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 280)]
        public Byte[] TxtItem; //170
    }

    /*分支结构*/
    [Serializable()]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct FRAMETABLE
    {
        /// <summary>
        /// Pack is not set here, but the 2-, 2- and 4-byte fields already fall on their natural
        /// boundaries. The layout therefore matches the trailing offsets, and the struct is 136
        /// bytes.
        /// </summary>
        public UInt16 TUID; //12,2
        public UInt16 Node; //14,2
        public UInt32 SFOD; //16,4
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public String Desc; //20
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public String HDesc; //84
    }


    [Serializable()]
    public struct DITEMTABLE
    {
        public UInt16 TUID;
        public UInt16 Node;
        public UInt16 Token;
        public UInt16 pToken;
        public UInt16 Offset;
        public UInt16 Width;
        public UInt16 IsStatic;
        public UInt32 Value;
        public UInt32 DefValue;
        public UInt32 Relation;
        public UInt32 RelationValue;
        public UInt32 SFOD;
        public String Desc;
        public String HDesc;
        public Byte[] TxtItem;
        public bool bChang; //if some item need patch
        public int iNeedPatch;
    }
    //框架结构
    [Serializable()]
    public struct DFRAMETABLE
    {
        public UInt16 TUID;
        public UInt16 Node;
        public String Desc;
        public String HDesc;
    }


    public struct TokenItem
    {
        public int iToken;
        public String Desc;        
    }

    public struct Rela500
    {
        public int iMin;
        public int iStep;
        public int iMax;
        public int iBase;
        public int iLocDecVal;
        public int iBaseFlag;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    internal struct TokPriv1Luid
    {
        public int Count;
        public long Luid;
        public int Attr;
    }    
}
