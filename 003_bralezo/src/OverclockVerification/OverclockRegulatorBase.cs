/*
 * Declares the contract for platform-specific regulators, which receive the voltage, core,
 * frequency and graphics tuning lists by reference and may adjust entries in them.
 */
using System.Collections.Generic;

using bralezo.DataStructure;
using bralezo.CPU;
using bralezo.Mainboard;
using bralezo.OverclockVerification;



namespace bralezo.OverclockVerification
{
    internal abstract class OverclockRegulatorBase
    {
        public abstract void AnalyzeConfig(
            ref List<SaveTunningConfigData> pVoltageConfigDatas,
            ref List<SaveTunningConfigData> pCoreConfigDatas,
            ref List<SaveTunningConfigData> pFrequencyConfigDatas,
            ref List<SaveTunningConfigData> pGraphicConfigDatas);
    }
}
