/*
 * Converts tuning items between four forms: the live TunningConfigData, the saved
 * SaveTunningConfigData, the profile OverclockProfileData and the ControlConfigData shown in the
 * user interface. Copies into a list empty the target first and keep the source order. Merges into
 * live items match on ApplicationId and Type together. For the user interface, AllowedValues
 * expands an item's value ranges into one flat list of raw values. The choice texts and the chosen
 * index both refer to positions in that list, so converting back needs the same ranges that built
 * the control.
 */
using System.Collections.Generic;
using System.Globalization;

namespace bralezo.DataStructure
{
    /// <summary>
    /// One tuning item as an overclock profile keeps it.
    /// </summary>
    public class OverclockProfileData
    {
        public OverclockProfileData()
        {
            // Title starts empty rather than null, so profile items built from saved items, which
            // set no title, still have a usable Title.
            Title = string.Empty;
        }

        public string Title { get; set; }
        public int ApplicationId { get; set; }
        public TunningConfigDataType Type { get; set; }
        public uint CurrentValue { get; set; }
        public bool IsEditable { get; set; }
    }

    /// <summary>
    /// Converts tuning items between their live form (TunningConfigData), their saved form
    /// (SaveTunningConfigData) and their profile form (OverclockProfileData); items are matched by
    /// application id and type.
    /// </summary>
    public class TunningConfigDataConverter
    {
        /// <summary>
        /// Puts the profile's values into the live items: as a pending change (CurrentValue only)
        /// when bUpdateCurrentValue is true, otherwise as the items' values (CurrentValue and
        /// ActiveValue).
        /// </summary>
        public void ToConfigData(ref List<OverclockProfileData> pProfileDatas, ref List<TunningConfigData> pTunningConfigDatas, bool bUpdateCurrentValue)
        {
            // Every profile item is tried against every live item. A live item matched by several
            // profile items keeps the last one's value, and profile items with no match are
            // ignored. Live items are changed in place; none are added or removed.
            foreach (OverclockProfileData profileData in pProfileDatas)
            {
                foreach (TunningConfigData configData in pTunningConfigDatas)
                {
                    if (configData.ApplicationId != profileData.ApplicationId || configData.Type != profileData.Type) continue;
                    configData.CurrentValue = profileData.CurrentValue;
                    if (!bUpdateCurrentValue)
                        configData.ActiveValue = profileData.CurrentValue;
                }
            }
        }

