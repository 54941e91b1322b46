/*
 * Reads the current memory (DDR) ratio from the easy setup table through EasySetupComWrapper. The
 * constructor creates the wrapper, and GetMemoryRatio passes the request to
 * RetrieveMemoryRatioData. That method fetches every device description and takes the first one
 * whose application ID is the DDR ratio ID. RetrieveCurrentValue then turns the raw option value
 * into a float by adjusting index-based values, finding the precision from the matching value
 * range, dividing by it and rounding to two decimals. If no description matches, the ratio stays
 * 0, and exceptions reach the caller unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ezflib;
using Norrano.EnvironemntControl.DataStructure;

namespace Norrano.EnvironemntControl.EasyFunctions
{
    /// <summary>
    /// Easy setup table access class for load current definition of easy setup option name and value
    /// </summary>
    public class EasySetupTable
    {
        /// <summary>
        /// Value of Application ID for DDR ratio option in easy setup/smi table
        /// </summary>
        const byte VAL_APPID_DDR_RATIO = 0x09;

        /// <summary>
        /// Easy setup com wrapper object for dll call
        /// </summary>
        private EasySetupComWrapper m_easySetupMgr;

        /// <summary>
        /// Default constructor of EasySetupTable class
        /// </summary>
        public EasySetupTable()
        {
            // The wrapper is only created here, and the retrieval methods use m_easySetupMgr
            // without checking it for null.
            InitObjects();
        }

        #region [ Public methods ]

        /// <summary>
        /// Get current memory ratio value of easy setup table
        /// </summary>
        /// <param name="pCurrentMemoryRatio">current memory ratio value retrieved from easy setup table</param>
        public void GetMemoryRatio(out float pCurrentMemoryRatio)
        {
            // Out parameters must be set before the call, so a caller sees 0 when no DDR ratio
            // option is found or the retrieval throws.
            pCurrentMemoryRatio = 0;

            try
            {
                RetrieveMemoryRatioData(out pCurrentMemoryRatio);
            }
            catch
            {
                throw;
            }
        }

        #endregion [ Public methods ]

        #region [ Private methods ]

        /// <summary>
        /// Member method of EasySetupTable, initial easy setup com wrapper object
        /// </summary>
        private void InitObjects()
        {
            if (m_easySetupMgr == null)
            {
                m_easySetupMgr = new EasySetupComWrapper();
            }
        }

        /// <summary>
        /// Leaves pCurrentMemoryRatio at 0 when the wrapper returns no description with the DDR
        /// ratio application ID.
        /// </summary>
        private void RetrieveMemoryRatioData(out float pCurrentMemoryRatio)
        {
            pCurrentMemoryRatio = 0;

            bool bFound = false;
            float pDefaultMemoryRatio = 0;

            try
            {
                List<EasySetupDeviceDescription> descriptions = new List<EasySetupDeviceDescription>();
                // The wrapper fills the list passed by reference with the table's current option
                // descriptions.
                m_easySetupMgr.GetCurrentValue(ref descriptions);

                EasySetupDeviceDescription aDescription;
                foreach (EasySetupDeviceDescription description in descriptions)
                {
                    aDescription = description;

                    byte appId = description.Attribute.cApplicationId;
                    if (appId == VAL_APPID_DDR_RATIO)
                    {
                        RetrieveCurrentValue(ref aDescription, out pCurrentMemoryRatio, out pDefaultMemoryRatio);
                        bFound = true;
                    }

                    // Stops at the first match, so any later descriptions with the same
                    // application ID are ignored.
                    if (bFound) break;
                }

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// When CurrentValue is 0, DefaultValue is used instead. A non-index value of 2400 in a
        /// range 0 to 5000 with precision 100 gives 24.00.
        /// </summary>
        private void RetrieveCurrentValue(ref EasySetupDeviceDescription deviceDescription, out float pCurrentValue, out float pDefaultValue)
        {
            ulong uValue = 0;
            string sValue = string.Empty;
            float fPrecision = 0;

            pCurrentValue = 0;
            pDefaultValue = 0;

            if (deviceDescription == null) return;

            if (deviceDescription.CurrentValue > 0)
            {
                if (deviceDescription.Attribute.bIndexBaseValue == true)
                {
                    EasyValueRange range = deviceDescription.ValueRanges[0];

                    // For application ID 0x01, a nonzero value below the first range's Increment
                    // is treated as an index: the auto and normal option slots are subtracted,
                    // then the result is scaled. For example, current 3 with both slots (optional
                    // 2), increment 100 and base 800 gives (3 - 2) * 100 + 800 = 900.
                    if (deviceDescription.Attribute.cApplicationId == 0x01 && deviceDescription.CurrentValue < 8000)
                    {
                        if (deviceDescription.CurrentValue < range.Increment && deviceDescription.CurrentValue != 0)
                        {
                            ulong optional = 0;

                            if (deviceDescription.Attribute.bAutoOption == true) optional++;
                            if (deviceDescription.Attribute.bNormalOptionExistence == true) optional++;

                            uValue = ((deviceDescription.CurrentValue - optional) * range.Increment) + range.BaseValue;
                        }
                        else
                        {
                            uValue = deviceDescription.CurrentValue + range.BaseValue;
                        }
                    }
                    else
                    {
                        uValue = deviceDescription.CurrentValue;
                    }

                    // Every index-based path then adds one for each of the auto and normal
                    // options, so the 900 above becomes 902.
                    if (deviceDescription.Attribute.bAutoOption == true) ++uValue;
                    if (deviceDescription.Attribute.bNormalOptionExistence == true) ++uValue;
                }
                else
                {
                    uValue = deviceDescription.CurrentValue;
                }
            }
            else
            {
                uValue = deviceDescription.DefaultValue;
            }

            // The first range that contains uValue supplies the precision, and a precision of 0 is
            // treated as 1. If no range contains uValue, fPrecision keeps its initial 0.
            for (int i = 0; i < deviceDescription.ValueRanges.Count; ++i)
            {
                EasyValueRange range = deviceDescription.ValueRanges[i];

                if (uValue >= range.BaseValue && uValue <= range.MaximumValue)
                {
                    fPrecision = range.Precision == 0 ? 1 : range.Precision; 
                    break;
                }
            }

            float fCurrentValue = 0;
            float fDefaultValue = 0;

            float val = 0;
            val = (float)uValue;
            fCurrentValue = val / fPrecision;

            // The default is divided by the same precision that was found for the current value.
            val = (float)deviceDescription.DefaultValue;
            fDefaultValue = val / fPrecision;

            // Rounds to two decimals, and midpoints round away from zero.
            pCurrentValue = (float)Math.Round(fCurrentValue, 2, MidpointRounding.AwayFromZero);
            pDefaultValue = (float)Math.Round(fDefaultValue, 2, MidpointRounding.AwayFromZero);
        }
        #endregion [ Private methods ]
    }
}
