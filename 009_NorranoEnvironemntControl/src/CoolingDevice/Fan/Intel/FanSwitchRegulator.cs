/*
 * Detects the ITE environment controller once, at construction. When SetupFanTachometers is
 * called, it works out how many fan and temperature inputs the board has and turns on the matching
 * fan tachometer inputs. If MotherboardHealthIdentifier recognises the Intel board's group
 * identifier, the counts come from that. Otherwise they come from hardware-monitor SMI data; the
 * chip type then picks the tachometer layout, and the counts are also written through
 * FanRelatedWinRegistry. FanCount, TemperatureInputCount, HealthID and HealthNumber are the shared
 * state: they start at zero or MHID_Unknown, and the tachometer get and enable methods do nothing
 * until SetupFanTachometers has left FanCount above zero.
 */
using System;

using Norrano.EnvironemntControl.Processor;
using Norrano.EnvironemntControl.Sensor;
using Norrano.EnvironemntControl.Mainboard;
using Norrano.EnvironemntControl.HwMonitor;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan.Intel
{
    /// <summary>
    /// <para>@en The fan switch regulator utility</para>
    /// </summary>
    [Serializable]
    public class FanSwitchRegulator : IFanSwitchControl
    {
        /// <summary>
        /// Number of times InitObjects calls Find before giving up. Each failed attempt is followed
        /// by the one-second wait below, so a board with no detectable chip keeps the constructor
        /// blocked for about six seconds.
        /// </summary>
        protected const int VAL_MAX_IT87XXFINDER_RETRY_TIMES = 6;
        protected const int VAL_MAX_IT87XXFINDER_RETRY_WAITTIME = 1000; //@en 1 Sec.


        protected const int VAL_MAX_IT8790FINDER_RETRY_TIMES = 2;

        #region Constant (Private Members) #

        /// <summary>
        /// Used as the product name whenever the constructor is given a null or empty one.
        /// </summary>
        private const string REG_SUBKEY_DEFAULT_ROOT_FOLDER = "ThermalConsole";

        #endregion

        #region Member Variables (Private Members) #

        /// <summary>
        /// Created in InitObjects and kept for the object's lifetime. Besides locating the chip, it
        /// drives FSPI and smart fan control on the secondary controller.
        /// </summary>
        private IT87XXFinder m_iteFinder;
		/// <summary>
		/// Stays null when every Find attempt failed; each method that touches the chip checks for
		/// this and then returns without doing anything.
		/// </summary>
		private IT87XX m_iteMgr;

        /// <summary>
        /// Created last in InitObjects; SetupFanTachometers returns at once while it is null.
        /// </summary>
        private MotherboardHealthIdentifier m_mbHealthIdentifier;

        #endregion

        #region Constructor/Destructor (Public Members) #

        /// <summary>
        /// <para>@en The constructor of FanSwitchRegulator class.</para>
        /// <para>@ja FanSwitchRegulator クラスのコンストラクタです</para>
        /// </summary>
        public FanSwitchRegulator()
            : this(REG_SUBKEY_DEFAULT_ROOT_FOLDER)
        {
        }

        /// <summary>
        /// A null or empty name falls back to the default, so ProductName is never empty after
        /// construction.
        /// </summary>
        public FanSwitchRegulator(string productName)
        {
            string val_productName = productName;
            if (string.IsNullOrEmpty(productName))
            {
                val_productName = REG_SUBKEY_DEFAULT_ROOT_FOLDER;
            }
            InitObjects(val_productName);
        }

        #endregion

        #region Properties defined by IFanSwitchControl (Public Members) #

        /// <summary>
        /// Set only on the group-number path, and only when the chip found is neither IT8790F nor
        /// unknown; otherwise it stays MHID_Unknown and HealthNumber stays 0.
        /// </summary>
        public MotherboardHealthIdentification HealthID { get; protected set; }
        public string ProductName { get; protected set; }

        /// <summary>
        /// Zero until SetupFanTachometers sets it, and reset to zero if that method throws.
        /// </summary>
        public int FanCount { get; protected set; }
        public int TemperatureInputCount { get; protected set; }
        public uint HealthNumber { get; protected set; }

        /// <summary>
        /// The outputs are cleared first, so callers read every tachometer as disabled when no chip
        /// was found or no fan count is known yet.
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
        /// Ignored without error until a chip exists and SetupFanTachometers has found at least one
        /// fan.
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
        /// Same guards as for the first three tachometers; inputs 4 and 5 are read through a
        /// separate chip call.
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
        /// @ja 設定から FAN タコメータの何かを有効にします。
        /// </summary>
        public void SetupFanTachometers()
        {
            // Takes one of two paths. A recognised group identifier fixes both counts and the
            // tachometer layout from a table; an unknown one falls back to counting SMI sensors.
            if (m_mbHealthIdentifier == null)
            {
                return;
            }

            int vFanCount = 0;
            int vTemperatureInputCount = 0;
            int vVoltageInputCount = 0;

            MotherboardHealthIdentification vMbIdentification = MotherboardHealthIdentification.MHID_Unknown;

            try
            {
                // GetGroupNumber catches its own failures and reports MHID_Unknown, which sends
                // control to the SMI path rather than to the catch below.
                m_mbHealthIdentifier.GetGroupNumber(out vMbIdentification);
                if (vMbIdentification != MotherboardHealthIdentification.MHID_Unknown)
                {
                    // Both counts stay 0 when the chip is IT8790F or unknown, or does not match
                    // the table entry for the identifier; those zeros are still stored.
                    SetupFanTachometers4GroupNumber(vMbIdentification, ref vFanCount, ref vTemperatureInputCount);
                    FanCount = vFanCount;
                    TemperatureInputCount = vTemperatureInputCount;

                    // Only A001 to A003 switch on smart fan control for the secondary controller;
                    // other identifiers leave it unchanged.
                    SetupFSPI4SecondaryEnvironmentController(vMbIdentification);
                }
                else
                {
                    // Each count is the number of SMI sensors of that type; all three are 0 when
                    // SMI is unsupported.
                    RetrieveFanAndTemperatureCountViaSmiCommand(ref vFanCount, ref vTemperatureInputCount, ref vVoltageInputCount);
                    // The properties must be set before the chip switch, because both SMI setup
                    // methods return early on the FanCount property rather than on their argument.
                    FanCount = vFanCount;
                    TemperatureInputCount = vTemperatureInputCount;

					// A missing chip is treated as Chip.Unknown, so no tachometer is set up and
					// the counts are still saved.
					switch (m_iteMgr != null ? m_iteMgr.chip : Sensor.Chip.Unknown)
					{
						// Example: an IT8728F with 4 SMI fans turns on tachometers 1 to 4 and
						// leaves 5 off.
						case Sensor.Chip.IT8728F:
							SetupFanTachometers4Smi4IT8728(vFanCount);
							break;
						case Sensor.Chip.IT8620E:
						case Sensor.Chip.IT8628E:
							SetupFanTachometers4Smi4IT8620(vFanCount);
							break;
						default:
							break;
					}
                    // The three counts are written even when no chip was found and no tachometer
                    // was touched.
                    UpdateFanAndTemperatureInputCount4Smi(vFanCount, vTemperatureInputCount, vVoltageInputCount);
                }
            }
            catch
            {
                // A failure on either path leaves both counts at zero and is rethrown, so the
                // tachometer methods stay inactive. HealthID may already have been set by that
                // point.
                FanCount = 0;
                TemperatureInputCount = 0;
                throw;
            }
        }

        public void EnableFSPI4SecondaryEnvironmentController()
        {
            if (m_iteFinder == null)
            {
                return;
            }

            // Passes true for both flags, whatever the board identifier.
            m_iteFinder.EnableFSPI4Secondary(true, true);
        }

        public void EnableSmartFanControl4Secondary(bool bEnable)
        {
            if (m_iteFinder == null) 
            {
                return;
            }

            // Unlike the setup path, this applies to any board, not only A001 to A003.
            m_iteFinder.EnableSmartFanControl4Secondary(bEnable);
        }

        #endregion

        #region Responder For Events (Private Members) #

        private void InitObjects(string productName)
        {
            // Resets the public state before the chip search, so a failed search still leaves
            // defined values.
            FanCount = 0;
            TemperatureInputCount = 0;
            HealthNumber = 0;
            HealthID = MotherboardHealthIdentification.MHID_Unknown;
            ProductName = productName;

            if (m_iteFinder == null)
            {
                m_iteFinder = new IT87XXFinder();
            }
			// If the chip is found on the third attempt, two one-second waits have passed and the
			// loop ends at once. If all six attempts fail, m_iteMgr stays null and every chip call
			// becomes a no-op.
			for (int i = 0; i < VAL_MAX_IT87XXFINDER_RETRY_TIMES; i++)
			{
				m_iteFinder.Find(true, out m_iteMgr );
				if (m_iteMgr != null)
					break;

				System.Threading.Thread.Sleep(VAL_MAX_IT87XXFINDER_RETRY_WAITTIME);
			}
           
            m_mbHealthIdentifier = new MotherboardHealthIdentifier();
        }

        private void UpdateFanAndTemperatureInputCount4Smi(int fanCount, int temperatureInputCount, int voltageInputCount)
        {
            // A new registry helper is made for each call, and all three counts are written, zeros
            // included.
            FanRelatedWinRegistry vRegistry = new FanRelatedWinRegistry();
            vRegistry.WriteFanCount(fanCount);
            vRegistry.WriteTemperatureInputCount(temperatureInputCount);
            vRegistry.WriteVoltageInputCount(voltageInputCount);
        }

        /// <summary>
        /// Maps an SMI fan count to IT8728F tachometer inputs. A count of 1 enables input 1; 2
        /// enables 1 and 2; 3 and 6 enable 1 to 3; 4 and 7 enable 1 to 4. A count of 5, or any
        /// other count, leaves the chip as it was.
        /// </summary>
        private void SetupFanTachometers4Smi4IT8728(int fanCount)
        {
            if (FanCount == 0)
            {
                return;
            }

            if (m_iteMgr == null)
            {
                return;
            }

            if (!CheckIteChipSupported(m_iteMgr.chip))
            {
                return;
            }

            switch (fanCount)
            {
                default:
                    break;

                case 3:
                case 6:
                    m_iteMgr.EnableFanTachometer(true, true, true);
                    m_iteMgr.EnableFanTachometer4And5(false, false);
                    break;
                case 4:
                    m_iteMgr.EnableFanTachometer(true, true, true);
                    m_iteMgr.EnableFanTachometer4And5(true, false);
                    break;
                case 2:
                    m_iteMgr.EnableFanTachometer(true, true, false);
                    m_iteMgr.EnableFanTachometer4And5(false, false);
                    break;
                case 1:
                    m_iteMgr.EnableFanTachometer(true, false, false);
                    m_iteMgr.EnableFanTachometer4And5(false, false);
                    break;

                case 7:
                    m_iteMgr.EnableFanTachometer(true, true, true);
                    m_iteMgr.EnableFanTachometer4And5(true, false);
                    break;
                case 5:
                    break;
            }
        }

        /// <summary>
        /// Uses the same table as the IT8728F version for counts 1, 2, 3, 4, 6 and 7, but 5, 8 and
        /// any other count turn on all five inputs. For example, 5 SMI fans enable tachometers 1 to
        /// 5.
        /// </summary>
        private void SetupFanTachometers4Smi4IT8620(int fanCount)
        {
            if (FanCount == 0)
            {
                return;
            }

            if (m_iteMgr == null)
            {
                return;
            }

            if (!CheckIteChipSupported(m_iteMgr.chip))
            {
                return;
            }

            switch (fanCount)
            {
                case 3:
                case 6:
                    m_iteMgr.EnableFanTachometer(true, true, true);
                    m_iteMgr.EnableFanTachometer4And5(false, false);
                    break;
                case 4:
                    m_iteMgr.EnableFanTachometer(true, true, true);
                    m_iteMgr.EnableFanTachometer4And5(true, false);
                    break;
                case 2:
                    m_iteMgr.EnableFanTachometer(true, true, false);
                    m_iteMgr.EnableFanTachometer4And5(false, false);
                    break;
                case 7:
                    m_iteMgr.EnableFanTachometer(true, true, true);
                    m_iteMgr.EnableFanTachometer4And5(true, false);
                    break;
                case 1:
                    m_iteMgr.EnableFanTachometer(true, false, false);
                    m_iteMgr.EnableFanTachometer4And5(false, false);
                    break;
                case 8:
                default:
                    m_iteMgr.EnableFanTachometer(true, true, true);
                    m_iteMgr.EnableFanTachometer4And5(true, true);
                    break;
            }
        }

        /// <summary>
        /// Only IT8728F, IT8620E and IT8628E pass; SetupFanTachometers sends IT8628E to the
        /// IT8620 setup.
        /// </summary>
        private bool CheckIteChipSupported(Chip chipIdentifier)
        {
            bool bRet = false;

            switch (chipIdentifier)
            {
                case Chip.IT8728F:
                case Chip.IT8620E:
                case Chip.IT8628E:
                    {
                        bRet = true;
                    }
                    break;
                default:
                    {
                        bRet = false;
                    }
                    break;
            }

            return bRet;
        }


        /// <summary>
        /// Looks the identifier up itself, creating the identifier object if needed. Exceptions are
        /// discarded, so the counts keep whatever values they had when the failure happened.
        /// </summary>
        private void SetupFanTachometers4GroupNumber(ref int pFanCount, ref int pTemperatureInputCount)
        {
            MotherboardHealthIdentification vHealthID = MotherboardHealthIdentification.MHID_Unknown;
            try
            {
                if (m_mbHealthIdentifier == null)
                {
                    m_mbHealthIdentifier = new MotherboardHealthIdentifier();
                }
                m_mbHealthIdentifier.GetGroupNumber(out vHealthID);
                SetupFanTachometers4GroupNumber(vHealthID, ref pFanCount, ref pTemperatureInputCount);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets HealthID and HealthNumber, then enables tachometers and reports counts from a fixed
        /// table keyed by identifier. Only an IT8620E chip gets a typed IT8620 reference, so every
        /// entry except D001 needs IT8620E, and D001 needs a chip that is an IT8728. A mismatch
        /// leaves both counts at 0 and the chip untouched. Example: MHID_B003 on IT8620E enables
        /// all five tachometers and gives 5 fans and 2 temperature inputs.
        /// </summary>
        private void SetupFanTachometers4GroupNumber(MotherboardHealthIdentification healthNumber, ref int pFanCount, ref int pTemperatureInputCount)
        {
            IT8728 vIte8728 = null;
            IT8620 vIte8620 = null;

            if (m_iteMgr == null)
            {
                return;
            }

            // For IT8790F or an unknown chip, the method returns before touching HealthID and the
            // counts, which keep the values the caller passed in.
            if ((m_iteMgr.chip == Chip.IT8790F) || (m_iteMgr.chip == Chip.Unknown))
            {
                return;
            }

            HealthID = healthNumber;
            // HealthNumber holds the raw enum value of the identifier.
            HealthNumber = (uint)healthNumber;

            if (m_iteMgr.chip == Chip.IT8620E)
            {
                vIte8620 = m_iteMgr as IT8620;
            }
            else
            {
                vIte8728 = m_iteMgr as IT8728;
            }

            // Cleared here, so any table entry that breaks early reports no fans and no
            // temperatures.
            pFanCount = 0;
            pTemperatureInputCount = 0;

            switch (healthNumber)
            {
                case MotherboardHealthIdentification.MHID_A001:
                case MotherboardHealthIdentification.MHID_C001:
                    if (vIte8620 == null)
                    {
                        break;
                    }
                    vIte8620.EnableFanTachometer(true, true, true);
                    vIte8620.EnableFanTachometer4And5(true, false);
                    pFanCount = 4;
                    // A001 gives 3 temperature inputs and C001 gives 2; both have four fans.
                    pTemperatureInputCount = (healthNumber == MotherboardHealthIdentification.MHID_C001) ? 2 : 3;
                    break;
                case MotherboardHealthIdentification.MHID_B001:
                case MotherboardHealthIdentification.MHID_B002:
                case MotherboardHealthIdentification.MHID_B003:
                    if (vIte8620 == null)
                    {
                        break;
                    }
                    vIte8620.EnableFanTachometer(true, true, true);
                    vIte8620.EnableFanTachometer4And5(true, true);
                    pFanCount = 5;
                    pTemperatureInputCount = (healthNumber == MotherboardHealthIdentification.MHID_B003) ? 2 : 3;
                    break;
                case MotherboardHealthIdentification.MHID_A002:
                case MotherboardHealthIdentification.MHID_C002:
                    if (vIte8620 == null)
                    {
                        break;
                    }
                    vIte8620.EnableFanTachometer(true, true, true);
                    vIte8620.EnableFanTachometer4And5(false, false);
                    pFanCount = 3;
                    pTemperatureInputCount = (healthNumber == MotherboardHealthIdentification.MHID_C002) ? 2 : 3;
                    break;
                case MotherboardHealthIdentification.MHID_A003:
                case MotherboardHealthIdentification.MHID_C003:
                    if (vIte8620 == null)
                    {
                        break;
                    }
                    vIte8620.EnableFanTachometer(true, true, false);
                    vIte8620.EnableFanTachometer4And5(false, false);
                    pFanCount = 2;
                    pTemperatureInputCount = 2;
                    break;
                case MotherboardHealthIdentification.MHID_D001:
                    if (vIte8728 == null)
                    {
                        break;
                    }
                    vIte8728.EnableFanTachometer(true, true, true);
                    vIte8728.EnableFanTachometer4And5(true, false);
                    pFanCount = 4;
                    pTemperatureInputCount = 2;
                    break;
                case MotherboardHealthIdentification.MHID_E001:
                    if (vIte8620 == null)
                    {
                        break;
                    }
                    vIte8620.EnableFanTachometer(true, true, false);
                    vIte8620.EnableFanTachometer4And5(false, false);
                    pFanCount = 2;
                    pTemperatureInputCount = 2;
                    break;
                case MotherboardHealthIdentification.MHID_E002:
                case MotherboardHealthIdentification.MHID_E003:
                case MotherboardHealthIdentification.MHID_E009:
                    if (vIte8620 == null)
                    {
                        break;
                    }
                    vIte8620.EnableFanTachometer(true, true, true);
                    vIte8620.EnableFanTachometer4And5(false, false);
                    pFanCount = 3;
                    pTemperatureInputCount = 2;
                    break;
                case MotherboardHealthIdentification.MHID_E004:
                    if (vIte8620 == null)
                    {
                        break;
                    }
                    vIte8620.EnableFanTachometer(true, true, true);
                    // E004 uses input 5 instead of input 4 as its fourth fan.
                    vIte8620.EnableFanTachometer4And5(false, true);
                    pFanCount = 4;
                    pTemperatureInputCount = 2;
                    break;
                case MotherboardHealthIdentification.MHID_E005:
                case MotherboardHealthIdentification.MHID_E006:
                case MotherboardHealthIdentification.MHID_E007:
                    if (vIte8620 == null)
                    {
                        break;
                    }
                    vIte8620.EnableFanTachometer(true, true, true);
                    vIte8620.EnableFanTachometer4And5(true, true);
                    pFanCount = 4;
                    pTemperatureInputCount = (healthNumber == MotherboardHealthIdentification.MHID_E005) ? 2 : 3;
                    break;
                case MotherboardHealthIdentification.MHID_E008:
                    if (vIte8620 == null)
                    {
                        break;
                    }
                    vIte8620.EnableFanTachometer(true, true, true);
                    vIte8620.EnableFanTachometer4And5(true, false);
                    pFanCount = 4;
                    pTemperatureInputCount = 2;
                    break;

                case MotherboardHealthIdentification.MHID_F001:
                    if (vIte8620 == null)
                    {
                        break;
                    }
                    // F001 skips tachometer 1 and uses inputs 2 to 5, which is still four fans.
                    vIte8620.EnableFanTachometer(false, true, true);
                    vIte8620.EnableFanTachometer4And5(true, true);
                    pFanCount = 4;
                    pTemperatureInputCount = 2;
                    break;


                default:
                    pFanCount = 0;
                    pTemperatureInputCount = 0;
                    break;
            }
        }

        private void SetupFSPI4SecondaryEnvironmentController(MotherboardHealthIdentification healthNumber)
        {
            if (m_iteFinder == null)
            {
                return;
            }

            switch (healthNumber)
            {
                case MotherboardHealthIdentification.MHID_A001:
                case MotherboardHealthIdentification.MHID_A002:
                case MotherboardHealthIdentification.MHID_A003:
                    m_iteFinder.EnableSmartFanControl4Secondary(true);
                    break;
                default:
                    break;
            }
        }

        private void RetrieveFanAndTemperatureCountViaSmiCommand(ref int pFanCount, ref int pTemperatureInputCount, ref int pVoltageInputCount)
        {
            // The counts stay 0 when the SMI interface is unsupported. Otherwise each reported
            // sensor adds one to the tally for its type, and sensors of other types are ignored.
            pFanCount = 0;
            pTemperatureInputCount = 0;
            pVoltageInputCount = 0;

            HardwareMonitoredDataCollection vData = new HardwareMonitoredDataCollection();
            HardwareMonitorSmi vHwSmi = new HardwareMonitorSmi();
            if (!vHwSmi.Supported)
            {
                return;
            }
            vHwSmi.GetCurrentMonitoredData(ref vData, false);

            foreach (HardwareMonitoredData item in vData)
            {
                if (item.Type == SensorTypes.Fan)
                {
                    pFanCount++;
                }
                if (item.Type == SensorTypes.Temperature)
                {
                    pTemperatureInputCount++;
                }
                if (item.Type == SensorTypes.Voltage)
                {
                    pVoltageInputCount++;
                }
            }
        }

        private void RetrieveFanCountViaSmiCommand(ref int pFanCount)
        {
            // Asks SMI for fan sensors only and takes the collection size as the count; the count
            // is 0 when SMI is unsupported.
            pFanCount = 0;

            HardwareMonitoredDataCollection vData = new HardwareMonitoredDataCollection();
            HardwareMonitorSmi vHwSmi = new HardwareMonitorSmi();
            if (vHwSmi.Supported)
            {
                vHwSmi.GetCurrentMonitoredData(SensorTypes.Fan, ref vData);
                pFanCount = vData.Count;
            }
        }

        private void RetrieveTemperatureInputCountViaSmiCommand(ref int pTemperatureInputCount)
        {
            // Works like the fan query, for temperature sensors.
            pTemperatureInputCount = 0;
            HardwareMonitoredDataCollection vData = new HardwareMonitoredDataCollection();
            HardwareMonitorSmi vHwSmi = new HardwareMonitorSmi();
            if (vHwSmi.Supported)
            {
                vHwSmi.GetCurrentMonitoredData(SensorTypes.Temperature, ref vData);
                pTemperatureInputCount = vData.Count;
            }

        }

        #endregion
    }
}
