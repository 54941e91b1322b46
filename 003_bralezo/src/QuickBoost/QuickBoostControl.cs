using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;
using bralezo.DataStructure;
using Norrano.EnvironemntControl.Processor.Intel;
using Norrano.WinRegistry;

namespace bralezo.QuickBoost
{
    /// <summary>
    /// Quick boost levels: Off, then one to five steps up.
    /// </summary>
    public enum QuickBoostLevels
    {
        Off = 0,
        Level1,
        Level2,
        Level3,
        Level4,
        Level5
    }

    /// <summary>
    /// Quick boost: the level kept as the DWORD QBCurrentLevel under HKLM SOFTWARE\NORRANO\EasyTune
    /// (32-bit view), and, applied at once, the base clock of the level's tier (levels 2 and 3
    /// tier 1, level 4 tier 2, level 5 tier 3; QuickBoostIntelBclk's presets for the processor).
    /// </summary>
    public class QuickBoostControl
    {
        internal const string REG_SUBKEY_EASYTUNE = @"SOFTWARE\NORRANO\EasyTune";
        internal const string REG_QB_CURRENT_LEVEL = "QBCurrentLevel";

        private readonly OverclockControl m_overclockMgr;
        private readonly QuickBoostIntelBclk m_bclkPresets;
        private readonly RegistryKeyHandle m_registryMgr = new RegistryKeyHandle();

        public QuickBoostControl() : this(null) { }

        public QuickBoostControl(OverclockControl oOverclockManager)
        {
            m_overclockMgr = oOverclockManager;
            try
            {
                m_bclkPresets = new QuickBoostIntelBclk(new IntelCPU().DieCodeName);
            }
            catch (NotSupportedException)
            {
                m_bclkPresets = null;
            }
        }

        /// <summary>
        /// True for the processors that have base-clock presets.
        /// </summary>
        public bool IsSupported
        {
            get { return m_bclkPresets != null; }
        }

        public QuickBoostLevels CurrentLevel
        {
            get
            {
                uint level;
                m_registryMgr.ReadDwordValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_QB_CURRENT_LEVEL, out level);
                return (QuickBoostLevels)level;
            }
        }

        /// <summary>
        /// Records the level; it takes effect at the next start.
        /// </summary>
        public void SetLevel(QuickBoostLevels level)
        {
            m_registryMgr.WriteDwordValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_QB_CURRENT_LEVEL, (uint)level);
        }

        /// <summary>
        /// Records the level and sets the base clock of its tier now.
        /// </summary>
        public void SetLevel_RealTime(QuickBoostLevels level)
        {
            if (!IsSupported) throw new NotSupportedException();
            SetLevel(level);

            OverclockControl overclockMgr = m_overclockMgr ?? new OverclockControl();
            TunningConfigData item = null;
            overclockMgr.GetProcessorBaseClock(ref item);
            List<SaveTunningConfigData> bclk = new List<SaveTunningConfigData>
            {
                new SaveTunningConfigData { ApplicationId = item.ApplicationId, Type = item.Type, IsEditable = true, CurrentValue = (uint)(BaseClock(level) * item.ValueRanges[0].Precision) }
            };
            bool bRebootSystem;
            overclockMgr.SetData(OVERCLOCK_CONTROL_TYPE.Frequency, ref bclk, out bRebootSystem);
        }

        /// <summary>
        /// Base clock (MHz) of a level: the preset of its tier, for K processors (unlocked ratio).
        /// </summary>
        internal int BaseClock(QuickBoostLevels level)
        {
            switch (level)
            {
                case QuickBoostLevels.Level2:
                case QuickBoostLevels.Level3: return m_bclkPresets.FrequencyK1;
                case QuickBoostLevels.Level4: return m_bclkPresets.FrequencyK2;
                case QuickBoostLevels.Level5: return m_bclkPresets.FrequencyK3;
                default: return 100;
            }
        }
    }

    /// <summary>
    /// The quick boost level and the processor clock each level gives (the base clock of the level
    /// times the one-core turbo ratio), as "3.9 GHz" texts.
    /// </summary>
    public class RegQuickBoost
    {
        private readonly QuickBoostControl m_quickBoostMgr;
        private readonly Dictionary<QuickBoostLevels, string> m_frequencies = new Dictionary<QuickBoostLevels, string>();

        public RegQuickBoost(OverclockControl oOverclockManager)
        {
            m_quickBoostMgr = new QuickBoostControl(oOverclockManager);
        }

        public bool IsEnableQuickBoost()
        {
            return m_quickBoostMgr.CurrentLevel != QuickBoostLevels.Off;
        }

        public void GetCurrentLevel(out QuickBoostLevels pLevel)
        {
            pLevel = m_quickBoostMgr.CurrentLevel;
        }

        public void EstermateAllFrequency()
        {
            ulong turboRatioLimit;
            Interop.gbtlib.NativeYccMethods.ReadMSR(0x1AD, out turboRatioLimit);
            uint ratio = (uint)(turboRatioLimit & 0xFF);
            m_frequencies.Clear();
            foreach (QuickBoostLevels level in Enum.GetValues(typeof(QuickBoostLevels)))
            {
                int bclk = m_quickBoostMgr.IsSupported ? m_quickBoostMgr.BaseClock(level) : 100;
                m_frequencies[level] = string.Format(CultureInfo.InvariantCulture, "{0:0.0} GHz", bclk * ratio / 1000.0);
            }
        }

        public void GetFrequency(QuickBoostLevels level, out string pFrequency)
        {
            if (m_frequencies.Count == 0) EstermateAllFrequency();
            pFrequency = m_frequencies[level];
        }
    }
}
