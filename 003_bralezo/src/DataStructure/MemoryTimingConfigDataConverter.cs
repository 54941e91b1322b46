/*
 * Converts memory timing settings between their stored form, with raw values and stepped value
 * ranges, and a display form holding option strings plus a selected index. ToControlConfigData
 * rebuilds the display collection by expanding every range into strings and locating the current
 * value among them. ToSaveTunningConfigData goes the other way: it matches each display entry to a
 * stored entry by register, turns the selected index back into a raw value, and marks the
 * selection as active. Both directions rely on enumerating ranges in the same order, so a change
 * to one enumeration must be mirrored in the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using bralezo.Memory;
using Norrano.EnvironemntControl.DataStructure;

namespace bralezo.DataStructure
{
    public class MemoryTimingConfigDataConverter
    {
        /// <summary>
        /// Clears the destination first, so an empty source yields an empty collection rather than
        /// leftover entries.
        /// </summary>
        public void ToControlConfigData(ref List<MemoryTimingConfigData> pSrcDatas, ref ControlMemoryTimingConfigDataCollection pDestDatas)
        {
            //check the data collection
            if (pDestDatas.Count > 0)
            {
                pDestDatas.Clear();
            }
            //check the data
            if (pSrcDatas.Count == 0)
            {
                return;
            }
            //translate
            foreach (var srcData in pSrcDatas)
            {
                var destData = new ControlMemoryTimingConfigData();
                // A foreach iteration variable cannot be passed by ref, hence the local copy.
                var source = srcData;
                this.Translate2ConfigData(ref source, ref destData);
                pDestDatas.Add(destData);
            }
        }

        /// <summary>
        /// Writes back only entries whose CurrentIndex is non-negative; an empty source or
        /// destination makes the call do nothing.
        /// </summary>
        public void ToSaveTunningConfigData(ref ControlMemoryTimingConfigDataCollection pSrcDatas, ref List<MemoryTimingConfigData> pDestDatas)
        {
            var arrayIndex = 0;
            var settingValue = 0;
            //check the data collection
            if (pSrcDatas.Count == 0)
            {
                return;
            }
            //check the data
            if (pDestDatas.Count == 0)
            {
                return;
            }
            //transfer
            foreach (var ctrlData in pSrcDatas)
            {
                // Entries are matched by register, not by position, so the two lists may be in
                // different orders.
                arrayIndex = this.SearchIndexOf(ctrlData.Register, ref pDestDatas);
                var configData = pDestDatas[arrayIndex];
                if (ctrlData.CurrentIndex < 0)
                {
                    continue;
                }
                // The stored value is the raw, unscaled range value: index 1 of range 100..200
                // step 50 gives 150, not the displayed 15.
                this.RetrieveCurrentValue(configData, ctrlData.CurrentIndex, ref settingValue);
                configData.CurrentValue = settingValue;
                //sync the selected index to active index
                ctrlData.ActiveIndex = ctrlData.CurrentIndex;
            }
        }

        /// <summary>
        /// Expands each value range, in order, into option strings of value divided by precision,
        /// then selects the option equal to the scaled current value. A zero precision is treated
        /// as 1. Example: precision 10, base 100, increment 50, maximum 200 gives "10", "15", "20";
        /// a current value of 150 scales to 15 and selects index 1. A range with zero increment, or
        /// with base equal to maximum, adds only its base value.
        /// </summary>
        protected virtual void Translate2ConfigData(ref MemoryTimingConfigData pSrcData, ref ControlMemoryTimingConfigData pDestData)
        {
            float precision = 0;
            float raw = 0;
            float tmpCurrentValue = 0;
            float tmpCurrent = 0;
            bool isFirstValue = false;
            ControlMemoryTimingConfigData ctrlData = pDestData;
            //translate data
            pDestData.Register = pSrcData.Register;
            pDestData.IsEditable = pSrcData.IsEditable;
            foreach (var range in pSrcData.ValueRanges)
            {
                precision = (range.Precision == 0) ? 1 : range.Precision;
                //Read BIOS current settling
                if (!isFirstValue)
                {
                    // The current value is scaled by the first range's precision only, while each
                    // later range's options use that range's own precision.
                    tmpCurrentValue = pSrcData.CurrentValue;
                    tmpCurrent = tmpCurrentValue / precision;
                    isFirstValue = true;
                }
                //translate BaseValue or ValueRage
                if ((range.Increment == 0) || (range.BaseValue == range.MaximumValue))
                {
                    tmpCurrentValue = range.BaseValue;
                    raw = tmpCurrentValue / precision;
                    ctrlData.Parameters.Add(raw.ToString());
                }
                else
                {
                    // The bound is inclusive, and steps that do not land on the maximum stop below
                    // it: base 0, step 3, maximum 10 gives 0, 3, 6, 9.
                    for (var i = range.BaseValue; i <= range.MaximumValue; i += range.Increment)
                    {
                        tmpCurrentValue = i;
                        raw = tmpCurrentValue / precision;
                        ctrlData.Parameters.Add(raw.ToString());
                    }
                }
            }
            //index -> combobox need
            ParameterStringCollection parameters = ctrlData.Parameters;
            // If the scaled current value matches no option, both indexes become -1, which
            // ToSaveTunningConfigData treats as nothing selected.
            ctrlData.CurrentIndex = this.SearchIndexOf(tmpCurrent, ref parameters);
            ctrlData.ActiveIndex = ctrlData.CurrentIndex;
        }

        /// <summary>
        /// Returns the position of the first entry with the given register, or -1 when none
        /// matches; an empty list returns 0 instead.
        /// </summary>
        private int SearchIndexOf(MemoryRegister targetRegister, ref List<MemoryTimingConfigData> pMemoryTimingConfigDatas)
        {
            int index = 0;
            bool foundReg = false;
            if (pMemoryTimingConfigDatas.Count == 0)
            {
                return index;
            }
            foreach (var setting in pMemoryTimingConfigDatas)
            {
                if (setting.Register != targetRegister)
                {
                    index++;
                }
                else
                {
                    foundReg = true;
                    break;
                }
            }
            if (!foundReg)
            {
                index = -1;
            }
            return index;
        }

        /// <summary>
        /// Parses each option back to a float and compares exactly, so a match depends on the
        /// string parsing back to the same float as the target. Parsing uses the current culture,
        /// as ToString did when the options were built. An empty list returns 0 and no match
        /// returns -1.
        /// </summary>
        private int SearchIndexOf(float targetValue, ref ParameterStringCollection stringArray)
        {
            int index = 0;
            bool foundValue = false;
            double tempConvert = 0;
            float tempValue = 0;
            if (stringArray.Count == 0)
            {
                return index;
            }
            foreach (string item in stringArray)
            {
                tempConvert = Convert.ToDouble(item);
                tempValue = (float)tempConvert;
                if (tempValue != targetValue)
                {
                    index++;
                }
                else
                {
                    foundValue = true;
                    break;
                }
            }
            if (!foundValue)
            {
                index = -1;
            }
            return index;
        }

        /// <summary>
        /// Counts through the options in the order Translate2ConfigData created them and returns
        /// the raw value at the given position. The zero-increment break comes after the position
        /// check, so a single-valued range still counts as one option. A position past the last
        /// option leaves the result at 0.
        /// </summary>
        private void RetrieveCurrentValue(MemoryTimingConfigData dataSource, int currentValueIndex, ref int pCurrentValue)
        {
            int index = 0;
            pCurrentValue = 0;
            //avoiding the wrong destination, we need to relocate the data from first
            foreach (var range in dataSource.ValueRanges)
            {
                for (int i = range.BaseValue; i <= range.MaximumValue; i += range.Increment)
                {
                    if (index != currentValueIndex)
                    {
                        index++;
                    }
                    else
                    {
                        pCurrentValue = i;
                        return;
                    }
                    if (range.Increment == 0)
                    {
                        break;
                    }
                }
            }
        }
    }
}
