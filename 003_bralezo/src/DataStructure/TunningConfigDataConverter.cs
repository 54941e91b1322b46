using System.Collections.Generic;

namespace bralezo.DataStructure
{
    /// <summary>
    /// One tuning item as an overclock profile keeps it.
    /// </summary>
    public class OverclockProfileData
    {
        public OverclockProfileData()
        {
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
        /// Puts the profile's values into the live items: as the value to apply (CurrentValue) when
        /// bUpdateCurrentValue is true, otherwise as the value in force (ActiveValue).
        /// </summary>
        public void ToConfigData(ref List<OverclockProfileData> pProfileDatas, ref List<TunningConfigData> pTunningConfigDatas, bool bUpdateCurrentValue)
        {
            foreach (OverclockProfileData profileData in pProfileDatas)
            {
                foreach (TunningConfigData configData in pTunningConfigDatas)
                {
                    if (configData.ApplicationId != profileData.ApplicationId || configData.Type != profileData.Type) continue;
                    if (bUpdateCurrentValue)
                        configData.CurrentValue = profileData.CurrentValue;
                    else
                        configData.ActiveValue = profileData.CurrentValue;
                }
            }
        }

        public void ToSaveTunningConfigData(ref List<OverclockProfileData> pProfileDatas, ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
        {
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
    }
}
