/*
 * Converts a UInt32 into other numeric types and into text. Most conversions first pass the value
 * through TranslateUInt32ToInt32, which reinterprets its 32 bits as a signed Int32, so inputs
 * above Int32.MaxValue arrive as negative numbers. The narrowing methods then range-check that
 * signed value and throw OverflowException when it does not fit the target. The unsigned targets
 * skip the reinterpretation and use the value as given. The class keeps no state, so calls can
 * come in any order.
 */
using System;

namespace bralezo.DataStructure
{
    public static class EasyUnsignedValueConvert
    {
        public static decimal ToDecimal(UInt32 value)
        {
            Int32 srcInt = 0;

            TranslateUInt32ToInt32(value, ref srcInt);

            if ((decimal)srcInt < Decimal.MinValue || (decimal)srcInt > Decimal.MaxValue)
            {
                throw new OverflowException(string.Format("{0} is out of range of the decimal data type.", value));
            }

            return srcInt;
        }

        public static double ToDouble(UInt32 value)
        {
            Int32 srcInt = 0;

            TranslateUInt32ToInt32(value, ref srcInt);

            if (srcInt < Double.MinValue || srcInt > Double.MaxValue)
            {
                throw new OverflowException(string.Format("{0} is out of range of the double data type.", value));
            }

            return srcInt;
        }

        /// <summary>
        /// The check runs on the reinterpreted value, so 40000 throws while 4294967295 becomes -1
        /// and is returned.
        /// </summary>
        public static Int16 ToInt16(UInt32 value)
        {
            Int32 srcInt = 0;

            TranslateUInt32ToInt32(value, ref srcInt);

            if (srcInt < Int16.MinValue || srcInt > Int16.MaxValue)
            {
                throw new OverflowException(string.Format("{0} is out of range of the short data type.", value));
            }

            return (Int16)srcInt;
        }

        public static Int32 ToInt32(UInt32 value)
        {
            Int32 srcInt = 0;

            TranslateUInt32ToInt32(value, ref srcInt);

            if (srcInt < Int32.MinValue || srcInt > Int32.MaxValue)
            {
                throw new OverflowException(string.Format("{0} is out of range of the Int32 data type.", value));
            }

            return srcInt;
        }

        /// <summary>
        /// No range check here: the signed Int32 widens to Int64, so 4294967295 returns -1 rather
        /// than 4294967295.
        /// </summary>
        public static Int64 ToInt64(UInt32 value)
        {
            Int32 srcInt = 0;

            TranslateUInt32ToInt32(value, ref srcInt);

            return srcInt;
        }

        /// <summary>
        /// 4294967168 reinterprets to -128 and passes the check, while 200 stays 200 and throws.
        /// </summary>
        public static SByte ToSByte(UInt32 value)
        {
            Int32 srcInt = 0;

            TranslateUInt32ToInt32(value, ref srcInt);

            if (srcInt < SByte.MinValue || srcInt > SByte.MaxValue)
            {
                throw new OverflowException(string.Format("{0} is out of range of the SByte data type.", value));
            }

            return (SByte)srcInt;
        }

        public static Single ToSingle(UInt32 value)
        {
            Int32 srcInt = 0;

            TranslateUInt32ToInt32(value, ref srcInt);

            return srcInt;
        }

        /// <summary>
        /// The text shows the signed form, so 3000000000 yields "-1294967296".
        /// </summary>
        public static String ToString(UInt32 value)
        {
            Int32 srcInt = 0;

            TranslateUInt32ToInt32(value, ref srcInt);

            return srcInt.ToString();
        }

        /// <summary>
        /// Works on the unsigned value directly, with no reinterpretation, so 70000 throws while
        /// 65535 returns 65535.
        /// </summary>
        public static UInt16 ToUInt16(UInt32 value)
        {
            if (value < 0 || value > UInt16.MaxValue)
            {
                throw new OverflowException(string.Format("{0} is out of range of the UInt16 data type.", value));
            }

            return (UInt16)value;
        }

        public static UInt32 ToUInt32(UInt32 value)
        {
            if (value < 0 || value > UInt32.MaxValue)
            {
                throw new OverflowException(string.Format("{0} is out of range of the UInt32 data type.", value));
            }

            return value;
        }

        public static UInt64 ToUInt64(UInt32 value)
        {
            return value;
        }

        /// <summary>
        /// Zero takes an early return with destVal set to 0. Any other value is cast unchecked,
        /// keeping its bits, so inputs of 2^31 or more come out as the input minus 2^32; for
        /// example, 2147483648 gives -2147483648.
        /// </summary>
        private static void TranslateUInt32ToInt32(UInt32 srcVal, ref Int32 destVal)
        {
            Int32 srcInt = 0;

            destVal = 0;

            if (srcVal == 0)
            {
                return;
            }

            srcInt = unchecked((Int32)srcVal);
            destVal = srcInt;
        }
    }
}
