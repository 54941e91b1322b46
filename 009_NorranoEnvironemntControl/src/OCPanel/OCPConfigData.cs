/*
 * Holds one OCPanel setting: an application ID, current and default values, an attribute word and
 * a value range. Every value is an unsigned 32-bit number, so none can be negative. Two
 * comparisons work on CurrentValue: one against another setting's current value, one against
 * another setting's range.
 */
using System;

namespace Norrano.EnvironemntControl.OCPanel
{
    public class OCPanelValueRange
    {
        /// <summary>
        /// OCPanelConvert.ToCurrentValue divides CurrentValue by this when it is above 1; 0 and 1
        /// leave the value unscaled.
        /// </summary>
        public UInt32 Precision
        {
            get;
            set;
        }

        public UInt32 Minimum
        {
            get;
            set;
        }

        public UInt32 Increment
        {
            get;
            set;
        }

        public UInt32 Maximum
        {
            get;
            set;
        }
    }

    public class OCPanelConfigData
    {
        /// <summary>
        /// Starts every number at 0 and gives a fresh all-zero range, so ValueRange is non-null
        /// unless a caller replaces it. ApplicationID 0 equals OCPanelApplicationID.Unknown.
        /// </summary>
        public OCPanelConfigData()
        {
            this.ApplicationID = 0x00;
            this.CurrentValue = 0;
            this.DefaultValue = 0;
            this.Attribute = 0;
            this.ValueRange = new OCPanelValueRange();
        }

        public int ApplicationID
        {
            get;
            set;
        }

        public UInt32 CurrentValue
        {
            get;
            set;
        }

        public UInt32 DefaultValue
        {
            get;
            set;
        }

        public OCPanelValueRange ValueRange
        {
            get;
            set;
        }

        public UInt32 Attribute
        {
            get;
            set;
        }

        /// <summary>
        /// Orders by CurrentValue alone, returning 1, -1 or 0, and ignores ApplicationID and the
        /// range; a null target throws. The class does not implement IComparable, so sorting must
        /// pass this as a delegate.
        /// </summary>
        public int CompareTo(OCPanelConfigData targetConfigData)
        {
            int iResult = 0;
            if (this.CurrentValue > targetConfigData.CurrentValue)
            {
                iResult = 1;
            }
            else if (this.CurrentValue < targetConfigData.CurrentValue)
            {
                iResult = -1;
            }
            else
            {
                iResult = 0;
            }

            return iResult;
        }

        /// <summary>
        /// Tests this CurrentValue against the target's range, with both bounds inclusive. For a
        /// range of 100 to 140, 150 gives 1, 90 gives -1, and 100 or 140 give 0. With the default
        /// all-zero range only 0 gives 0, and Increment and Precision are never checked.
        /// </summary>
        public int CompareToValueRange(OCPanelConfigData targetConfigData)
        {
            int iResult = 0;
            if (this.CurrentValue > targetConfigData.ValueRange.Maximum)
            {
                iResult = 1;
            }
            else if (this.CurrentValue < targetConfigData.ValueRange.Minimum)
            {
                iResult = -1;
            }
            else
            {
                iResult = 0;
            }

            return iResult;
        }
    }
}
