/*
 * Converts between OCPanel attribute words and their flags, and scales a setting's raw value.
 * ToType unpacks the read-only bit, a one-bit-per-type field and three flag bits. ToAttribute
 * packs them back, and its shorter overloads fill fixed defaults before calling the full form.
 * ToCurrentValue divides CurrentValue by the range's Precision.
 */
using System;
using Norrano.Utilities;

namespace Norrano.EnvironemntControl.OCPanel
{
    /// <summary>
    /// Type n is stored as attribute bit n + 1 (bits 1 to 3).
    /// </summary>
    public enum OCPanelControlType
    {
        Frequency,
        Voltage,
        Others
    }

    public static class OCPanelConvert
    {
        /// <summary>
        /// Keeps only the type; every flag is read and dropped.
        /// </summary>
        public static void ToType(UInt32 sourceAttribute, out OCPanelControlType pControlType)
        {
            Boolean bReadOnly = false;
            Boolean bRefreshBit = false;
            Boolean bIsBitSet4 = false;
            Boolean bIsBitSet30 = false;
            ToType(sourceAttribute, out bReadOnly, out pControlType, out bIsBitSet4, out bIsBitSet30, out bRefreshBit);
        }

        /// <summary>
        /// Its single refresh output is bit 31; bits 4 and 30 are dropped.
        /// </summary>
        public static void ToType(UInt32 sourceAttribute, out Boolean pbReadOnly, out OCPanelControlType pControlType, out Boolean pbRefreshBit)
        {
            Boolean bIsBitSet4 = false;
            Boolean bIsBitSet30 = false;
            ToType(sourceAttribute, out pbReadOnly, out pControlType, out bIsBitSet4, out bIsBitSet30, out pbRefreshBit);
        }

        /// <summary>
        /// Layout: bit0 read-only, bits1-3 one bit per type, bit4 active, bit30 and bit31 refresh.
        /// Example: 0x80000013 gives read-only, Frequency, active and bit31.
        /// </summary>
        public static void ToType(UInt32 sourceAttribute, out Boolean pbReadOnly, out OCPanelControlType pControlType, out Boolean pbActiveBit4, out Boolean pbRefreshBit30, out Boolean pbRefreshBit31)
        {
            pbReadOnly = false;
            pControlType = OCPanelControlType.Frequency;
            pbActiveBit4 = false;
            pbRefreshBit30 = false;
            pbRefreshBit31 = false;

            // An attribute of 0 returns the defaults above: Frequency, with every flag false. A
            // nonzero attribute with neither bit 1 nor bit 2, such as 0x1 or 0x8, reads as Others.
            if (sourceAttribute == 0) return;

            pbReadOnly = BitWiseHelper.IsBitSet(sourceAttribute, 0);

			// One bit per type, as ToAttribute writes it: bit 1 Frequency, bit 2 Voltage, else Others.
			if (BitWiseHelper.IsBitSet(sourceAttribute, 1))
			{
				// Bit 1 is tested first, so an attribute with both bits 1 and 2 set, such as 0x6,
				// reads as Frequency.
				pControlType = OCPanelControlType.Frequency;
			}
			else if (BitWiseHelper.IsBitSet(sourceAttribute, 2))
			{
				pControlType = OCPanelControlType.Voltage;
			}
			else
			{
				pControlType = OCPanelControlType.Others;
			}

            pbActiveBit4 = BitWiseHelper.IsBitSet(sourceAttribute, 4);
            pbRefreshBit30 = BitWiseHelper.IsBitSet(sourceAttribute, 30);
            pbRefreshBit31 = BitWiseHelper.IsBitSet(sourceAttribute, 31);
        }

        /// <summary>
        /// Always sets the active bit 4, clears bit 30 and starts from 0. For example,
        /// ToAttribute(false, Voltage, true) gives 0x4 | 0x10 | 0x80000000 = 0x80000014.
        /// </summary>
        public static void ToAttribute(Boolean bReadOnly, OCPanelControlType controlType, Boolean bRefreshBit31, out UInt32 pNewAttribute)
        {
            ToAttribute(bReadOnly, controlType, true, false, bRefreshBit31, out pNewAttribute);
        }

