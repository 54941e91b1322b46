/*
 * Splits a packed health ID by bit mask. ToHealthNumber keeps bits 0 to 3 and 8 to 15, and
 * ToLedNumber keeps only bits 4 to 7, unshifted. For example, 0x1234 gives 0x1204 and 0x30.
 */
namespace Norrano.EnvironemntControl.CoolingDevice.Fan
{
    internal static class MotherboardHealthIdentifierMask
    {
        public static uint ToHealthNumber(uint healthID)
        {
            uint uHealthNumber = 0;
            if(healthID == 0)
            {
                return uHealthNumber;
            }

            uHealthNumber = 0xff0f & healthID;
            return uHealthNumber;
        }

        public static uint ToLedNumber(uint healthID)
        {
            uint uLedNumber = 0;
            if (healthID == 0x00)
            {
                return uLedNumber;
            }
            uLedNumber = 0x000f0 & healthID;
            return uLedNumber;        
        }

    }
}
