using System.Collections.Generic;
using bralezo.DataStructure;

namespace bralezo.CPU
{
    /// <summary>
    /// The ratio range of a processor: from RatioMin to RatioMax by Step.
    /// </summary>
    public struct CpuRatioRange
    {
        public uint RatioMax;
        public uint RatioMin;
        public uint Step;
    }

    /// <summary>
    /// Processor ratio control: the ratio items read and written as tuning data, the running ratio
    /// with its range, and the power-saving mode.
    /// </summary>
    internal abstract class CpuRatio
    {
        public int CoreCount { get; set; }
        public int ThreadCount { get; set; }

        public abstract void SetRatio(ref List<SaveTunningConfigData> pSaveTunningConfigDatas, out bool bRebootSystem);
        public abstract void SetRatio(uint ratioValue, int threadcount, out bool bRebootSystem);
        public abstract void GetRatio(ref List<TunningConfigData> pTunningConfigDatas);
        public abstract void GetRatio(ref uint pRatioValue, ref CpuRatioRange pRatioRange);
        public abstract void SetSavingMode(int iMode, int threadcount);
    }
}