        /// <summary>
        /// Builds from an empty source word, so no earlier bits survive.
        /// </summary>
        public static void ToAttribute(Boolean bReadOnly, OCPanelControlType controlType, Boolean bActiveBit4, Boolean bRefreshBit30, Boolean bRefreshBit31, out UInt32 pNewAttribute)
        {
            ToAttribute(0, bReadOnly, controlType, bActiveBit4, bRefreshBit30, bRefreshBit31, out pNewAttribute);
        }

        /// <summary>
        /// The type is encoded as a single shifted bit, not as a code: Frequency sets 0x2, Voltage
        /// 0x4 and Others 0x8, as ToType reads them.
        /// </summary>
        public static void ToAttribute(UInt32 sourceAttribute, Boolean bReadOnly, OCPanelControlType controlType, Boolean bActiveBit4, Boolean bRefreshBit30, Boolean bRefreshBit31, out UInt32 pNewAttribute)
        {
            UInt32 iTempValue1 = 0;
            UInt32 iTempValue2 = 0;
            Int32 iShiftValue = 0;
            UInt32 iTempBit = 0x01;

            pNewAttribute = 0;
            // The shift is the type's enum value plus 1, so Others (2) gives 1 << 3 = 0x8.
            iShiftValue = (Int32)controlType;
            iShiftValue = iShiftValue + 1;
            iTempValue2 = iTempBit << iShiftValue;
            iTempValue1 = iTempValue2;
            // The type bit is ORed into sourceAttribute, keeping every bit it already had,
            // including a different type bit. Bits 0, 4, 30 and 31 are then forced below, so their
            // old values never survive.
            iTempValue2 = iTempValue1 | sourceAttribute;

            if (bReadOnly == true)
            {
                iTempValue1 = BitWiseHelper.BitSet(iTempValue2, 0);
            }
            else
            {
                iTempValue1 = BitWiseHelper.ZeroBit(iTempValue2, 0);
            }
            iTempValue2 = iTempValue1;

            if (bActiveBit4 == true)
            {
                iTempValue1 = BitWiseHelper.BitSet(iTempValue2, 4);
            }
            else
            {
                iTempValue1 = BitWiseHelper.ZeroBit(iTempValue2, 4);
            }
            iTempValue2 = iTempValue1;
            
            if (bRefreshBit30 == true)
            {
                iTempValue1 = BitWiseHelper.BitSet(iTempValue2, 30);
            }
            else
            {
                iTempValue1 = BitWiseHelper.ZeroBit(iTempValue2, 30);
            }
            iTempValue2 = iTempValue1;

            if (bRefreshBit31 == true)
            {
                iTempValue1 = BitWiseHelper.BitSet(iTempValue2, 31);
            }
            else
            {
                iTempValue1 = BitWiseHelper.ZeroBit(iTempValue2, 31);
            }

            // Example: sourceAttribute 0x40000001, not read-only, Others, bits 4 and 30 false, bit
            // 31 true. This gives 0x40000009 after the OR, 0x40000008 after bit 0, 0x8 after bit
            // 30 and 0x80000008 out.
            pNewAttribute = iTempValue1;
        }

        /// <summary>
        /// Returns CurrentValue as a float, divided by Precision when Precision is above 1.
        /// CurrentValue 1250 with Precision 1000 gives 1.25, and with Precision 0 or 1 gives 1250.
        /// ValueRange is read only for a nonzero value, where a null range throws.
        /// </summary>
        public static void ToCurrentValue(OCPanelConfigData sourceConfig, out Single pNewValue)
        {
            Single iTempValue1 = 0;
            Single iTempValue2 = 0;

            pNewValue = 0;
            if (sourceConfig.CurrentValue == 0) return;

            pNewValue = Convert.ToSingle(sourceConfig.CurrentValue);
            if (sourceConfig.ValueRange.Precision == 0) return;
            if (sourceConfig.ValueRange.Precision == 1) return;

            // Both operands become Single, which holds integers exactly only up to 16,777,216, so
            // larger raw values may round before the division.
            iTempValue1 = Convert.ToSingle(sourceConfig.ValueRange.Precision);
            iTempValue2 = Convert.ToSingle(sourceConfig.CurrentValue);
            pNewValue = iTempValue2 / iTempValue1;

            return;
        }
    }
}
