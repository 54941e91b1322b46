/*
 * Parses text into a float with en-US number rules, so a dot is the decimal separator whatever the
 * machine's culture, optionally splitting a trailing unit off at a space. Empty or unparsable text
 * yields 0 instead of an exception.
 */
using System;
using System.Globalization;

namespace Norrano.EnvironemntControl.DataStructure
{
    internal static class ConvertBaseDataType
    {
        /// <summary>
        /// 數值轉乘 float
        /// </summary>
        /// <param name="numberValue"></param>
        /// <param name="bWithUnitText">true = 單位數字格式, false = 純數字格式</param>
        /// <returns></returns>
        public static float ToSingle(string numberValue, bool bWithUnitText)
        {
            float nResult = 0.0f;

            string numericText = string.Empty;
            string unitText = string.Empty;

            float nValue = 0.0f;

            // NumberStyles.Number accepts a sign, a decimal point, thousands separators and
            // surrounding spaces, so "1,234.5" parses as 1234.5.
            NumberStyles numberStyle = NumberStyles.Number;
            CultureInfo cultureInfoUS = CultureInfo.CreateSpecificCulture("en-US");

            // Null or empty text returns 0, the same result as unparsable text or the text "0".
            if (string.IsNullOrEmpty(numberValue))
                return nResult;

            if (bWithUnitText)
            {
                // Only the part before the space is parsed; the unit part is discarded in this
                // overload.
                StringToken.Split(numberValue, " ", ref numericText, ref unitText);

                if (!float.TryParse(numericText, numberStyle, cultureInfoUS, out nValue))
                    return nResult;
            }
            else
            {
                if (!float.TryParse(numberValue, numberStyle, cultureInfoUS, out nValue))
                    return nResult;
            }

            nResult = nValue;

            return nResult;
        }

        /// <summary>
        /// 數值+單位轉成為single value and unit string
        /// </summary>
        /// <param name="numberWithUnitText"></param>
        /// <param name="resultValue"></param>
        /// <param name="resultUnit"></param>
        public static void ToSingle(string numberWithUnitText, out float resultValue, out string resultUnit)
        {
            string numericText = string.Empty;
            string unitText = string.Empty;

            float nValue = 0.0f;

            NumberStyles numberStyle = NumberStyles.Number;
            CultureInfo cultureInfoUS = CultureInfo.CreateSpecificCulture("en-US");

            // Both outputs are set before any early return, so callers get 0 and an empty unit on
            // every failure path.
            resultValue = 0.0f;
            resultUnit = string.Empty;
            if (string.IsNullOrEmpty(numberWithUnitText))
                return;

            StringToken.Split(numberWithUnitText, " ", ref numericText, ref unitText);
            // The unit is stored before the number is parsed, so text with an unparsable number
            // still returns its unit together with the value 0.
            if (unitText.Length > 0)
                resultUnit = unitText;

            if (!float.TryParse(numericText, numberStyle, cultureInfoUS, out nValue))
                return;

            resultValue = nValue;
        }
    }
}