        public void ToSaveTunningConfigData(ref List<OverclockProfileData> pProfileDatas, ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
        {
            // The target is emptied first, so it ends with one saved item per profile item, in the
            // same order. Title is not copied.
            pSaveTunningConfigDatas.Clear();
            foreach (OverclockProfileData profileData in pProfileDatas)
            {
                SaveTunningConfigData saveData = new SaveTunningConfigData();
                saveData.ApplicationId = profileData.ApplicationId;
                saveData.Type = profileData.Type;
                saveData.CurrentValue = profileData.CurrentValue;
                saveData.IsEditable = profileData.IsEditable;
                pSaveTunningConfigDatas.Add(saveData);
            }
        }

        /// <summary>
        /// The live item's CurrentValue, the pending value rather than ActiveValue, is what gets
        /// saved.
        /// </summary>
        public void ToSaveTunningConfigData(ref List<TunningConfigData> pTunningConfigDatas, ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
        {
            pSaveTunningConfigDatas.Clear();
            foreach (TunningConfigData configData in pTunningConfigDatas)
            {
                SaveTunningConfigData saveData = new SaveTunningConfigData();
                saveData.ApplicationId = configData.ApplicationId;
                saveData.Type = configData.Type;
                saveData.CurrentValue = configData.CurrentValue;
                saveData.IsEditable = configData.IsEditable;
                pSaveTunningConfigDatas.Add(saveData);
            }
        }

        public void ToProfileData(ref List<SaveTunningConfigData> pSaveTunningConfigDatas, ref List<OverclockProfileData> pProfileDatas)
        {
            pProfileDatas.Clear();
            foreach (SaveTunningConfigData saveData in pSaveTunningConfigDatas)
            {
                // No Title is set, so these profile items keep the empty Title from the
                // constructor.
                pProfileDatas.Add(new OverclockProfileData { ApplicationId = saveData.ApplicationId, Type = saveData.Type, CurrentValue = saveData.CurrentValue, IsEditable = saveData.IsEditable });
            }
        }

        public void ToProfileData(ref List<TunningConfigData> pTunningConfigDatas, ref List<OverclockProfileData> pProfileDatas)
        {
            pProfileDatas.Clear();
            foreach (TunningConfigData configData in pTunningConfigDatas)
            {
                pProfileDatas.Add(new OverclockProfileData { Title = configData.Title, ApplicationId = configData.ApplicationId, Type = configData.Type, CurrentValue = configData.CurrentValue, IsEditable = configData.IsEditable });
            }
        }

        /// <summary>
        /// An item as the user interface offers it: every value its ranges allow, as texts
        /// (value / precision), and the indexes of the current, default and active
        /// values among them.
        /// </summary>
        public void ToControlConfigData(ref TunningConfigData configData, ref ControlConfigData pControlConfigData)
        {
            // Example: one range with BaseValue 100, MaximumValue 120, Increment 10 and Precision
            // 100 gives the values 100, 110, 120 and the texts 1, 1.1, 1.2.
            List<uint> values = AllowedValues(configData);
            pControlConfigData.Title = configData.Title;
            pControlConfigData.Hint = configData.Hint;
            pControlConfigData.ApplicationId = configData.ApplicationId;
            pControlConfigData.Type = configData.Type;
            pControlConfigData.IsEditable = configData.IsEditable;
            pControlConfigData.Parameters.Clear();
            foreach (uint value in values)
            {
                uint precision = PrecisionOf(configData, value);
                // Invariant culture keeps the decimal point a dot, whatever the machine's locale.
                pControlConfigData.Parameters.Add(((double)value / precision).ToString(CultureInfo.InvariantCulture));
            }
            // IndexOf gives the first match, or -1 when the value is not in the list; with the
            // range above, a CurrentValue of 115 gives -1.
            pControlConfigData.DefaultIndex = values.IndexOf(configData.DefaultValue);
            pControlConfigData.ActiveIndex = values.IndexOf(configData.ActiveValue);
            pControlConfigData.CurrentIndex = values.IndexOf(configData.CurrentValue);
        }

        public void ToControlConfigData(ref List<TunningConfigData> pTunningConfigDatas, ref ControlConfigDataCollection pControlConfigDatas)
        {
            pControlConfigDatas.Clear();
            foreach (TunningConfigData item in pTunningConfigDatas)
            {
                // A foreach variable cannot be passed by ref, so each item is first put in a
                // local.
                TunningConfigData configData = item;
                ControlConfigData controlData = new ControlConfigData();
                ToControlConfigData(ref configData, ref controlData);
                pControlConfigDatas.Add(controlData);
            }
        }

        /// <summary>
        /// The values chosen in the user interface (the value at each item's CurrentIndex) as saved
        /// items.
        /// </summary>
        public void ToSaveTunningConfigData(ref List<TunningConfigData> pTunningConfigDatas, ref ControlConfigDataCollection pControlConfigDatas, ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
        {
            pSaveTunningConfigDatas.Clear();
            foreach (TunningConfigData configData in pTunningConfigDatas)
            {
                // Only the first control item with the same ApplicationId and Type is used,
                // because of the break below. A live item with no control item gets no saved item.
                foreach (ControlConfigData controlData in pControlConfigDatas)
                {
                    if (controlData.ApplicationId != configData.ApplicationId || controlData.Type != configData.Type) continue;
                    // The value list is rebuilt from the live item's ranges. CurrentIndex only
                    // means the same value if those ranges have not changed since
                    // ToControlConfigData built the control.
                    List<uint> values = AllowedValues(configData);
                    SaveTunningConfigData saveData = new SaveTunningConfigData();
                    saveData.ApplicationId = configData.ApplicationId;
                    saveData.Type = configData.Type;
                    saveData.IsEditable = controlData.IsEditable;
                    // An index outside the list, such as the -1 from an unmatched value, falls
                    // back to the live item's CurrentValue.
                    saveData.CurrentValue = (controlData.CurrentIndex >= 0 && controlData.CurrentIndex < values.Count) ? values[controlData.CurrentIndex] : configData.CurrentValue;
                    pSaveTunningConfigDatas.Add(saveData);
                    break;
                }
            }
        }

        private static List<uint> AllowedValues(TunningConfigData configData)
        {
            List<uint> values = new List<uint>();
            foreach (TunningValueRange range in configData.ValueRanges)
            {
                // A range with no increment stands for its single BaseValue, since stepping by
                // zero would never end.
                if (range.Increment == 0)
                {
                    values.Add(range.BaseValue);
                    continue;
                }
                // Counting in ulong keeps value plus Increment from wrapping past the top of the
                // uint range and looping forever. Example: BaseValue 8, MaximumValue 12, Increment
                // 2 gives 8, 10, 12. A BaseValue above MaximumValue adds nothing.
                for (ulong value = range.BaseValue; value <= range.MaximumValue; value += range.Increment)
                {
                    values.Add((uint)value);
                }
            }
            return values;
        }

        private static uint PrecisionOf(TunningConfigData configData, uint value)
        {
            foreach (TunningValueRange range in configData.ValueRanges)
            {
                // The first range that contains the value decides. A Precision of 0, or no
                // containing range, gives 1, so the division in ToControlConfigData never divides
                // by zero.
                if (value >= range.BaseValue && value <= range.MaximumValue) return range.Precision == 0 ? 1 : range.Precision;
            }
            return 1;
        }
    }
}
