/*
 * Does all of its work inside the window constructor and then closes the window. It refreshes the
 * data file through EasyTableControl and stores the path of etro.exe through AppRunOnce. It then
 * records the processor vendor and model, and at startup either reloads the saved overclock
 * profile or applies voltage and quick boost settings. Last, it starts the service if it is
 * installed and stopped. Each stage has its own try/catch that writes the exception to the
 * console, so a failing stage does not stop the later ones. The manager fields must be created by
 * InitialObj before UpdateQuickBoostData, because regqb and m_quickBoostMgr are both built from
 * m_overclockMgr.
 */
using System;
using System.Windows;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceProcess;

using SmiInfo.Properties;
using bralezo;
using bralezo.QuickBoost;
using bralezo.DataStructure;
using Norrano.EnvironemntControl.EasyFunctions;
using Norrano.SystemManagement;

using Norrano.EnvironemntControl.Processor;
using Interop.gbtlib;
using Norrano.EnvironemntControl.Diagnostics;
using OverclockAdvancedControl = bralezo.OverclockControl;
using OverclockBasicControl = bralezo.OverclockControl;
using PowerProtectionControl = bralezo.PowerControl;
using TuningConfigData = bralezo.DataStructure.TunningConfigData;
using TuningConfigDataConverter = bralezo.DataStructure.TunningConfigDataConverter;

namespace SmiInfo
{
    public partial class MainWindow : Window
    {
        #region const
        /// <summary>
        /// Value name passed to AppRunOnce.Write by the constructor (with the etro.exe path) and by
        /// Write4RegRunOnce (with the RunOnceTask.exe path), so both entries go under this one
        /// name.
        /// </summary>
        const string STR_REG_VALUENAME_PROJECT = "EasyTune";
        const string STR_RUNONCETASK_FILENAME = "RunOnceTask.exe";
        //Z97 Series
        const uint VAL_Z97SERIES = 0x8CC48086;
        //Z87 Series
        const uint VAL_Z87SERIES = 0x8C448086;
        #endregion

        #region members
        /// <summary>
        /// Stays null until UpdateQuickBoostData runs; RetrieveVCore and the quick boost check in
        /// the constructor both read it, so they must run after that call.
        /// </summary>
        private RegQuickBoost regqb;

        /// <summary>
        /// Both aliases name the same bralezo.OverclockControl type, so these are two separate
        /// instances: m_overclockMgr serves profiles, flags and quick boost, while m_ocMgr is used
        /// for the voltage get/set passes.
        /// </summary>
        OverclockAdvancedControl m_overclockMgr;
        OverclockBasicControl m_ocMgr;

        PreferencesControl prefMgr;

        EasyTableControl ezTableMgr;

        TuningConfigDataConverter m_tcdConverter;

        /// <summary>
        /// Shared persisted state read and written by AutoLoadProfile and AutoAdjustQuickBoost;
        /// either one only does work when this state reads Finished.
        /// </summary>
        AutoOverclockStatus ocInfo;

        QuickBoostControl m_quickBoostMgr;
        PowerProtectionControl m_powerControl;


        /// <summary>
        /// These three values turn a step count into a voltage index as (base + steps × increment)
        /// × precision; for example, 4 steps gives (1.10 + 0.1) × 1024 ≈ 1228.8, which the int cast
        /// truncates to 1228.
        /// </summary>
        protected float voltage_precision = 1024f;
        protected float voltage_vcore_base = 1.10f;
        protected float voltage_vcore_increament = 0.025f;

        protected List<TuningConfigData> m_ezSetupDatas;
        #endregion

