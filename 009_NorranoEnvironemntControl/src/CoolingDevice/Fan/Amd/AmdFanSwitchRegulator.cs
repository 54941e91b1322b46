/*
 * Finds an ITE hardware-monitor chip on AMD boards, works out how many fan tachometers and
 * temperature inputs the board exposes, and turns on the matching tachometer channels on that
 * chip. The constructor looks for the chip, retrying on failure, and creates the health
 * identifier. SetupFanTachometers must run next, because the tachometer get and enable methods do
 * nothing while FanCount is still 0. SetupFanTachometers first tries the board group number, which
 * sets HealthID, HealthNumber and the counts from a fixed table. Only when the group is unknown
 * does it count the sensors reported by the SMI monitor, apply a per-chip tachometer layout and
 * pass the counts to FanRelatedWinRegistry.
 */
using System;
using Norrano.EnvironemntControl.Sensor;
using Norrano.EnvironemntControl.HwMonitor;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan.Amd
{
    [Serializable]
    public class AmdFanSwitchRegulator : IFanSwitchControl
    {
        /// <summary>
        /// The chip lookup runs up to six times and sleeps 1000 ms after each miss, including the
        /// last one, so construction can block for about six seconds when no chip answers.
        /// </summary>
        protected const int VAL_MAX_IT87XXFINDER_RETRY_TIMES = 6;
        protected const int VAL_MAX_IT87XXFINDER_RETRY_WAITTIME = 1000;
        protected const int VAL_MAX_IT8790FINDER_RETRY_TIMES = 2;

        /// <summary>
        /// Serves as the product name when the constructor receives a null or empty string.
        /// </summary>
        private const string REG_SUBKEY_DEFAULT_ROOT_FOLDER = "ThermalConsole";

        private IT87XXFinder m_iteFinder = null;
        /// <summary>
        /// Holds the chip manager found at construction; it stays null when every lookup fails, and
        /// each public method checks for null before touching hardware.
        /// </summary>
        private IT87XX m_iteMgr = null;
        /// <summary>
        /// Supplies the board group number, which SetupFanTachometers consults before falling back
        /// to SMI.
        /// </summary>
        private AmdMotherboardHealthIdentifier m_mbHealthIdentifier = null;

        public AmdFanSwitchRegulator()
            : this(REG_SUBKEY_DEFAULT_ROOT_FOLDER)
        {
        }

        /// <summary>
        /// A null or empty productName falls back to the default folder name, and ProductName then
        /// reports that fallback.
        /// </summary>
        public AmdFanSwitchRegulator(string productName)
        {
            string strRegFolderName = productName;

            if (string.IsNullOrEmpty(productName) == true)
            {
                strRegFolderName = REG_SUBKEY_DEFAULT_ROOT_FOLDER;
            }

            InitObjects(strRegFolderName);
        }

        /// <summary>
        /// HealthID and HealthNumber stay MHID_Unknown and 0 unless the group-number path of
        /// SetupFanTachometers runs on a chip other than IT8790F or Unknown; HealthNumber is the
        /// enum value cast to UInt32.
        /// </summary>
        public AmdMotherboardHealthIdentification HealthID { get; protected set; }
        public string ProductName { get; protected set; }
        /// <summary>
        /// FanCount starts at 0 and changes only in SetupFanTachometers; while it is 0, the
        /// tachometer get and enable methods leave the chip untouched.
        /// </summary>
        public int FanCount { get; protected set; }
        public int TemperatureInputCount { get; protected set; }
        public UInt32 HealthNumber { get; protected set; }

        /// <summary>
        /// Reports tachometers 1 to 3 as all false when no chip was found or no fans were counted;
        /// otherwise it returns the chip's current enable bits.
        /// </summary>
        public void GetFanTachometerEnableStatus(out bool fanTac1Enable, out bool fanTac2Enable, out bool fanTac3Enable)
        {
            fanTac1Enable = false;
            fanTac2Enable = false;
            fanTac3Enable = false;

            if (m_iteMgr == null)
            {
                return;
            }

            if (FanCount == 0)
            {
                return;
            }

            m_iteMgr.GetFanTachometerEnableStatus(out fanTac1Enable, out fanTac2Enable, out fanTac3Enable);
        }

        /// <summary>
        /// The request is silently ignored until a chip exists and SetupFanTachometers has counted
        /// at least one fan.
        /// </summary>
        public void EnableFanTachometerEnableStatus(bool fanTac1Enable, bool fanTac2Enable, bool fanTac3Enable)
        {
            if (m_iteMgr == null)
            {
                return;
            }

            if (FanCount == 0)
            {
                return;
            }

            m_iteMgr.EnableFanTachometer(fanTac1Enable, fanTac2Enable, fanTac3Enable);
        }

        /// <summary>
        /// Applies the same guards as the 1-to-3 variant, for tachometers 4 and 5.
        /// </summary>
        public void GetFanTachometer4And5EnableStatus(out bool fanTac4Enable, out bool fanTac5Enable)
        {
            fanTac4Enable = false;
            fanTac5Enable = false;

            if (m_iteMgr == null)
            {
                return;
            }

            if (FanCount == 0)
            {
                return;
            }

            m_iteMgr.GetFanTachometer4And5EnableStatus(out fanTac4Enable, out fanTac5Enable);
        }

        public void EnableFanTachometer4And5(bool fanTac4Enable, bool fanTac5Enable)
        {
            if (m_iteMgr == null)
            {
                return;
            }

            if (FanCount == 0)
            {
                return;
            }

            m_iteMgr.EnableFanTachometer4And5(fanTac4Enable, fanTac5Enable);
        }

        /// <summary>
        /// Returns without changing any counts when there is no identifier.
        /// </summary>
        public void SetupFanTachometers()
        {
            if (m_mbHealthIdentifier == null)
            {
                return;
            }

            int nFanCount = 0;
            int nTemperatureInputCount = 0;
            int nVoltageInputCount = 0;
            AmdMotherboardHealthIdentification mbGroupNumber = AmdMotherboardHealthIdentification.MHID_Unknown;

            try
            {
                // A known group number takes priority over SMI: the counts come from the group
                // table, and neither the per-chip layout nor the FanRelatedWinRegistry write runs.
                m_mbHealthIdentifier.GetGroupNumber(out mbGroupNumber);

                if (mbGroupNumber != AmdMotherboardHealthIdentification.MHID_Unknown)
                {
                    SetupFanTachometers4GroupNumber(mbGroupNumber, ref nFanCount, ref nTemperatureInputCount);
                    FanCount = nFanCount;
                    TemperatureInputCount = nTemperatureInputCount;
                    return;
                }
                //--------------------------------------------------

                RetrieveFanAndTemperatureCountViaSmiCommand(ref nFanCount, ref nTemperatureInputCount, ref nVoltageInputCount);
                // The counts must be stored before the chip switch, because both per-chip setup
                // methods return early while FanCount is 0.
                FanCount = nFanCount;
                TemperatureInputCount = nTemperatureInputCount;

                // When no chip was found no tachometer setup is done, but the counts are still
                // stored.
                switch (m_iteMgr?.chip)
                {
                    case Chip.IT8620E:
                    case Chip.IT8628E:
                        SetupFanTachometers4Smi4IT8620(nFanCount);
                        break;

                    case Chip.IT8728F:
                        SetupFanTachometers4Smi4IT8728(nFanCount);
                        break;
                }

                // The three SMI counts are passed on even when the chip switch matched nothing.
                UpdateFanAndTemperatureInputCount4Smi(nFanCount, nTemperatureInputCount, nVoltageInputCount);
            }
            catch
            {
                // On any failure the counts go back to 0, so the guards above disable later
                // tachometer calls, and the exception still reaches the caller.
                FanCount = 0;
                TemperatureInputCount = 0;
                throw;
            }
        }

        public void EnableFSPI4SecondaryEnvironmentController()
        {
        }

        public void EnableSmartFanControl4Secondary(bool bEnable)
        {
        }

        /// <summary>
        /// Resets every reported value, then asks IT87XXFinder for the chip up to
        /// VAL_MAX_IT87XXFINDER_RETRY_TIMES times; the health identifier is created whether or not
        /// a chip was found.
        /// </summary>
        void InitObjects(string productName)
        {
            FanCount = 0;
            TemperatureInputCount = 0;
            HealthNumber = 0;
            HealthID = AmdMotherboardHealthIdentification.MHID_Unknown;
            ProductName = productName;

            if (m_iteFinder == null)
            {
                m_iteFinder = new IT87XXFinder();
            }

            for (int i = 0; i < VAL_MAX_IT87XXFINDER_RETRY_TIMES; i++)
            {
                m_iteFinder.Find(true, out m_iteMgr);

                if (m_iteMgr != null)
                {
                    break;
                }

                System.Threading.Thread.Sleep(VAL_MAX_IT87XXFINDER_RETRY_WAITTIME);
            }

            m_mbHealthIdentifier = new AmdMotherboardHealthIdentifier();
        }

        /// <summary>
        /// Creates a new FanRelatedWinRegistry accessor on each call and writes the fan,
        /// temperature and voltage counts in that order.
        /// </summary>
        void UpdateFanAndTemperatureInputCount4Smi(int fanCount, int temperatureInputCount, int voltageInputCount)
        {
            FanRelatedWinRegistry accessor = new FanRelatedWinRegistry();

            accessor.WriteFanCount(fanCount);
            accessor.WriteTemperatureInputCount(temperatureInputCount);
            accessor.WriteVoltageInputCount(voltageInputCount);
        }

        /// <summary>
        /// Maps the SMI fan count to channel masks: 1 enables tachometer 1, 2 enables 1 and 2, 3
        /// enables 1 to 3, 4 adds tachometer 4, and 5 adds both 4 and 5; any other count leaves the
        /// chip as it is.
        /// </summary>
        void SetupFanTachometers4Smi4IT8728(int fanCount)
        {
            if (FanCount == 0)
            {
                return;
            }

            if (m_iteMgr == null)
            {
                return;
            }

            if (CheckIteChipSupported(m_iteMgr.chip) != true)
            {
                return;
            }

            switch (fanCount)
            {
                case 3: // using smi[0031h] for 3 fan tacho
                    {
                        m_iteMgr.EnableFanTachometer(true, true, true);
                        m_iteMgr.EnableFanTachometer4And5(false, false);
                    }
                    break;

                case 4:
                    {
                        m_iteMgr.EnableFanTachometer(true, true, true);
                        m_iteMgr.EnableFanTachometer4And5(true, false);
                    }
                    break;

                case 5:
                    {
                        m_iteMgr.EnableFanTachometer(true, true, true);
                        m_iteMgr.EnableFanTachometer4And5(true, true);
                    }
                    break;

                case 2: // using smi[0032h] for 2 fan tacho
                    {
                        m_iteMgr.EnableFanTachometer(true, true, false);
                        m_iteMgr.EnableFanTachometer4And5(false, false);
                    }
                    break;

                case 1: // using smi[0033h] for 1 fan tacho
                    {
                        m_iteMgr.EnableFanTachometer(true, false, false);
                        m_iteMgr.EnableFanTachometer4And5(false, false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Counts 1, 3, 4 and 5 map the same way as for IT8728F; count 2 instead keeps a pair
        /// chosen from the configuration the chip already holds.
        /// </summary>
        void SetupFanTachometers4Smi4IT8620(int fanCount)
        {
            bool fanTac1Enable, fanTac2Enable, fanTac3Enable;

            if (FanCount == 0)
            {
                return;
            }

            if (m_iteMgr == null)
            {
                return;
            }

            if (CheckIteChipSupported(m_iteMgr.chip) != true)
            {
                return;
            }

            switch (fanCount)
            {
                case 1: // using smi[0031h] for 1 fan tacho
                    {
                        m_iteMgr.EnableFanTachometer(true, false, false);
                        m_iteMgr.EnableFanTachometer4And5(false, false);
                    }
                    break;

                case 3: // using smi[0031h] for 3 fan tacho
                    {
                        m_iteMgr.EnableFanTachometer(true, true, true);
                        m_iteMgr.EnableFanTachometer4And5(false, false);
                    }
                    break;

                case 4:
                    {
                        m_iteMgr.EnableFanTachometer(true, true, true);
                        m_iteMgr.EnableFanTachometer4And5(true, false);
                    }
                    break;

                case 5:
                    {
                        m_iteMgr.EnableFanTachometer(true, true, true);
                        m_iteMgr.EnableFanTachometer4And5(true, true);
                    }
                    break;

                case 2: // using smi[0032h] for 2 fan tacho
                    {
                        fanTac3Enable = false; // take care of this murphy law for IT8620-E

                        // Reads the current enable bits together with each fan control's output
                        // mode, so the choice below follows the existing setup.
                        m_iteMgr.GetFanTachometerEnableStatus(out fanTac1Enable, out fanTac2Enable, out fanTac3Enable);

                        FanControlOutputModeSelection fanCtrl1Mode = FanControlOutputModeSelection.OnOffMode;
                        FanControlOutputModeSelection fanCtrl2Mode = FanControlOutputModeSelection.OnOffMode;
                        FanControlOutputModeSelection fanCtrl3Mode = FanControlOutputModeSelection.OnOffMode;

                        m_iteMgr.GetFanControlOutputModeSelection(out fanCtrl1Mode, out fanCtrl2Mode, out fanCtrl3Mode);

                        // A tachometer is turned off only when tachometers 1 and 3 are both on. If
                        // control 1 is SmartGuardian and control 3 is on/off, tachometer 3 is
                        // turned off; in the reverse case tachometer 1 is; any other mix also
                        // turns off 3. If 1 or 3 is already off, the 1-to-3 bits stay unchanged.
                        if (fanTac1Enable == true)
                        {
                            if (fanTac3Enable == true) // 3 fan tacho are configured
                            {
                                if (fanCtrl1Mode == FanControlOutputModeSelection.SmartGuardianMode &&
                                    fanCtrl3Mode == FanControlOutputModeSelection.OnOffMode)
                                {
                                    m_iteMgr.EnableFanTachometer(true, true, false);
                                }
                                else if (fanCtrl1Mode == FanControlOutputModeSelection.OnOffMode &&
                                         fanCtrl3Mode == FanControlOutputModeSelection.SmartGuardianMode)
                                {
                                    m_iteMgr.EnableFanTachometer(false, true, true);
                                }
                                else
                                {
                                    m_iteMgr.EnableFanTachometer(true, true, false);
                                }
                            }
                        }

                        // Tachometers 4 and 5 are turned off in every count-2 case.
                        m_iteMgr.EnableFanTachometer4And5(false, false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true only for IT8620E, IT8628E and IT8728F. IT8628E is sent to the IT8620 setup.
        /// </summary>
        bool CheckIteChipSupported(Chip chipIdentifier)
        {
            bool bDone = false;

            switch (chipIdentifier)
            {
                case Chip.IT8620E:
                case Chip.IT8628E:
                case Chip.IT8728F:
                    {
                        bDone = true;
                        break;
                    }

                default:
                    {
                        bDone = false;
                        break;
                    }
            }

            return bDone;
        }

        /// <summary>
        /// Creates the identifier if needed, reads the group number and forwards it; any exception
        /// is swallowed, leaving the ref counts as they stood when it was thrown.
        /// </summary>
        void SetupFanTachometers4GroupNumber(ref int pFanCount, ref int pTemperatureInputCount)
        {
            AmdMotherboardHealthIdentification mbGroupNumber = AmdMotherboardHealthIdentification.MHID_Unknown;

            try
            {
                if (m_mbHealthIdentifier == null)
                {
                    m_mbHealthIdentifier = new AmdMotherboardHealthIdentifier();
                }

                m_mbHealthIdentifier.GetGroupNumber(out mbGroupNumber);
                SetupFanTachometers4GroupNumber(mbGroupNumber, ref pFanCount, ref pTemperatureInputCount);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the counts from a per-group table, but only on an IT8620E; another chip such as
        /// IT8628E or IT8728F gets 0 fans and 0 temperature inputs. A missing, IT8790F or Unknown
        /// chip returns before HealthID is set and before the counts are touched.
        /// </summary>
        void SetupFanTachometers4GroupNumber(AmdMotherboardHealthIdentification healthNumber, ref int pFanCount, ref int pTemperatureInputCount)
        {
            IT8620 it8620Mgr = null;

            if (m_iteMgr == null)
            {
                return;
            }

            if ((m_iteMgr.chip == Chip.IT8790F) || (m_iteMgr.chip == Chip.Unknown))
            {
                return;
            }

            HealthID = healthNumber;
            HealthNumber = (UInt32)healthNumber;

            if (m_iteMgr.chip == Chip.IT8620E)
            {
                // The cast happens only for IT8620E, so it8620Mgr stays null for any other chip
                // and each group case below ends with zero counts.
                it8620Mgr = m_iteMgr as IT8620;
            }

            pFanCount = 0;
            pTemperatureInputCount = 0;

            switch (healthNumber)
            {
                // Group B001 enables three tachometers and reports two temperature inputs.
                case AmdMotherboardHealthIdentification.MHID_B001:
                    if (it8620Mgr != null)
                    {
                        it8620Mgr.EnableFanTachometer(true, true, true);
                        it8620Mgr.EnableFanTachometer4And5(false, false);

                        pFanCount = 3;
                        pTemperatureInputCount = 2;
                    }
                    break;

                // Group B003 enables tachometers 1 and 2 only.
                case AmdMotherboardHealthIdentification.MHID_B003:
                    if (it8620Mgr != null)
                    {
                        it8620Mgr.EnableFanTachometer(true, true, false);
                        it8620Mgr.EnableFanTachometer4And5(false, false);

                        pFanCount = 2;
                        pTemperatureInputCount = 2;
                    }
                    break;

                // Group B002 replaces tachometer 2 with tachometer 3 when 1 and 2 are both on; in
                // every case it reports 2 fans and 2 temperature inputs.
                case AmdMotherboardHealthIdentification.MHID_B002:
                    if (it8620Mgr != null)
                    {
                        bool fanTac3Enable = false;

                        it8620Mgr.GetFanTachometerEnableStatus(out bool fanTac1Enable, out bool fanTac2Enable, out fanTac3Enable);

                        if (fanTac1Enable == true)
                        {
                            if (fanTac2Enable == true)
                            {
                                it8620Mgr.EnableFanTachometer(true, false, true);
                            }
                        }

                        it8620Mgr.EnableFanTachometer4And5(false, false);

                        pFanCount = 2;
                        pTemperatureInputCount = 2;
                    }
                    break;

                default:
                    pFanCount = 0;
                    pTemperatureInputCount = 0;
                    break;
            }
        }

        /// <summary>
        /// Counts each sensor the SMI monitor reports, by type; when SMI is unsupported all three
        /// counts stay 0. For example, three fan, two temperature and five voltage entries give 3,
        /// 2 and 5.
        /// </summary>
        private void RetrieveFanAndTemperatureCountViaSmiCommand(ref int pFanCount, ref int pTemperatureInputCount, ref int pVoltageInputCount)
        {
            HardwareMonitoredDataCollection hmData = new HardwareMonitoredDataCollection();
            HardwareMonitorSmi hmSmi = new HardwareMonitorSmi();

            pFanCount = 0;
            pTemperatureInputCount = 0;
            pVoltageInputCount = 0;

            if (hmSmi.Supported == false)
            {
                return;
            }

            hmSmi.GetCurrentMonitoredData(ref hmData, false);

            foreach (HardwareMonitoredData currentData in hmData)
            {
                if (currentData.Type == SensorTypes.Fan)
                {
                    pFanCount += 1;
                }

                if (currentData.Type == SensorTypes.Temperature)
                {
                    pTemperatureInputCount += 1;
                }

                if (currentData.Type == SensorTypes.Voltage)
                {
                    pVoltageInputCount += 1;
                }
            }
        }

        /// <summary>
        /// Takes the fan count as the size of a fan-only SMI query; the count is 0 when SMI is
        /// unsupported.
        /// </summary>
        private void RetrieveFanCountViaSmiCommand(ref int pFanCount)
        {
            HardwareMonitoredDataCollection hmData = new HardwareMonitoredDataCollection();
            HardwareMonitorSmi hmSmi = new HardwareMonitorSmi();

            pFanCount = 0;

            if (hmSmi.Supported == true)
            {
                hmSmi.GetCurrentMonitoredData(SensorTypes.Fan, ref hmData);
                pFanCount = hmData.Count;
            }
        }

        /// <summary>
        /// Takes the temperature count as the size of a temperature-only SMI query; the count is 0
        /// when SMI is unsupported.
        /// </summary>
        private void RetrieveTemperatureInputCountViaSmiCommand(ref int pTemperatureInputCount)
        {
            HardwareMonitoredDataCollection hmData = new HardwareMonitoredDataCollection();
            HardwareMonitorSmi hmSmi = new HardwareMonitorSmi();

            pTemperatureInputCount = 0;

            if (hmSmi.Supported == true)
            {
                hmSmi.GetCurrentMonitoredData(SensorTypes.Temperature, ref hmData);
                pTemperatureInputCount = hmData.Count;
            }
        }
    }
}