        public MainWindow()
        {
            InitializeComponent();

            // This call is outside any try block, and UpdateSmiDataFile rethrows, so a failure
            // here escapes the constructor before anything else runs.
            UpdateSmiDataFile();

            #region register here to open easytune and do nothing
            try
            {
                string strProcessPath;

                WorkingDirectory workingDirMgr = new WorkingDirectory(false);
                workingDirMgr.Change2ExeDirectory();
                strProcessPath = Path.Combine(workingDirMgr.ExeDirectory, "etro.exe");

                // The etro.exe path is built from the executable's directory, so the value written
                // does not depend on the current working directory at launch.
                AppRunOnce regMgr = new AppRunOnce();
                regMgr.Write(STR_REG_VALUENAME_PROJECT, strProcessPath);


            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
            }

            string strCPUModelName = "";
            uint dwCPUModelID = 0;
            try
            {
                ProcessorVendors VendorID = ProcessorVendors.Intel;
                uint dwModelID = 0;

                ProcessorInterpretor.GetManuature(out VendorID, out dwModelID);
                strCPUModelName = VendorID.ToString();
                dwCPUModelID = dwModelID;

                // The vendor is stored as its enum name string together with the numeric model id
                // returned by GetManuature.
                HardwareAid HW = new HardwareAid();
                HW.WriteProcessor(strCPUModelName, dwCPUModelID);

            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
            }
            
            #endregion

            #region retrieve info for pentium k machine
            try
            {
                bool isZSeriesChipsets = false;

                #region set qb level
                // pLevel stays Off unless quick boost is enabled in the registry data or the
                // overclock manager reports auto quick boost; Off is what routes startup toward
                // AutoLoadProfile below.
                QuickBoostLevels pLevel = QuickBoostLevels.Off;
                #endregion

                // Runs again here so the data file is current before the managers are created; an
                // exception from it is caught by this block's handler.
                UpdateSmiDataFile();

                // Must precede UpdateQuickBoostData and CheckZSeriesChipsets' consumers, because
                // regqb is constructed from m_overclockMgr, which is created here.
                InitialObj();

                isZSeriesChipsets = CheckZSeriesChipsets();

                UpdateQuickBoostData();

                #region set qb level
                // Only the current level is read; nothing here changes the quick boost level
                // itself.
                if (regqb.IsEnableQuickBoost() || m_overclockMgr.IsAutoQuickBoost)
                    regqb.GetCurrentLevel(out pLevel);
                #endregion

                // Profile reload wins only when the preference asks for it and no quick boost
                // level is active; otherwise the voltage and quick boost paths below run instead.
                if (prefMgr.IsOverclockConfigAlwaysRunAfterReboot() && pLevel == QuickBoostLevels.Off)
                {
                    AutoLoadProfile();
                }
                else
                {
                    #region adjust voltage
                    // The voltage change needs both the IsPentiumK flag and a chipset ID matching
                    // one of the two constants; either one alone is not enough.
                    if (m_overclockMgr.IsPentiumK && isZSeriesChipsets)
                    {
                        AdjustVoltageForPentiumK(pLevel);
                    }
                    #endregion

                    // AutoAdjustQuickBoost itself also returns early for Off and Level2, so only
                    // the other levels reach SetLevel_RealTime.
                    if (m_overclockMgr.IsAutoQuickBoost && m_quickBoostMgr.IsSupported)
                        AutoAdjustQuickBoost(pLevel);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
            #endregion

            #region start service
            try
            {
                EasyTuneService service = new EasyTuneService();
                // Start is requested only from the Stopped state; a service that is running,
                // pending or not installed is left alone.
                if (service != null && service.IsInstall() &&
                   service.Status == ServiceControllerStatus.Stopped)
                {
                    service.Start();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
            #endregion

            // Closing from the constructor makes the window a run-once helper: all startup work
            // has already finished by the time it is shown or closed.
            Close();
        }

        /// <summary>
        /// Returns without change for an empty string or a path equal to the current one, compared
        /// case-insensitively; a null argument throws on the Length check.
        /// </summary>
        private void ChangeWorkDirectory(string newWorkDirectory)
        {
            if (newWorkDirectory.Length == 0)
                return;

            string strCurrentWorkDirectory = Directory.GetCurrentDirectory();
            if (String.Compare(strCurrentWorkDirectory, newWorkDirectory, true) == 0)
                return;

            Directory.SetCurrentDirectory(newWorkDirectory);
        }

        /// <summary>
        /// The result is the directory holding the executing assembly; if that directory string is
        /// empty, pWorkDirectory keeps the value the caller passed in.
        /// </summary>
        private void RetrieveWorkDirectory(ref string pWorkDirectory)
        {
            string strWorkDirectory = string.Empty,
                   strStartupUpFilePath = string.Empty,
                   strHandyToolkitProjectFile = string.Empty;
            strWorkDirectory = Directory.GetCurrentDirectory();

            strHandyToolkitProjectFile = Assembly.GetExecutingAssembly().Location;

            strWorkDirectory = Path.GetDirectoryName(strHandyToolkitProjectFile);
            if (strWorkDirectory.Length > 0)
                pWorkDirectory = strWorkDirectory;

        }

        /// <summary>
        /// Writes workDirectory combined with RunOnceTask.exe under the same value name the
        /// constructor uses for etro.exe; an empty directory writes nothing, and errors are only
        /// logged.
        /// </summary>
        private void Write4RegRunOnce(string workDirectory)
        {
            if (workDirectory.Length == 0)
                return;

            try
            {
                string strProcessPath;

                AppRunOnce regMgr = new AppRunOnce();

                strProcessPath = Path.Combine(workDirectory, STR_RUNONCETASK_FILENAME);
                regMgr.Write(STR_REG_VALUENAME_PROJECT, strProcessPath);

            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// Creates ezTableMgr on first use so it can run before InitialObj; InitialObj then keeps
        /// this instance instead of replacing it.
        /// </summary>
        private void UpdateSmiDataFile()
        {
            #region Check and update the smi data file
            try
            {
                if (ezTableMgr == null)
                {
                    ezTableMgr = new EasyTableControl();
                }

                ezTableMgr.UpdateSmiDataFile();

            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                throw;
            }
            #endregion
        }

        /// <summary>
        /// Replaces regqb on every call and estimates frequencies right away, so later GetFrequency
        /// and GetCurrentLevel calls read these estimates.
        /// </summary>
        private void UpdateQuickBoostData()
        {
            #region Estermate All Frequency
            regqb = new RegQuickBoost(m_overclockMgr);
            regqb.EstermateAllFrequency();
            #endregion
        }

        private void AutoLoadProfile()
        {
            string strProfilePath = null, strExecutePath = null;
            AutoOverclockState state = AutoOverclockState.Finished;
            // The saved state acts as a guard: a profile is applied only when the last recorded
            // run reached Finished.
            state = ocInfo.Read();

            if (state == AutoOverclockState.Finished)
            {
                #region initial
                // Marks the run as Executing before any hardware change, so an exception that
                // escapes past this point leaves Executing stored, and the next start skips the
                // load and only resets the state at the end.
                ocInfo.Write(AutoOverclockState.Executing);

                WorkingDirectory workingDirMgr = new WorkingDirectory(false);
                workingDirMgr.Change2ExeDirectory();
                strExecutePath = workingDirMgr.ExeDirectory;
                #endregion

                strProfilePath = strExecutePath;
                // Starts from the executable directory and lets ReadCurrentProfilePath overwrite
                // it by reference; if it comes back empty, no profile is applied.
                ocInfo.ReadCurrentProfilePath(ref strProfilePath);

                if (strProfilePath != string.Empty)
                {
                    List<SaveTunningConfigData> cores = new List<SaveTunningConfigData>();
                    List<SaveTunningConfigData> frequency = new List<SaveTunningConfigData>();
                    List<SaveTunningConfigData> graphic = new List<SaveTunningConfigData>();
                    List<SaveTunningConfigData> voltage = new List<SaveTunningConfigData>();

                    bool isQB = false;
                    // Splits the saved profile into four category lists, which SetData then
                    // receives in a different argument order (voltage first).
                    m_overclockMgr.ReadDataFromProfile(strProfilePath,
                        ref cores, ref frequency, ref graphic, ref voltage);

                    // Entries with ApplicationId 9 are taken out of the frequency list so SetData does
                    // not apply them.
                    for (int i = 0; i < frequency.Count; i++)
                    {
                        if (frequency[i].ApplicationId == 9) frequency.Remove(frequency[i]);
                    }

                    // isQB is returned by SetData but not read here.
                    m_overclockMgr.SetData(ref voltage, ref cores, ref frequency, ref graphic, out isQB);

                }

            }

            // Runs whether or not the guard above passed, so a state left in any other value is
            // reset to Finished after one skipped start.
            ocInfo.Write(AutoOverclockState.Finished);
        }

        /// <summary>
        /// Applies voltage settings in two write passes for levels above Level2. The first pass
        /// restores IDs 4355 and 4357 to their defaults with 4354 and 4356 locked. The second pass
        /// locks those and sets 4354 and 4356 to index 1176. At Level5, 4356 and 4357 are left out
        /// of both passes.
        /// </summary>
        private void AdjustVoltageForPentiumK(QuickBoostLevels pLevel)
        {
            bool bRebootSystem;

            if (pLevel == QuickBoostLevels.Off ||
            pLevel == QuickBoostLevels.Level1 ||
            pLevel == QuickBoostLevels.Level2)
                return;

            List<TuningConfigData> tunningConfigDataList = new List<TuningConfigData>();
            ControlConfigDataCollection controlConfigDataCollection = new ControlConfigDataCollection();

            List<SaveTunningConfigData> saveTunningConfigDataList = new List<SaveTunningConfigData>();
            try
            {
                #region get data
                m_tcdConverter = new TuningConfigDataConverter();
                // GetData fills the list by reference; the converter builds a control collection
                // that is index-aligned with it, which the loops below rely on by using the same i
                // for both.
                m_ocMgr.GetData(OVERCLOCK_CONTROL_TYPE.Voltage, ref tunningConfigDataList);

                if (tunningConfigDataList.Count > 0)
                {
                    m_tcdConverter.ToControlConfigData(ref tunningConfigDataList, ref controlConfigDataCollection);
                }
                #endregion

                #region check data
                // Nothing is written when either list is empty, so a board that reports no voltage
                // controls leaves every setting untouched.
                if (tunningConfigDataList.Count == 0)
                {
                    return;
                }

                if (controlConfigDataCollection == null ||
                    controlConfigDataCollection.Count == 0)
                {
                    return;
                }
                #endregion
                #region set data for common voltages
                // The loop bound is the control collection's count while tunningConfigDataList is
                // indexed with the same i, so both must have at least that many entries.
                for (int i = 0; i < controlConfigDataCollection.Count; i++)
                {
                    if (tunningConfigDataList[i].ApplicationId == 4354)
                    {
                        controlConfigDataCollection[i].IsEditable = false; //Exit Core Voltage Lock
                    }
                    if (tunningConfigDataList[i].ApplicationId == 4356 &&
                        pLevel != QuickBoostLevels.Level5)
                    {
                        controlConfigDataCollection[i].IsEditable = false; //Exit Core Voltage Lock
                    }
                    if (tunningConfigDataList[i].ApplicationId == 4355)
                    {
                        controlConfigDataCollection[i].CurrentIndex = controlConfigDataCollection[i].DefaultIndex;
                        controlConfigDataCollection[i].IsEditable = true;
                    }
                    if (tunningConfigDataList[i].ApplicationId == 4357 &&
                        pLevel != QuickBoostLevels.Level5)
                    {
                        controlConfigDataCollection[i].CurrentIndex = controlConfigDataCollection[i].DefaultIndex;
                        controlConfigDataCollection[i].IsEditable = true;
                    }
                }

                // Converts only the edited control state back into save records; an empty result
                // means nothing is sent to the hardware.
                m_tcdConverter.ToSaveTunningConfigData(ref tunningConfigDataList, ref controlConfigDataCollection, ref saveTunningConfigDataList);
                if (saveTunningConfigDataList.Count == 0)
                {
                    return;
                }

                // The first write must land before the second loop changes the same collection;
                // otherwise the defaults for 4355 and 4357 would never be applied.
                m_ocMgr.SetData(OVERCLOCK_CONTROL_TYPE.Voltage, ref saveTunningConfigDataList, out bRebootSystem);
                #endregion

                #region get data for special voltages
                // Reuses the collection edited above, flipping which IDs are editable so the
                // second write touches the other set of voltages.
                for (int i = 0; i < controlConfigDataCollection.Count; i++)
                {
                    if (tunningConfigDataList[i].ApplicationId == 4355)
                    {
                        controlConfigDataCollection[i].IsEditable = false;
                    }
                    if (tunningConfigDataList[i].ApplicationId == 4357 &&
                        pLevel != QuickBoostLevels.Level5
                       )
                    {
                        controlConfigDataCollection[i].IsEditable = false;
                    }
                    if (tunningConfigDataList[i].ApplicationId == 4354)
                    {
                        // Sets a fixed index rather than a computed voltage; the converter maps
                        // the index back into a value.
                        controlConfigDataCollection[i].CurrentIndex = 1176;
                        controlConfigDataCollection[i].IsEditable = true;
                    }
                    if (tunningConfigDataList[i].ApplicationId == 4356 &&
                        pLevel != QuickBoostLevels.Level5)
                    {
                        controlConfigDataCollection[i].CurrentIndex = 1176;
                        controlConfigDataCollection[i].IsEditable = true;
                    }
                }

                m_tcdConverter.ToSaveTunningConfigData(ref tunningConfigDataList, ref controlConfigDataCollection, ref saveTunningConfigDataList);
                if (saveTunningConfigDataList.Count == 0)
                {
                    return;
                }
                #endregion

                // bRebootSystem is filled by both SetData calls but not read afterward.
                m_ocMgr.SetData(OVERCLOCK_CONTROL_TYPE.Voltage, ref saveTunningConfigDataList, out bRebootSystem);


            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Levels Off and Level2 return at once; Level1 and higher levels go through the ocInfo
        /// guard. That guard uses its own Executing value and writes Finished afterward whether or
        /// not the guard passed.
        /// </summary>
        private void AutoAdjustQuickBoost(QuickBoostLevels pLevel)
        {
            if (pLevel == QuickBoostLevels.Level2 ||
                pLevel == QuickBoostLevels.Off)
                return;

            try
            {
                AutoOverclockState state = AutoOverclockState.Finished;
                state = ocInfo.Read();
                // Skips the adjustment if another run left the state unfinished, the same rule
                // AutoLoadProfile follows.
                if (state == AutoOverclockState.Finished)
                {
                    ocInfo.Write(AutoOverclockState.ExecutingQuickBoost);

                    #region Auto adjust frequency
                    AutoAdjustQuickBoost_Frequency(pLevel);
                    #endregion
                    #region Auto adjust grapu
                    AutoAdjustQuickBoost_GPU(pLevel);

                    #endregion
                }

                // This line is not reached when a called step throws, because the exception is
                // rethrown below.
                ocInfo.Write(AutoOverclockState.Finished);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                throw;
            }
        }

        private void AutoAdjustQuickBoost_GPU(QuickBoostLevels pLevel)
        {
        }

        /// <summary>
        /// Passes the level straight to the quick boost manager; any exception is logged and
        /// rethrown to AutoAdjustQuickBoost.
        /// </summary>
        private void AutoAdjustQuickBoost_Frequency(QuickBoostLevels pLevel)
        {
            try
            {
                m_quickBoostMgr.SetLevel_RealTime(pLevel);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Sets the first phase-control entry with ID 34 that has value ranges to its last range
        /// index, then saves all phase data; for example, 5 ranges gives index 4. When no entry
        /// matches, the data is saved unchanged.
        /// </summary>
        private void AutoAdjustQuickBoost_OCP(QuickBoostLevels pLevel)
        {
            if (pLevel == QuickBoostLevels.Level1)
                return;

            m_powerControl = new PowerProtectionControl();

            int i = 0;
            TuningConfigDataConverter converter = new TuningConfigDataConverter();
            List<TuningConfigData> configData = new List<TuningConfigData>();
            ControlConfigDataCollection controlData = new ControlConfigDataCollection();
            List<SaveTunningConfigData> saveConfigData = new List<SaveTunningConfigData>();

            m_powerControl.GetData(POWER_CONTROL_TYPE.Phase, ref configData);
            converter.ToControlConfigData(ref configData, ref controlData);

            // i counts positions in configData so that controlData[i] matches the same entry,
            // which relies on the converter keeping the same order.
            foreach (TuningConfigData ocm in configData)
            {
                if (ocm.ApplicationId == 34)
                {
                    if (ocm.ValueRanges.Count > 0)
                    {
                        controlData[i].CurrentIndex = ocm.ValueRanges.Count - 1;
                        break;
                    }
                }
                i++;
            }

            converter.ToSaveTunningConfigData(ref configData, ref controlData, ref saveConfigData);
            m_powerControl.SetData(POWER_CONTROL_TYPE.Phase, ref saveConfigData);

        }

        /// <summary>
        /// Computes a voltage index from the cores' default value and the level; Off, Level1 and
        /// Level2 give 0. For example, if DefaultValue is 37 and (int)pLevel is 4, then (37 + 2×2)
        /// / 10 = 4.1, 4.1 − 3.7 = 0.4, 0.4 / 0.1 rounds to 4 steps, and (1.10 + 4 × 0.025) × 1024
        /// ≈ 1228.8 truncates to 1228.
        /// </summary>
        private void RetrieveNewVCore(QuickBoostLevels pLevel,
                                      out int newIndex)
        {
            switch (pLevel)
            {
                case QuickBoostLevels.Off:
                case QuickBoostLevels.Level1:
                case QuickBoostLevels.Level2:

                    newIndex = 0;
                    return;
                default:
                    float fNewVCore = 0;
                    float fNewFreq = 3.7f;
                    double newVCore = 1;

                    List<TuningConfigData> configData = new List<TuningConfigData>();
                    m_overclockMgr.GetData(OVERCLOCK_CONTROL_TYPE.Cores, ref configData);

                    // The sum is cast to float before dividing by 10, so the result keeps its
                    // fraction; configData[0] must exist or an exception is thrown.
                    fNewVCore = (float)((uint)configData[0].DefaultValue + (((int)pLevel - 2) * 2)) / 10;
                    fNewVCore -= fNewFreq;
                  
                    // Math.Round absorbs float error, so 0.4 / 0.1 gives exactly 4 instead of a
                    // value just under it.
                    newVCore = Math.Round( fNewVCore / 0.1 );
                    double iNewVcore = newVCore * voltage_vcore_increament;
                    iNewVcore += voltage_vcore_base;
                    iNewVcore *= voltage_precision;

                    newIndex = (int)((voltage_vcore_base + (newVCore * voltage_vcore_increament)) * voltage_precision);
                    

                    break;
            }

        }

        /// <summary>
        /// Returns true when entry 4352's current value is below the index RetrieveVCore computes
        /// for the level, or when entry 4353 is marked editable. Level1 and empty data return
        /// false.
        /// </summary>
        private bool CheckQuickBoost_CPUVoltage(QuickBoostLevels pLevel)
        {
            if (pLevel == QuickBoostLevels.Level1)
                return false;

            List<TuningConfigData> tunningConfigDataList = new List<TuningConfigData>();
            ControlConfigDataCollection controlConfigDataCollection = new ControlConfigDataCollection();

            List<SaveTunningConfigData> saveTunningConfigDataList = new List<SaveTunningConfigData>();
            try
            {
                bool pResult = false;

                #region get data
                m_tcdConverter = new TuningConfigDataConverter();
                m_ocMgr.GetData(OVERCLOCK_CONTROL_TYPE.Voltage, ref tunningConfigDataList);

                if (tunningConfigDataList.Count > 0)
                {
                    m_tcdConverter.ToControlConfigData(ref tunningConfigDataList, ref controlConfigDataCollection);
                }
                #endregion

                #region check data
                if (tunningConfigDataList.Count == 0)
                {
                    return pResult;
                }

                if (controlConfigDataCollection == null ||
                    controlConfigDataCollection.Count == 0)
                {
                    return pResult;
                }
                #endregion

                #region set data
                bool isMatch = false;
                int newVCore = 0;

                // Computed once before the loop; for Off and Level2 this is 0, so the 4352
                // comparison can never be true at those levels.
                RetrieveVCore(pLevel,
                              out newVCore);

                for (int i = 0; i < controlConfigDataCollection.Count; i++)
                {
                    if (tunningConfigDataList[i].ApplicationId == 4352)
                    {
                        // The current value is compared as an unsigned integer against the index;
                        // for example, a current value of 1200 against 1203 sets isMatch.
                        if ((uint)tunningConfigDataList[i].CurrentValue < newVCore)
                            isMatch = true;

                    }
                    if (tunningConfigDataList[i].ApplicationId == 4353 &&
                        tunningConfigDataList[i].IsEditable == true)
                    {
                        isMatch = true;
                    }
                }

                if (isMatch)
                    pResult = true;

                #endregion

                return pResult;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Works like AdjustVoltageForPentiumK but over IDs 4352 to 4357 and 93, writing twice in
        /// the same order. Pass one restores 4353, 4355 and 4357 to their defaults with the others
        /// locked. Pass two locks those three and sets 4354 and 4356 to index 0. It also gives 4352
        /// the index from RetrieveVCore and sets 93 to one past its default.
        /// </summary>
        private void AutoAdjustQuickBoost_Voltage(QuickBoostLevels pLevel)
        {
            bool bRebootSystem;

            if (pLevel == QuickBoostLevels.Level1)
                return;

            List<TuningConfigData> tunningConfigDataList = new List<TuningConfigData>();
            ControlConfigDataCollection controlConfigDataCollection = new ControlConfigDataCollection();

            List<SaveTunningConfigData> saveTunningConfigDataList = new List<SaveTunningConfigData>();
            try
            {
                #region get data
                m_tcdConverter = new TuningConfigDataConverter();
                m_ocMgr.GetData(OVERCLOCK_CONTROL_TYPE.Voltage, ref tunningConfigDataList);

                if (tunningConfigDataList.Count > 0)
                {
                    m_tcdConverter.ToControlConfigData(ref tunningConfigDataList, ref controlConfigDataCollection);
                }
                #endregion

                #region check data
                if (tunningConfigDataList.Count == 0)
                {
                    return;
                }

                if (controlConfigDataCollection == null ||
                    controlConfigDataCollection.Count == 0)
                {
                    return;
                }
                #endregion

                #region set data
                for (int i = 0; i < controlConfigDataCollection.Count; i++)
                {
                    if (tunningConfigDataList[i].ApplicationId == 4353 ||
                        tunningConfigDataList[i].ApplicationId == 4355 ||
                        tunningConfigDataList[i].ApplicationId == 4357
                       )
                    {
                        controlConfigDataCollection[i].CurrentIndex = controlConfigDataCollection[i].DefaultIndex;
                        controlConfigDataCollection[i].IsEditable = true;
                    }
                    if (tunningConfigDataList[i].ApplicationId == 4352 ||
                        tunningConfigDataList[i].ApplicationId == 4354 ||
                        tunningConfigDataList[i].ApplicationId == 4356
                       )
                    {
                        controlConfigDataCollection[i].IsEditable = false;
                    }
                }

                m_tcdConverter.ToSaveTunningConfigData(ref tunningConfigDataList, ref controlConfigDataCollection, ref saveTunningConfigDataList);
                if (saveTunningConfigDataList.Count == 0)
                {
                    return;
                }

                // This first write must complete before the second loop reuses the same
                // collection.
                m_ocMgr.SetData(OVERCLOCK_CONTROL_TYPE.Voltage, ref saveTunningConfigDataList, out bRebootSystem);

                #endregion

                #region another loop
                for (int i = 0; i < controlConfigDataCollection.Count; i++)
                {
                    if (tunningConfigDataList[i].ApplicationId == 4353 ||
                        tunningConfigDataList[i].ApplicationId == 4355 ||
                        tunningConfigDataList[i].ApplicationId == 4357
                       )
                    {
                        controlConfigDataCollection[i].IsEditable = false;
                    }
                    if (tunningConfigDataList[i].ApplicationId == 4354 ||
                        tunningConfigDataList[i].ApplicationId == 4356)
                    {
                        controlConfigDataCollection[i].CurrentIndex = 0;
                        controlConfigDataCollection[i].IsEditable = true;
                    }
                    // RetrieveVCore reads regqb, so UpdateQuickBoostData must have run before this
                    // method.
                    if (tunningConfigDataList[i].ApplicationId == 4352)
                    {
                        int newVCore = 0;
                        RetrieveVCore(pLevel,
                                      out newVCore);
                        controlConfigDataCollection[i].CurrentIndex = newVCore;
                        controlConfigDataCollection[i].IsEditable = true;
                    }
                    // Only CurrentIndex changes here; IsEditable for entry 93 keeps whatever value
                    // it had.
                    if (tunningConfigDataList[i].ApplicationId == 93)
                    {
                        controlConfigDataCollection[i].CurrentIndex = (int)controlConfigDataCollection[i].DefaultIndex + 1;
                    }

                }

                m_tcdConverter.ToSaveTunningConfigData(ref tunningConfigDataList, ref controlConfigDataCollection, ref saveTunningConfigDataList);
                if (saveTunningConfigDataList.Count == 0)
                {
                    return;
                }

                m_ocMgr.SetData(OVERCLOCK_CONTROL_TYPE.Voltage, ref saveTunningConfigDataList, out bRebootSystem);
                #endregion

            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Builds the voltage index from the frequency that regqb estimated for the level, without
        /// rounding. For example, "4.0 GHz" gives 4.0 − 3.7 ≈ 0.3, 0.3 / 0.1 ≈ 3 steps, and (1.10 +
        /// 3 × 0.025) × 1024 ≈ 1203.2, which truncates to 1203.
        /// </summary>
        private void RetrieveVCore(QuickBoostLevels pLevel, out int newIndex)
        {
            switch (pLevel)
            {
                case QuickBoostLevels.Off:
                case QuickBoostLevels.Level1:
                case QuickBoostLevels.Level2:

                    newIndex = 0;
                    return;
                default:
                    string getFreq = null;
                    char[] seperator = { ' ' };
                    string[] strArrayFreq = null;
                    float getFreqValue = 0, newFreq = 3.7f, newVCore = 1;

                    regqb.GetFrequency(pLevel, out getFreq);

                    // Only the text before the first space is parsed; Convert.ToSingle uses the
                    // current culture, so the decimal separator must match it.
                    strArrayFreq = getFreq.Split(seperator);
                    getFreqValue = Convert.ToSingle(strArrayFreq[0]);
                    getFreqValue -= newFreq;

                    newVCore = getFreqValue / 0.1f;
                    double iNewVcore = newVCore * voltage_vcore_increament;
                    iNewVcore += voltage_vcore_base;
                    iNewVcore *= voltage_precision;

                    // Truncation toward zero means a float result just below a whole step count
                    // lowers the index slightly instead of rounding it.
                    newIndex = ((int)(((float)(voltage_vcore_base + (newVCore * voltage_vcore_increament))) * voltage_precision));
                    
                    break;
            }

        }

        /// <summary>
        /// Creates every manager the startup paths use and reuses ezTableMgr if UpdateSmiDataFile
        /// already made it; an exception is logged and rethrown to the constructor.
        /// </summary>
        private void InitialObj()
        {
            try
            {
                prefMgr = new PreferencesControl();
                m_overclockMgr = new OverclockAdvancedControl();

                m_ocMgr = new OverclockBasicControl();

                if (ezTableMgr == null)
                {
                    ezTableMgr = new EasyTableControl();
                }

                ocInfo = new AutoOverclockStatus();

                // Built from m_overclockMgr, so it must come after that field is assigned.
                m_quickBoostMgr = new QuickBoostControl(m_overclockMgr);

                
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Reads bus 0, device 31, function 0, register 0 of PCI configuration space and compares
        /// the dword against the two chipset constants; a zero read returns false.
        /// </summary>
        private bool CheckZSeriesChipsets()
        {
            bool isZSeriesChipseats = false;

            uint bus_number = 0;
            uint dev_number = 0;
            uint fun_number = 0;
            uint reg_number = 0;

            // Bit 31 of the PCI configuration address enables the access; bus, device, function
            // and register fill bits 16–23, 11–15, 8–10 and 0–7.
            uint enable_bit = 0x80000000;

            uint address = 0;
            uint chipsetsInfo = 0, chipsetsType = 0;

            try
            {
                #region check Z802, Z802M
                dev_number = 31;
                fun_number = 0;
                reg_number = 0;
                address = enable_bit;
                // With device 31 and everything else 0, this gives 0x80000000 | (31 << 11) =
                // 0x8000F800.
                address |= (bus_number << 16) | (dev_number << 11) | (fun_number << 8) | reg_number;

                // Ports 0xCF8 and 0xCFC are the standard PCI configuration address and data pair,
                // so the address must be written before the read.
                NativeYccMethods.gb_outpd(0xCF8, address);
                chipsetsInfo = NativeYccMethods.gb_inpd(0xCFC);

                if (chipsetsInfo == 0)
                {
                    return isZSeriesChipseats;
                }

                chipsetsType = chipsetsInfo;

                // Register 0 holds the vendor and device IDs together, so the whole dword must
                // equal one of the two constants exactly.
                if (chipsetsType == VAL_Z87SERIES ||
                    chipsetsType == VAL_Z97SERIES)              
                {
                    isZSeriesChipseats = true;
                }
                #endregion                
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                throw;
            }

            return isZSeriesChipseats;

        }


    }
}
