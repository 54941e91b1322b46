/*
 * Reads and applies processor ratio, base clock, memory ratio, graphics and voltage settings, and
 * keeps up to five XML profiles of them in a Profile folder under the process's current directory.
 * The constructor checks the processor vendor and die code name once and creates the matching
 * ratio, voltage, graphics and base-clock managers. Every later get or set call dispatches through
 * those fields, so which settings exist depends on that one choice. Values move as
 * TunningConfigData lists when read from hardware, as SaveTunningConfigData lists when applied,
 * and as OverclockProfileData lists when stored; TunningConfigDataConverter translates between
 * them. Registry values under REG_SUBKEY_EASYTUNE keep a snapshot of processor, board and graphics
 * identity so later runs can detect changed hardware, and XmlProfileIndexRegistry records which
 * profile is current.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Text;
using System.Collections.Generic;
using bralezo.DataStructure;
using bralezo.CPU;
using bralezo.Graphic;
using bralezo.Mainboard;
using bralezo.OverclockVerification;
using bralezo.QuickBoost;
using Norrano.EnvironemntControl.Processor.Intel;
using Norrano.EnvironemntControl.Processor.Amd;
using Norrano.WinRegistry;

namespace bralezo
{

  public class OverclockControl
  {
    /// <summary>
    /// ApplicationId values matched against config entries. UpdateCoresData treats the inclusive
    /// range APPID_CPU_RATIO..APPID_CPU_6C (0x02..0x08) as core-ratio ids, so any new core id must
    /// fall inside that range to reach the ratio manager. APPID_CPU_BCLK (0x01) is handled only by
    /// the frequency path.
    /// </summary>
    private const byte APPID_CPU_BCLK = 0x01;
    private const byte APPID_CPU_RATIO = 0x02;
    private const byte APPID_CPU_1C = 0x03;
    private const byte APPID_CPU_2C = 0x04;
    private const byte APPID_CPU_3C = 0x05;
    private const byte APPID_CPU_4C = 0x06;
    private const byte APPID_CPU_5C = 0x07;
    private const byte APPID_CPU_6C = 0x08;
    /// <summary>
    /// Memory ratio id; UpdateFrequencyData and GetMemoryRatio look for it, and only the first
    /// entry with it in a frequency list is applied.
    /// </summary>
    private const byte APPID_DDR_RATIO = 0x09;
    private const byte APPID_DDR_XMP = 0x0A;
    /// <summary>
    /// Graphics ratio id. Entries with this id hold the live graphics multiplier times 50
    /// (RetrieveGraphicData) and are divided by 50 when applied (UpdateGraphicRatioData).
    /// </summary>
    private const byte APPID_GFX_RATIO = 0x0B;
    private const byte APPID_PCH_SATA = 0x0C;
    private const byte APPID_INTEL_RAPID_START = 0x0D;
    private const byte APPID_SMART_CONNECT = 0xE;

    private const byte APPID_GFX_DVID = 0x0F;

    private const byte APPID_VCORE_OVERRIDE = 0x10;
    private const byte APPID_GFX_OVERRIDE = 0x11;
    private const byte APPID_VCOR_DVID = 0x12;

    /// <summary>
    /// HKLM subkey that holds the hardware snapshot, the quick-boost level, the auto-tuning flag
    /// and the auto quick boost flag; every registry read and write in this class goes through
    /// RegistryKeyHandle against it.
    /// </summary>
    private const string REG_SUBKEY_EASYTUNE = @"SOFTWARE\NORRANO\EasyTune";
    /// <summary>
    /// The stored signature also works as a first-run marker: the constructor writes the whole
    /// snapshot when it reads 0 here.
    /// </summary>
    private const string REG_CPU_SIGNATURE_NAME = "ProcessorSignature";
    private const string REG_CPU_FLEXRATIO_NAME = "ProcessorFlexRatio";
    /// <summary>
    /// Per-core-count default ratio names. IsProcessorDifferent and CreateIntelKeyComponentInfo map
    /// list index 0..3 to these four names and stop at index 4, so only the first four turbo ratios
    /// are recorded or compared.
    /// </summary>
    private const string REG_CPU_RATIO1C_NAME = "ProcessorDefaultRatio1C";
    private const string REG_CPU_RATIO2C_NAME = "ProcessorDefaultRatio2C";
    private const string REG_CPU_RATIO3C_NAME = "ProcessorDefaultRatio3C";
    private const string REG_CPU_RATIO4C_NAME = "ProcessorDefaultRatio4C";
    private const string REG_MB_VERSION_NAME = "MotherboardBiosVersion";
    private const string REG_MB_MODEL_NAME = "MotherboardModel";
    private const string REG_ONBOARD_VGA_ID = "OnBoardVGA_DeviceID";
    private const string REG_VGA_DEVICEID = "VGA_DeviceID";
    private const string REG_AUTOTUNING_FLAG = "AUTOTUNING_STATUS";
    /// <summary>
    /// Quick-boost level read by IsRequireIncreaseDdrVoltage; levels One, Two and Three force a
    /// memory voltage increase.
    /// </summary>
    private const string REG_QB_CURRENT_LEVEL = "QBCurrentLevel";

    /// <summary>
    /// Profiles are numbered from VAL_IDX_OC_START_PROFILE to this value inclusive, giving indexes
    /// 1..5; RetrieveProfileFilePath and SetOverclockFromProfile reject anything outside that
    /// range.
    /// </summary>
    private const int VAL_MAX_OC_PROFILE = 5;

    /// <summary>
    /// Index 0 is reported by GetCurrentProfileIndex whenever the current profile can't be resolved
    /// to an existing file.
    /// </summary>
    private const int VAL_IDX_OC_UNKNOW_PROFILE = 0;
    private const int VAL_IDX_OC_START_PROFILE = 1;

    private const string STR_PROFILE_FOLDER_NAME = "Profile";

    /// <summary>
    /// Profile file names are prefix + index + "." + extension, e.g. index 3 gives
    /// "ocProfile3.xml".
    /// </summary>
    private const string STR_OC_PROFILE_EXTENSION_NAME = "xml";
    private const string STR_OC_PROFILE_PREFIX_NAME = "ocProfile";

    /// <summary>
    /// Set only when the vendor is Vendor.Intel; Supported and the many Intel-only branches test
    /// it.
    /// </summary>
    private IntelCPU m_intelCpuMgr;
    /// <summary>
    /// Set only when the vendor is Vendor.AMD; the ratio and graphics paths use it only to choose
    /// which exception to throw.
    /// </summary>
    private AmdCPU m_amdCpuMgr;
    private VoltageControl m_voltageMgr;
    /// <summary>
    /// Created for every vendor before detection; the Haswell ratio and clock managers are given
    /// this same instance.
    /// </summary>
    private EasySetupTable m_easySetupMgr;
    private CpuRatio m_cpuRatioMgr;
    /// <summary>
    /// Base-clock manager, created only for SandyBridge, IvyBridge and Haswell; stays null on
    /// IvyBridgeE, SandyBridgeE and non-Intel, and IsRequireIncreaseDdrVoltage,
    /// RetrieveFrequencyData and SetProcessorBaseClock test it for null.
    /// </summary>
    private IccBase m_iccMgr;
    private IntelGPU m_gpuMgr;
    /// <summary>
    /// Created only on Haswell, and used only behind a Haswell check in RetrieveVoltageData and
    /// UpdateVoltageData.
    /// </summary>
    private IntelCpuVoltageHaswell m_cpuVoltageMgr;
    /// <summary>
    /// Captured once by the constructor; its Precision is the power of ten that turns a stored
    /// base-clock value back into a float in IsRequireIncreaseDdrVoltage and
    /// UpdateCpuFrequencyData.
    /// </summary>
    private IXTELIO_ICC_BASE_CLOCK_RANGES m_iccclkRanges;
    /// <summary>
    /// Discrete graphics manager, created for every Intel die that passes detection and never for
    /// other vendors.
    /// </summary>
    private ExternalGPU m_vgaCardMgr;

    /// <summary>
    /// Throws PlatformNotSupportedException for an Intel die outside the five handled code names.
    /// For a vendor that is neither Intel nor AMD, only m_easySetupMgr is set and no exception is
    /// raised, so later calls report the platform as unsupported instead.
    /// </summary>
    public OverclockControl()
    {
      try
      {
        m_easySetupMgr = new EasySetupTable();

        // Opcode must be open while the CPUID object reads the processor; it is closed again as
        // soon as that read is done, before any manager is created.
        Opcode.Open();

        CPUID cpuInfo = new CPUID(0);
        Opcode.Close();
        if (cpuInfo.Vendor == Vendor.Intel)
        {
          float myfltBusSpeed = 0;
          m_intelCpuMgr = new IntelCPU();

          if (m_intelCpuMgr.DieCodeName == IntelCodeName.SandyBridge)
          {
            m_cpuRatioMgr = new IntelCpuRatio();
            m_voltageMgr = new VoltageControl();
            m_gpuMgr = new IntelGPUSandyBridge();
            m_iccMgr = new IntelIcc();
            // Only m_iccclkRanges is kept from this call; the bus speed is read into a local and
            // dropped.
            m_iccMgr.GetCurrentBaseClock(out myfltBusSpeed, out m_iccclkRanges);
          }
          else if (m_intelCpuMgr.DieCodeName == IntelCodeName.IvyBridge)
          {
            m_cpuRatioMgr = new IntelCpuRatioIvyBridge();
            m_voltageMgr = new VoltageControl();
            m_gpuMgr = new IntelGPUIvyBridge();
            m_iccMgr = new IntelIcc();
            m_iccMgr.GetCurrentBaseClock(out myfltBusSpeed, out m_iccclkRanges);
          }
          else if (m_intelCpuMgr.DieCodeName == IntelCodeName.Haswell)
          {
            // Haswell ratio and clock managers take the shared easy-setup table, and Haswell is
            // the only die that also gets m_cpuVoltageMgr.
            m_cpuRatioMgr = new IntelCpuRatioHaswell(m_easySetupMgr);
            m_voltageMgr = new VoltageControl();
            m_gpuMgr = new IntelGPUHaswell();
            m_cpuVoltageMgr = new IntelCpuVoltageHaswell();
            m_iccMgr = new IntelIccHaswell(m_easySetupMgr);
            m_iccMgr.GetCurrentBaseClock(out myfltBusSpeed, out m_iccclkRanges);
          }
          else if (m_intelCpuMgr.DieCodeName == IntelCodeName.IvyBridgeE)
          {
            // IvyBridgeE and SandyBridgeE get ratio and voltage managers only, so m_gpuMgr,
            // m_iccMgr and m_cpuVoltageMgr stay null for them.
            m_cpuRatioMgr = new IntelCpuRatioIvyBridgeE();
            m_voltageMgr = new VoltageControl();
          }
          else if (m_intelCpuMgr.DieCodeName == IntelCodeName.SandyBridgeE)
          {
            m_cpuRatioMgr = new IntelCpuRatio();
            m_voltageMgr = new VoltageControl();
          }
          else
          {
            throw new PlatformNotSupportedException("Unknown CodeName Intel CPU");
          }

          m_vgaCardMgr = new ExternalGPU();

          RegistryKeyHandle rKeyHandle = new RegistryKeyHandle();
          uint eaxVal = 0;
          // A stored signature of 0 counts as "no snapshot yet"; CreateIntelKeyComponentInfo then
          // records the current hardware so the Is*Different checks have something to compare
          // against.
          rKeyHandle.ReadDwordValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_CPU_SIGNATURE_NAME, out eaxVal);
          if (eaxVal == 0)
          {
            CreateIntelKeyComponentInfo();
          }
        }
        else if (cpuInfo.Vendor == Vendor.AMD)
        {
          m_amdCpuMgr = new AmdCPU();
        }
      }
      catch (Exception)
      {
        // This catch and the same pattern throughout rethrow with "throw;", which keeps the
        // original stack trace and adds no handling.
        throw;
      }
    }

    /// <summary>
    /// Highest valid profile index; with OverclockProfileStartIndex it gives callers the inclusive
    /// range 1..5.
    /// </summary>
    public int MaxOverclockProfile
    {
      get
      {
        return VAL_MAX_OC_PROFILE;
      }
    }

    public int OverclockProfileStartIndex
    {
      get
      {
        return VAL_IDX_OC_START_PROFILE;
      }
    }

    /// <summary>
    /// Each Retrieve* helper clears the list before filling it, so the caller's list is replaced,
    /// not appended to. An enum value outside the four handled cases throws
    /// IndexOutOfRangeException.
    /// </summary>
    public void GetData(OVERCLOCK_CONTROL_TYPE controlType, ref List<TunningConfigData> pTunningConfigDatas)
    {
      try
      {
        switch (controlType)
        {
          case OVERCLOCK_CONTROL_TYPE.Cores:
            this.RetrieveCpuRatioData(ref pTunningConfigDatas);
            break;
          case OVERCLOCK_CONTROL_TYPE.Frequency:
            this.RetrieveFrequencyData(ref pTunningConfigDatas);
            break;
          case OVERCLOCK_CONTROL_TYPE.Graphic:
            this.RetrieveGraphicData(ref pTunningConfigDatas);
            break;
          case OVERCLOCK_CONTROL_TYPE.Voltage:
            this.RetrieveVoltageData(ref pTunningConfigDatas);
            break;
          default:
            throw new IndexOutOfRangeException();
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Only the Cores and Frequency paths can set bRebootSystem; Graphic and Voltage changes always
    /// leave it false.
    /// </summary>
    public void SetData(OVERCLOCK_CONTROL_TYPE controlType, ref List<SaveTunningConfigData> pSaveTunningConfigDatas, out bool bRebootSystem)
    {
      bRebootSystem = false;

      try
      {
        switch (controlType)
        {
          case OVERCLOCK_CONTROL_TYPE.Cores:
            this.UpdateCoresData(ref pSaveTunningConfigDatas, out bRebootSystem);
            break;
          case OVERCLOCK_CONTROL_TYPE.Frequency:
            this.UpdateFrequencyData(ref pSaveTunningConfigDatas, out bRebootSystem);
            break;
          case OVERCLOCK_CONTROL_TYPE.Graphic:
            this.UpdateGraphicRatioData(ref pSaveTunningConfigDatas);
            break;
          case OVERCLOCK_CONTROL_TYPE.Voltage:
            this.UpdateVoltageData(ref pSaveTunningConfigDatas);
            break;
          default:
            throw new IndexOutOfRangeException();
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Returns without applying anything if the voltage, core or frequency list is empty; the
    /// graphic list may be empty and is then skipped. Only the first element of each list has its
    /// Type checked, and a mismatch throws ArgumentException before any hardware is touched.
    /// </summary>
    public void SetData(ref List<SaveTunningConfigData> pVoltageConfigDatas, ref List<SaveTunningConfigData> pCoreConfigDatas,
                        ref List<SaveTunningConfigData> pFrequencyConfigDatas, ref List<SaveTunningConfigData> pGraphicConfigDatas,
                        out bool bRebootSystem)
    {
      bool bDoReboot = false;
      bRebootSystem = false;

      if (pVoltageConfigDatas.Count == 0)
      {
        return;
      }

      if (pCoreConfigDatas.Count == 0)
      {
        return;
      }

      if (pFrequencyConfigDatas.Count == 0)
      {
        return;
      }

      if (pVoltageConfigDatas[0].Type != TunningConfigDataType.OC_Voltage)
      {
        throw new ArgumentException();
      }

      if (pCoreConfigDatas[0].Type != TunningConfigDataType.OC_Cores)
      {
        throw new ArgumentException();
      }

      if (pFrequencyConfigDatas[0].Type != TunningConfigDataType.OC_Frequency)
      {
        throw new ArgumentException();
      }

      if (pGraphicConfigDatas.Count > 0)
      {
        if (pGraphicConfigDatas[0].Type != TunningConfigDataType.OC_Graphic)
        {
          throw new ArgumentException();
        }
      }

      try
      {
        // On Haswell the four lists go by ref to a regulator built on the Haswell clock manager
        // before any value is applied, so what is applied below is whatever the lists hold after
        // AnalyzeConfig.
        if (m_intelCpuMgr.DieCodeName == IntelCodeName.Haswell)
        {
          IntelIccHaswell intelIcc = m_iccMgr as IntelIccHaswell;
          OverclockRegulatorIntelHaswell configRegulator = new OverclockRegulatorIntelHaswell(intelIcc);
          configRegulator.AnalyzeConfig(ref pVoltageConfigDatas, ref pCoreConfigDatas, ref pFrequencyConfigDatas, ref pGraphicConfigDatas);
        }

        // Apply order is voltage, cores, frequency, then graphics. An exception in one step
        // propagates and skips the rest, leaving earlier steps applied.
        this.UpdateVoltageData(ref pVoltageConfigDatas);

        this.UpdateCoresData(ref pCoreConfigDatas, out bDoReboot);
        // Reboot flags combine as a logical OR: once true, a later false can't clear it. E.g.
        // cores false and frequency true gives true.
        if (bRebootSystem == false)
        {
          bRebootSystem = bDoReboot;
        }

        this.UpdateFrequencyData(ref pFrequencyConfigDatas, out bDoReboot);
        if (bRebootSystem == false)
        {
          bRebootSystem = bDoReboot;
        }

        if (pGraphicConfigDatas.Count > 0)
        {
          this.UpdateGraphicRatioData(ref pGraphicConfigDatas);
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    public void SetSaving(int iMode, int threadcount)
    {
      try
      {
        // Mode and thread count go unchanged to the ratio manager, so the accepted values are
        // whatever SetSavingMode accepts.
        m_cpuRatioMgr.SetSavingMode(iMode, threadcount);
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Only the profile 1 file is checked as the sign that profiles exist. If it is missing, all
    /// five profiles are generated from current hardware and nothing is applied, so bRebootSystem
    /// stays false. Otherwise the profile index recorded in the registry is applied.
    /// </summary>
    public void SetDataFromProfile(out bool bRebootSystem)
    {
      int profileIndex = 0;
      string xmlFilePath = string.Empty;
      string xmlFileName = string.Empty;

      try
      {
        bRebootSystem = false;

        RetrieveProfileFilePath(VAL_IDX_OC_START_PROFILE, out xmlFilePath);
        OverclockProfileDataFile dataFileMgr = new OverclockProfileDataFile(xmlFilePath);
        if (dataFileMgr.Exists == false)
        {
          GenerateNewOverclockProfiles();
        }
        else
        {
          XmlProfileIndexRegistry xmlMgr = new XmlProfileIndexRegistry();
          xmlMgr.GetProfileIndexForOverclock(out profileIndex, out xmlFileName);
          SetOverclockFromProfile(profileIndex, out bRebootSystem);
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// The 1..5 range check and the missing-file handling happen in SetOverclockFromProfile.
    /// </summary>
    public void SetDataFromProfile(int profileIndex, out bool bRebootSystem)
    {
      try
      {
        SetOverclockFromProfile(profileIndex, out bRebootSystem);
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Changes memory voltage only on Haswell, and only when IsRequireIncreaseDdrVoltage says so.
    /// Empty lists make it return quietly; a wrong Type on either first element throws
    /// ArgumentException.
    /// </summary>
    public void AdjustMemoryVoltageTo16V(ref List<SaveTunningConfigData> pFrequencyConfigDatas, ref List<SaveTunningConfigData> pVoltageConfigDatas)
    {
      bool bRequireIncreaseDdrVoltage = false;

      if (pFrequencyConfigDatas.Count == 0)
      {
        return;
      }

      if (pVoltageConfigDatas.Count == 0)
      {
        return;
      }

      if (pFrequencyConfigDatas[0].Type != TunningConfigDataType.OC_Frequency)
      {
        throw new ArgumentException();
      }

      if (pVoltageConfigDatas[0].Type != TunningConfigDataType.OC_Voltage)
      {
        throw new ArgumentException();
      }

      bRequireIncreaseDdrVoltage = IsRequireIncreaseDdrVoltage(ref pFrequencyConfigDatas);
      if (bRequireIncreaseDdrVoltage == false)
      {
        return;
      }

      if (m_intelCpuMgr.DieCodeName == IntelCodeName.Haswell)
      {
        m_voltageMgr.AdjustMemoryVoltageTo16V(ref pVoltageConfigDatas);
      }
    }

    /// <summary>
    /// Never throws: any failure, or a recorded file that no longer exists, yields
    /// VAL_IDX_OC_UNKNOW_PROFILE (0). The file is located from the recorded name, not the index.
    /// Because Path.Combine returns its second argument when that is already rooted, both the bare
    /// names and the full paths that different writers record resolve correctly.
    /// </summary>
    public void GetCurrentProfileIndex(out int profileIndex)
    {
      XmlProfileIndexRegistry xmlMgr = new XmlProfileIndexRegistry();
      OverclockProfileDataFile dataFileMgr = new OverclockProfileDataFile();
      string xmlFileName = string.Empty;
      string xmlFilePath = string.Empty;
      string profileFolderPath = string.Empty;

      try
      {
        profileIndex = VAL_IDX_OC_UNKNOW_PROFILE;
        xmlMgr.GetProfileIndexForOverclock(out profileIndex, out xmlFileName);
        // RetrieveProfileDirectoryPath neither creates the folder nor checks any index, so this
        // lookup has no side effects on disk.
        this.RetrieveProfileDirectoryPath(out profileFolderPath);
        xmlFilePath = Path.Combine(profileFolderPath, xmlFileName);

        dataFileMgr.FilePath = xmlFilePath;
        if (dataFileMgr.Exists == false)
        {
          profileIndex = VAL_IDX_OC_UNKNOW_PROFILE;
        }
      }
      catch (Exception)
      {
        profileIndex = VAL_IDX_OC_UNKNOW_PROFILE;
      }
    }

    /// <summary>
    /// pProfileIndex is set from the registry before the profile is read, so the caller gets the
    /// index even when the read then throws.
    /// </summary>
    public void ReadDataFromProfile(ref List<TunningConfigData> pCoresDatas, ref List<TunningConfigData> pFrequencyDatas,
                                    ref List<TunningConfigData> pGraphicDatas, ref List<TunningConfigData> pVoltageDatas, out int pProfileIndex)
    {
      XmlProfileIndexRegistry xmlMgr = new XmlProfileIndexRegistry();
      int profileIndex = 0;
      string xmlFileName = null;

      pProfileIndex = 0;

      try
      {
        xmlMgr.GetProfileIndexForOverclock(out profileIndex, out xmlFileName);

        pProfileIndex = profileIndex;

        this.ReadDataFromProfile(profileIndex, ref pCoresDatas, ref pFrequencyDatas, ref pGraphicDatas, ref pVoltageDatas);
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// An index outside 1..5 throws IndexOutOfRangeException from RetrieveProfileFilePath; a
    /// missing file throws FileNotFoundException from the string overload.
    /// </summary>
    public void ReadDataFromProfile(int profileIndex, ref List<TunningConfigData> pCoresDatas, ref List<TunningConfigData> pFrequencyDatas,
                                    ref List<TunningConfigData> pGraphicDatas, ref List<TunningConfigData> pVoltageDatas)
    {
      string xmlFilePath = string.Empty;

      try
      {
        this.RetrieveProfileFilePath(profileIndex, out xmlFilePath);
        this.ReadDataFromProfile(xmlFilePath, ref pCoresDatas, ref pFrequencyDatas, ref pGraphicDatas, ref pVoltageDatas);
      }
      catch (Exception)
      {
        throw;
      }
    }

    public void ReadDataFromProfile(string xmlFilePath, ref List<TunningConfigData> pCoresDatas, ref List<TunningConfigData> pFrequencyDatas,
                                    ref List<TunningConfigData> pGraphicDatas, ref List<TunningConfigData> pVoltageDatas)
    {
      try
      {
        // Passes false for bUpdateCurrentValue to the converter.
        this.ReadDataFromProfile(xmlFilePath, ref pCoresDatas, ref pFrequencyDatas, ref pGraphicDatas, ref pVoltageDatas, false);
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Fills each list with live hardware values first, then lets the converter overlay the
    /// profile's values onto those entries, passing bUpdateCurrentValue through. An empty path or a
    /// missing file throws before the caller's lists are touched; any later failure leaves them
    /// partly filled and rethrows.
    /// </summary>
    public void ReadDataFromProfile(string xmlFilePath, ref List<TunningConfigData> pCoresDatas, ref List<TunningConfigData> pFrequencyDatas,
                                    ref List<TunningConfigData> pGraphicDatas, ref List<TunningConfigData> pVoltageDatas, bool bUpdateCurrentValue)
    {
      OverclockProfileDataFile dataFileMgr = new OverclockProfileDataFile();
      List<OverclockProfileData> pCoreProfileData;
      List<OverclockProfileData> pFrequencyProfileData;
      List<OverclockProfileData> pGraphicProfileData;
      List<OverclockProfileData> pVoltageProfileData;

      if (xmlFilePath.Length == 0)
      {
        throw new ArgumentException();
      }

      dataFileMgr.FilePath = xmlFilePath;
      if (dataFileMgr.Exists == false)
      {
        throw new FileNotFoundException();
      }

      // Lists are emptied here; the Retrieve* calls below also clear them before filling.
      if (pCoresDatas.Count > 0)
      {
        pCoresDatas.Clear();
      }

      if (pFrequencyDatas.Count > 0)
      {
        pFrequencyDatas.Clear();
      }

      if (pGraphicDatas.Count > 0)
      {
        pGraphicDatas.Clear();
      }

      if (pVoltageDatas.Count > 0)
      {
        pVoltageDatas.Clear();
      }

      try
      {
        pCoreProfileData = new List<OverclockProfileData>();
        pFrequencyProfileData = new List<OverclockProfileData>();
        pGraphicProfileData = new List<OverclockProfileData>();
        pVoltageProfileData = new List<OverclockProfileData>();

        // Profile data is read before the hardware reads, so a malformed file stops the method
        // before any live value is fetched.
        dataFileMgr.Read(ref pCoreProfileData, ref pFrequencyProfileData, ref pGraphicProfileData, ref pVoltageProfileData);

        this.RetrieveCpuRatioData(ref pCoresDatas);
        this.RetrieveFrequencyData(ref pFrequencyDatas);
        this.RetrieveGraphicData(ref pGraphicDatas);
        this.RetrieveVoltageData(ref pVoltageDatas);

        TunningConfigDataConverter dataConverter = new TunningConfigDataConverter();
        dataConverter.ToConfigData(ref pCoreProfileData, ref pCoresDatas, bUpdateCurrentValue);
        dataConverter.ToConfigData(ref pFrequencyProfileData, ref pFrequencyDatas, bUpdateCurrentValue);
        dataConverter.ToConfigData(ref pGraphicProfileData, ref pGraphicDatas, bUpdateCurrentValue);
        dataConverter.ToConfigData(ref pVoltageProfileData, ref pVoltageDatas, bUpdateCurrentValue);
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Unlike the TunningConfigData overload, this reads only the profile's stored values with no
    /// live hardware merge. A bad path still throws, but any read or conversion error is swallowed,
    /// and the lists may then be empty or partly filled.
    /// </summary>
    public void ReadDataFromProfile(string xmlFilePath, ref List<SaveTunningConfigData> pCoresDatas, ref List<SaveTunningConfigData> pFrequencyDatas,
                                    ref List<SaveTunningConfigData> pGraphicDatas, ref List<SaveTunningConfigData> pVoltageDatas)
    {
      OverclockProfileDataFile dataFileMgr = new OverclockProfileDataFile();
      List<OverclockProfileData> pCoreProfileData;
      List<OverclockProfileData> pFrequencyProfileData;
      List<OverclockProfileData> pGraphicProfileData;
      List<OverclockProfileData> pVoltageProfileData;

      if (xmlFilePath.Length == 0)
      {
        throw new ArgumentException();
      }

      dataFileMgr.FilePath = xmlFilePath;
      if (dataFileMgr.Exists == false)
      {
        throw new FileNotFoundException();
      }

      if (pCoresDatas.Count > 0)
      {
        pCoresDatas.Clear();
      }

      if (pFrequencyDatas.Count > 0)
      {
        pFrequencyDatas.Clear();
      }

      if (pGraphicDatas.Count > 0)
      {
        pGraphicDatas.Clear();
      }

      if (pVoltageDatas.Count > 0)
      {
        pVoltageDatas.Clear();
      }

      try
      {
        pCoreProfileData = new List<OverclockProfileData>();
        pFrequencyProfileData = new List<OverclockProfileData>();
        pGraphicProfileData = new List<OverclockProfileData>();
        pVoltageProfileData = new List<OverclockProfileData>();

        dataFileMgr.Read(ref pCoreProfileData, ref pFrequencyProfileData, ref pGraphicProfileData, ref pVoltageProfileData);

        TunningConfigDataConverter dataConverter = new TunningConfigDataConverter();
        dataConverter.ToSaveTunningConfigData(ref pCoreProfileData, ref pCoresDatas);
        dataConverter.ToSaveTunningConfigData(ref pFrequencyProfileData, ref pFrequencyDatas);
        dataConverter.ToSaveTunningConfigData(ref pGraphicProfileData, ref pGraphicDatas);
        dataConverter.ToSaveTunningConfigData(ref pVoltageProfileData, ref pVoltageDatas);
      }
      catch (Exception)
      {
        //Ignore it
      }

    }

    /// <summary>
    /// Writes the file, then records the index and the full path in the registry as the current
    /// profile. The registry is updated only if the write succeeds.
    /// </summary>
    public void WriteDataToProfile(int profileIndex, ref List<SaveTunningConfigData> coresDatas, ref List<SaveTunningConfigData> frequencyDatas,
                                   ref List<SaveTunningConfigData> graphicDatas, ref List<SaveTunningConfigData> voltageDatas)
    {
      string newXmlFilePath = String.Empty;
      XmlProfileIndexRegistry xmlMgr = new XmlProfileIndexRegistry();

      try
      {
        this.WriteDataToProfile(profileIndex, ref coresDatas, ref frequencyDatas, ref graphicDatas, ref voltageDatas, out newXmlFilePath);

        xmlMgr.SetProfileIndexForOverclock(profileIndex, newXmlFilePath);
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Converts all four lists first and derives the path from the index, so an index outside 1..5
    /// throws only after conversion has run.
    /// </summary>
    public void WriteDataToProfile(int profileIndex, ref List<SaveTunningConfigData> coresDatas, ref List<SaveTunningConfigData> frequencyDatas,
                                   ref List<SaveTunningConfigData> graphicDatas, ref List<SaveTunningConfigData> voltageDatas, out string pNewXmlFilePath)
    {
      OverclockProfileDataFile dataFileMgr;
      string xmlFilePath = String.Empty;
      TunningConfigDataConverter dataConverter = new TunningConfigDataConverter();
      List<OverclockProfileData> pCoreProfileData = new List<OverclockProfileData>();
      List<OverclockProfileData> pFrequencyProfileData = new List<OverclockProfileData>();
      List<OverclockProfileData> pGraphicProfileData = new List<OverclockProfileData>();
      List<OverclockProfileData> pVoltageProfileData = new List<OverclockProfileData>();

      try
      {
        dataConverter.ToProfileData(ref coresDatas, ref pCoreProfileData);
        dataConverter.ToProfileData(ref frequencyDatas, ref pFrequencyProfileData);
        dataConverter.ToProfileData(ref graphicDatas, ref pGraphicProfileData);
        dataConverter.ToProfileData(ref voltageDatas, ref pVoltageProfileData);

        this.RetrieveProfileFilePath(profileIndex, out xmlFilePath);

        dataFileMgr = new OverclockProfileDataFile(xmlFilePath);
        dataFileMgr.Write(profileIndex, ref pCoreProfileData, ref pFrequencyProfileData, ref pGraphicProfileData, ref pVoltageProfileData);
        pNewXmlFilePath = xmlFilePath;
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Writes to the caller's path with no index range check and no registry update; profileIndex
    /// is only stored in the file.
    /// </summary>
    public void WriteDataToProfile(int profileIndex, ref List<SaveTunningConfigData> coresDatas, ref List<SaveTunningConfigData> frequencyDatas,
                                   ref List<SaveTunningConfigData> graphicDatas, ref List<SaveTunningConfigData> voltageDatas, string newXmlFilePath)
    {
      OverclockProfileDataFile dataFileMgr;
      string xmlFilePath = String.Empty;
      TunningConfigDataConverter dataConverter = new TunningConfigDataConverter();
      List<OverclockProfileData> pCoreProfileData = new List<OverclockProfileData>();
      List<OverclockProfileData> pFrequencyProfileData = new List<OverclockProfileData>();
      List<OverclockProfileData> pGraphicProfileData = new List<OverclockProfileData>();
      List<OverclockProfileData> pVoltageProfileData = new List<OverclockProfileData>();
      RegistryKeyHandle rKeyHandle = new RegistryKeyHandle();

      try
      {
        dataConverter.ToProfileData(ref coresDatas, ref pCoreProfileData);
        dataConverter.ToProfileData(ref frequencyDatas, ref pFrequencyProfileData);
        dataConverter.ToProfileData(ref graphicDatas, ref pGraphicProfileData);
        dataConverter.ToProfileData(ref voltageDatas, ref pVoltageProfileData);
        xmlFilePath = newXmlFilePath;
        dataFileMgr = new OverclockProfileDataFile(xmlFilePath);
        dataFileMgr.Write(profileIndex, ref pCoreProfileData, ref pFrequencyProfileData, ref pGraphicProfileData, ref pVoltageProfileData);
      }
      catch (Exception)
      {
        throw;
      }
    }

    public void ExamineProfiles()
    {
      try
      {
        // Regenerates any of the five profiles whose file is missing or fails to read.
        this.InspectOverclockProfiles();
      }
      catch (Exception)
      {
        throw;
      }
    }

    public void DeleteProfiles()
    {
      try
      {
        this.RemoveOverclockProfiles();
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Deletes all five files, regenerates them from current hardware, then rewrites the registry
    /// snapshot. The snapshot step runs only if both file steps succeed; without an Intel manager
    /// it throws NotSupportedException.
    /// </summary>
    public void RecreateProfiles()
    {
      try
      {
        this.RemoveOverclockProfiles();
        this.InspectOverclockProfiles();
        if (m_intelCpuMgr != null)
        {
          this.CreateIntelKeyComponentInfo();
        }
        else
        {
          throw new NotSupportedException();
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    public void CreateNewProfile(int profileIndex)
    {
      try
      {
        // Overwrites the given index with current hardware values and, through
        // GenerateNewOverclockProfile, also marks profile 1 as current.
        this.GenerateNewOverclockProfile(profileIndex);
      }
      catch (Exception)
      {
        throw;
      }
    }

    public void RenewProfile(int profileIndex)
    {
      try
      {
        // Keeps the profile's non-editable values and refreshes editable ones from hardware; see
        // RefreshOverclockProfile.
        this.RefreshOverclockProfile(profileIndex);
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Returns false at once when there is no clock manager (IvyBridgeE, SandyBridgeE, non-Intel).
    /// The quick-boost fallback below is reached only when a clock manager exists.
    /// </summary>
    public bool IsRequireIncreaseDdrVoltage(ref List<SaveTunningConfigData> pFrequencyConfigDatas)
    {
      bool bRequireIncreaseDdrVoltage = false;
      float fltMemClock = 0;

      if (m_iccMgr == null)
      {
        /* Not support */
        return false;
      }

      if (m_intelCpuMgr.DieCodeName == IntelCodeName.Haswell)
      {
        foreach (SaveTunningConfigData config in pFrequencyConfigDatas)
        {
          if (config.ApplicationId == APPID_CPU_BCLK)
          {
            // Only the first BCLK entry is used. Its stored integer is scaled down by
            // 10^Precision: e.g. CurrentValue 12500 with Precision 2 gives 125.0, which the clock
            // manager judges.
            fltMemClock = (float)(config.CurrentValue / Math.Pow(10, m_iccclkRanges.Precision));
            bRequireIncreaseDdrVoltage = m_iccMgr.IsRequireIncreaseDdrVoltage(fltMemClock);
            break;
          }
        }
      }

      if (bRequireIncreaseDdrVoltage == false)
      {
        uint memQBStatus = 0;
        var memQBLevel = QUICK_BOOST_LEVEL.Unknow;
        var rKeyHandle = new RegistryKeyHandle();

        rKeyHandle.ReadDwordValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_QB_CURRENT_LEVEL, out memQBStatus);
        // The raw DWORD is cast to the enum; a value matching none of One, Two or Three (including
        // 0 or an absent value left at 0) leaves the result false.
        memQBLevel = (QUICK_BOOST_LEVEL)(int)memQBStatus;
        if (memQBLevel == QUICK_BOOST_LEVEL.One ||
            memQBLevel == QUICK_BOOST_LEVEL.Two ||
            memQBLevel == QUICK_BOOST_LEVEL.Three)
        {
          bRequireIncreaseDdrVoltage = true;
        }
      }

      return bRequireIncreaseDdrVoltage;
    }

    /// <summary>
    /// Compares live hardware with the snapshot in three stages and returns true at the first
    /// mismatch: processor signature, flex ratio, then up to four default turbo ratios. Any
    /// exception is swallowed and the value reached so far is returned, e.g. false if the first
    /// registry read throws. Without an Intel manager it always returns false.
    /// </summary>
    public bool IsProcessorDifferent()
    {
      bool bDifferent = false;
      RegistryKeyHandle rKeyHandle = new RegistryKeyHandle();
      uint eaxVal = 0;
      uint flexRatioRegVal = 0;
      uint flexRatioActualVal = 0;
      uint ratioRegVal = 0;
      string ratioRegName = String.Empty;

      try
      {
        if (m_intelCpuMgr != null)
        {
          rKeyHandle.ReadDwordValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_CPU_SIGNATURE_NAME, out eaxVal);
          bDifferent = (m_intelCpuMgr.ProcessorSignature == eaxVal) ? false : true;
          if (bDifferent == true)
          {
            return bDifferent;
          }

          // Requires m_cpuRatioMgr to be an IntelCpuRatio; an InvalidCastException lands in the
          // catch below and the method returns false.
          IntelCpuRatio refMgr = (IntelCpuRatio)m_cpuRatioMgr;
          rKeyHandle.ReadDwordValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_CPU_FLEXRATIO_NAME, out flexRatioRegVal);
          bDifferent = (refMgr.FlexRatio == flexRatioRegVal) ? false : true;
          if (bDifferent == true)
          {
            return bDifferent;
          }

          EasySetupTable easySetupMgr = new EasySetupTable();
          List<TunningConfigData> pRatioDatas = new List<TunningConfigData>();
          // A fresh EasySetupTable is read here instead of m_easySetupMgr, so the defaults come
          // straight from the table at call time.
          easySetupMgr.GetData(EASY_SETUP_CONTROL_TYPE.TurboRatio, ref pRatioDatas);

          // List index 0..3 selects the 1C..4C names; at index 4 the name is empty and the loop
          // stops. E.g. six ratio entries: four are compared, two are ignored.
          for (var i = 0; i < pRatioDatas.Count; i++)
          {
            switch (i)
            {
              case 0:
                ratioRegName = REG_CPU_RATIO1C_NAME;
                break;
              case 1:
                ratioRegName = REG_CPU_RATIO2C_NAME;
                break;
              case 2:
                ratioRegName = REG_CPU_RATIO3C_NAME;
                break;
              case 3:
                ratioRegName = REG_CPU_RATIO4C_NAME;
                break;
              default:
                ratioRegName = String.Empty;
                break;
            }

            if (ratioRegName.Length == 0)
            {
              break;
            }

            flexRatioActualVal = pRatioDatas[i].DefaultValue;
            rKeyHandle.ReadDwordValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, ratioRegName, out ratioRegVal);
            bDifferent = (flexRatioActualVal == ratioRegVal) ? false : true;
            if (bDifferent == true)
            {
              break;
            }
          }
        }
      }
      catch (Exception)
      {
        //ignore it
      }

      return bDifferent;
    }

    /// <summary>
    /// True when either the BIOS version (exact, case-sensitive ==) or the model (case-insensitive
    /// String.Compare) differs from the snapshot. A failed read is swallowed and gives false.
    /// </summary>
    public bool IsBiosVersionAndModelDifferent()
    {
      bool bDifferent = false;
      bool bBiosVerDiff = false;
      bool bModelNameDiff = false;
      RegistryKeyHandle rKeyHandle = new RegistryKeyHandle();
      Motherboard inMB = new Motherboard();
      string regBiosVersion = string.Empty;
      string regModelName = string.Empty;

      try
      {
        rKeyHandle.ReadStringValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_MB_VERSION_NAME, out regBiosVersion);
        bBiosVerDiff = (inMB.BiosVersion == regBiosVersion) ? false : true;

        rKeyHandle.ReadStringValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_MB_MODEL_NAME, out regModelName);
        bModelNameDiff = (String.Compare(inMB.Model, regModelName, true) == 0) ? false : true;

        if (bBiosVerDiff == true || bModelNameDiff == true)
        {
          bDifferent = true;
        }
      }
      catch (Exception)
      {
        //ignore it
      }

      return bDifferent;
    }

    /// <summary>
    /// Same BIOS check as IsBiosVersionAndModelDifferent on its own, with an exact case-sensitive
    /// comparison; errors give false.
    /// </summary>
    public bool IsBiosDifferent()
    {
      bool bDifferent = false;
      RegistryKeyHandle rKeyHandle = new RegistryKeyHandle();
      Motherboard inMB = new Motherboard();
      string regBiosVersion = string.Empty;

      try
      {
        rKeyHandle.ReadStringValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_MB_VERSION_NAME, out regBiosVersion);
        bDifferent = (inMB.BiosVersion == regBiosVersion) ? false : true;
      }
      catch (Exception)
      {
        //ignore it
      }

      return bDifferent;
    }

    /// <summary>
    /// Model compared case-insensitively, so "ABC" and "abc" match; errors give false.
    /// </summary>
    public bool IsModelDifferent()
    {
      bool bDifferent = false;
      RegistryKeyHandle rKeyHandle = new RegistryKeyHandle();
      Motherboard inMB = new Motherboard();
      string regModelName = string.Empty;

      try
      {
        rKeyHandle.ReadStringValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_MB_MODEL_NAME, out regModelName);
        bDifferent = (String.Compare(inMB.Model, regModelName, true) == 0) ? false : true;
      }
      catch (Exception)
      {
        //ignore it
      }

      return bDifferent;
    }

    /// <summary>
    /// Live id is "0x" plus the DeviceVendorID as eight lowercase hex digits, e.g. 0x1234ABCD
    /// becomes "0x1234abcd", compared case-sensitively with the stored string. With no onboard
    /// graphics manager the live id stays empty, and a stored "0x00000000" is then counted as
    /// unchanged.
    /// </summary>
    public bool IsOnBoardVGADifferent()
    {
      bool bDifferent = false;
      RegistryKeyHandle rKeyHandle = new RegistryKeyHandle();
      String strOnBoardDeviceId = String.Empty;
      String regOnBoardDeviceId = String.Empty;

      try
      {
        rKeyHandle.ReadStringValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_ONBOARD_VGA_ID, out regOnBoardDeviceId);
        if (m_gpuMgr != null)
        {
          var inID = new StringBuilder("0x");
          inID.Append(Convert.ToString(m_gpuMgr.DeviceVendorID, 16).PadLeft(8, '0'));
          strOnBoardDeviceId = inID.ToString();
        }

        if (strOnBoardDeviceId == string.Empty && regOnBoardDeviceId == "0x00000000")
        {
          bDifferent = false;
        }
        else
        {
          bDifferent = (strOnBoardDeviceId == regOnBoardDeviceId) ? false : true;
        }
      }
      catch (Exception)
      {
        //ignore it
      }

      return bDifferent;
    }

    /// <summary>
    /// Formats the discrete card id the same way as IsOnBoardVGADifferent but has no special case:
    /// with no card manager the empty live id is compared directly with the stored string. Errors
    /// give false.
    /// </summary>
    public bool IsVGADifferent()
    {
      bool bDifferent = false;
      RegistryKeyHandle rKeyHandle = new RegistryKeyHandle();
      String strDiscreteDeviceId = String.Empty;
      String regDiscreteDeviceId = String.Empty;

      try
      {
        rKeyHandle.ReadStringValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_VGA_DEVICEID, out regDiscreteDeviceId);
        if (m_vgaCardMgr != null)
        {
          var inID = new StringBuilder("0x");
          inID.Append(Convert.ToString(m_vgaCardMgr.DeviceVendorID, 16).PadLeft(8, '0'));
          strDiscreteDeviceId = inID.ToString();
        }
        bDifferent = (strDiscreteDeviceId == regDiscreteDeviceId) ? false : true;
      }
      catch (Exception)
      {
        //ignore it
      }

      return bDifferent;
    }

    /// <summary>
    /// Returns the stored DWORD, or 0 if the read throws.
    /// </summary>
    public uint Get_AutoTuning_Status()
    {
      RegistryKeyHandle rKeyHandle = new RegistryKeyHandle();
      uint eAutoTuningStatus = 0;

      try
      {
        rKeyHandle.ReadDwordValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_AUTOTUNING_FLAG, out eAutoTuningStatus);
      }
      catch (Exception)
      {
        //ignore it
      }

      return eAutoTuningStatus;
    }

    /// <summary>
    /// Writes 0 to the auto-tuning flag; a failed write is ignored, so the caller can't tell
    /// whether the flag was cleared.
    /// </summary>
    public void Clear_AutoTuning_Status()
    {
      RegistryKeyHandle rKeyHandle = new RegistryKeyHandle();
      uint eAutoTuningStatus = 0;

      try
      {
        rKeyHandle.WriteDwordValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_AUTOTUNING_FLAG, eAutoTuningStatus);
      }
      catch (Exception)
      {
        //ignore it
      }
    }

    /// <summary>
    /// Visits profiles 1..5. A missing file, or one whose Read throws, is regenerated from current
    /// hardware, which overwrites it. The data read is discarded; reading only tests that the file
    /// parses. Each regeneration also records profile 1 as current.
    /// </summary>
    private void InspectOverclockProfiles()
    {
      string xmlFilePath = string.Empty;
      string xmlFileName = string.Empty;
      OverclockProfileDataFile dataFileMgr = new OverclockProfileDataFile();
      List<OverclockProfileData> pCoreProfileData;
      List<OverclockProfileData> pFrequencyProfileData;
      List<OverclockProfileData> pGraphicProfileData;
      List<OverclockProfileData> pVoltageProfileData;

      for (int i = VAL_IDX_OC_START_PROFILE; i <= VAL_MAX_OC_PROFILE; i++)
      {
        RetrieveProfileFilePath(i, out xmlFilePath);
        dataFileMgr.FilePath = xmlFilePath;

        if (dataFileMgr.Exists == false)
        {
          GenerateNewOverclockProfile(i);
        }
        else
        {
          try
          {
            pCoreProfileData = new List<OverclockProfileData>();
            pFrequencyProfileData = new List<OverclockProfileData>();
            pGraphicProfileData = new List<OverclockProfileData>();
            pVoltageProfileData = new List<OverclockProfileData>();

            dataFileMgr.Read(ref pCoreProfileData, ref pFrequencyProfileData, ref pGraphicProfileData, ref pVoltageProfileData);
          }
          catch (Exception)
          {
            GenerateNewOverclockProfile(i);
          }
        }
      }
    }

    /// <summary>
    /// Deletes whichever of the five files exist; the registry's current-profile entry is left as
    /// is, so GetCurrentProfileIndex then reports 0.
    /// </summary>
    private void RemoveOverclockProfiles()
    {
      string xmlFilePath = string.Empty;
      string xmlFileName = string.Empty;
      OverclockProfileDataFile dataFileMgr = new OverclockProfileDataFile();

      for (int i = VAL_IDX_OC_START_PROFILE; i <= VAL_MAX_OC_PROFILE; i++)
      {
        this.RetrieveProfileFilePath(i, out xmlFilePath);
        dataFileMgr.FilePath = xmlFilePath;
        if (dataFileMgr.Exists == true)
        {
          dataFileMgr.DeleteFile();
        }
      }
    }

    /// <summary>
    /// Generates profiles 1..5 in order; a failure stops the loop and leaves the later indexes as
    /// they were.
    /// </summary>
    private void GenerateNewOverclockProfiles()
    {
      try
      {
        for (int i = VAL_IDX_OC_START_PROFILE; i <= VAL_MAX_OC_PROFILE; i++)
        {
          this.GenerateNewOverclockProfile(i);
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Snapshots current hardware values into the given profile file. It then always records
    /// profile 1 ("ocProfile1.xml") as current, whatever the index: e.g. generating index 4 writes
    /// ocProfile4.xml and sets the current profile to 1.
    /// </summary>
    private void GenerateNewOverclockProfile(int profileIndex)
    {
      List<TunningConfigData> pCoresDatas = new List<TunningConfigData>();
      List<TunningConfigData> pFrequencyDatas = new List<TunningConfigData>();
      List<TunningConfigData> pGraphicDatas = new List<TunningConfigData>();
      List<TunningConfigData> pVoltageDatas = new List<TunningConfigData>();
      OverclockProfileDataFile dataFileMgr;
      string xmlFilePath = String.Empty;
      String xmlFileName = string.Empty;

      try
      {
        this.RetrieveCpuRatioData(ref pCoresDatas);
        this.RetrieveFrequencyData(ref pFrequencyDatas);
        this.RetrieveGraphicData(ref pGraphicDatas);
        this.RetrieveVoltageData(ref pVoltageDatas);

        TunningConfigDataConverter dataConverter = new TunningConfigDataConverter();
        List<OverclockProfileData> pCoreProfileData = new List<OverclockProfileData>();
        List<OverclockProfileData> pFrequencyProfileData = new List<OverclockProfileData>();
        List<OverclockProfileData> pGraphicProfileData = new List<OverclockProfileData>();
        List<OverclockProfileData> pVoltageProfileData = new List<OverclockProfileData>();

        dataConverter.ToProfileData(ref pCoresDatas, ref pCoreProfileData);
        dataConverter.ToProfileData(ref pFrequencyDatas, ref pFrequencyProfileData);
        dataConverter.ToProfileData(ref pGraphicDatas, ref pGraphicProfileData);
        dataConverter.ToProfileData(ref pVoltageDatas, ref pVoltageProfileData);

        dataFileMgr = new OverclockProfileDataFile();
        this.RetrieveProfileFilePath(profileIndex, out xmlFilePath);

        dataFileMgr.FilePath = xmlFilePath;
        dataFileMgr.Write(profileIndex, ref pCoreProfileData, ref pFrequencyProfileData, ref pGraphicProfileData, ref pVoltageProfileData);
        
        XmlProfileIndexRegistry xmlMgr = new XmlProfileIndexRegistry();
        xmlFileName = string.Format("{0}{1}.{2}", STR_OC_PROFILE_PREFIX_NAME, VAL_IDX_OC_START_PROFILE, STR_OC_PROFILE_EXTENSION_NAME);
        xmlMgr.SetProfileIndexForOverclock(VAL_IDX_OC_START_PROFILE, xmlFileName);
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Reads the profile merged with hardware, then for each editable entry copies the live
    /// CurrentValue and ActiveValue from the first active entry with the same ApplicationId.
    /// Non-editable entries and entries with no live match keep their profile values. The result is
    /// written back and recorded as the current profile.
    /// </summary>
    public void RefreshOverclockProfile(int profileIndex)
    {
      List<TunningConfigData> pCoresDatas_p = new List<TunningConfigData>();
      List<TunningConfigData> pFrequencyDatas_p = new List<TunningConfigData>();
      List<TunningConfigData> pGraphicDatas_p = new List<TunningConfigData>();
      List<TunningConfigData> pVoltageDatas_p = new List<TunningConfigData>();
      List<TunningConfigData> pCoresDatas_a = new List<TunningConfigData>();
      List<TunningConfigData> pFrequencyDatas_a = new List<TunningConfigData>();
      List<TunningConfigData> pGraphicDatas_a = new List<TunningConfigData>();
      List<TunningConfigData> pVoltageDatas_a = new List<TunningConfigData>();
      List<SaveTunningConfigData> pCoresDatas_s = new List<SaveTunningConfigData>();
      List<SaveTunningConfigData> pFrequencyDatas_s = new List<SaveTunningConfigData>();
      List<SaveTunningConfigData> pGraphicDatas_s = new List<SaveTunningConfigData>();
      List<SaveTunningConfigData> pVoltageDatas_s = new List<SaveTunningConfigData>();
      TunningConfigDataConverter dataConverter = new TunningConfigDataConverter();

      try
      {
        // Throws FileNotFoundException if the profile file is missing, so nothing is rewritten in
        // that case.
        this.ReadDataFromProfile(profileIndex, ref pCoresDatas_p, ref pFrequencyDatas_p, ref pGraphicDatas_p, ref pVoltageDatas_p);

        this.RetrieveCpuRatioData(ref pCoresDatas_a);
        this.RetrieveFrequencyData(ref pFrequencyDatas_a);
        this.RetrieveGraphicData(ref pGraphicDatas_a);
        this.RetrieveVoltageData(ref pVoltageDatas_a);

        foreach (TunningConfigData profileData in pCoresDatas_p)
        {
          if (profileData.IsEditable == true)
          {
            foreach (TunningConfigData activeData in pCoresDatas_a)
            {
              if (profileData.ApplicationId == activeData.ApplicationId)
              {
                profileData.CurrentValue = activeData.CurrentValue;
                profileData.ActiveValue = activeData.ActiveValue;
                break;
              }
            }
          }
        }

        foreach (TunningConfigData profileData in pFrequencyDatas_p)
        {
          if (profileData.IsEditable == true)
          {
            foreach (TunningConfigData activeData in pFrequencyDatas_a)
            {
              if (profileData.ApplicationId == activeData.ApplicationId)
              {
                profileData.CurrentValue = activeData.CurrentValue;
                profileData.ActiveValue = activeData.ActiveValue;
                break;
              }
            }
          }
        }

        foreach (TunningConfigData profileData in pGraphicDatas_p)
        {
          if (profileData.IsEditable == true)
          {
            foreach (TunningConfigData activeData in pGraphicDatas_a)
            {
              if (profileData.ApplicationId == activeData.ApplicationId)
              {
                profileData.CurrentValue = activeData.CurrentValue;
                profileData.ActiveValue = activeData.ActiveValue;
                break;
              }
            }
          }
        }

        foreach (TunningConfigData profileData in pVoltageDatas_p)
        {
          if (profileData.IsEditable == true)
          {
            foreach (TunningConfigData activeData in pVoltageDatas_a)
            {
              if (profileData.ApplicationId == activeData.ApplicationId)
              {
                profileData.CurrentValue = activeData.CurrentValue;
                profileData.ActiveValue = activeData.ActiveValue;
                break;
              }
            }
          }
        }

        // Converted to SaveTunningConfigData because the registry-updating WriteDataToProfile
        // overload takes that type.
        dataConverter.ToSaveTunningConfigData(ref pCoresDatas_p, ref pCoresDatas_s);
        dataConverter.ToSaveTunningConfigData(ref pFrequencyDatas_p, ref pFrequencyDatas_s);
        dataConverter.ToSaveTunningConfigData(ref pGraphicDatas_p, ref pGraphicDatas_s);
        dataConverter.ToSaveTunningConfigData(ref pVoltageDatas_p, ref pVoltageDatas_s);
        this.WriteDataToProfile(profileIndex, ref pCoresDatas_s, ref pFrequencyDatas_s, ref pGraphicDatas_s, ref pVoltageDatas_s);
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// A missing file returns without any change. An unreadable file is rebuilt from current
    /// hardware and nothing is applied. Otherwise the stored values are applied in the order cores,
    /// frequency, graphics, voltage, which differs from the voltage-first order in the four-list
    /// SetData.
    /// </summary>
    private void SetOverclockFromProfile(int profileIndex, out bool bRebootSystem)
    {
      string xmlFilePath = string.Empty;
      string xmlFileName = string.Empty;
      OverclockProfileDataFile dataFileMgr;
      TunningConfigDataConverter dataConverter = new TunningConfigDataConverter();
      List<OverclockProfileData> pCoreProfileData = new List<OverclockProfileData>();
      List<OverclockProfileData> pFrequencyProfileData = new List<OverclockProfileData>();
      List<OverclockProfileData> pGraphicProfileData = new List<OverclockProfileData>();
      List<OverclockProfileData> pVoltageProfileData = new List<OverclockProfileData>();
      List<TunningConfigData> pCoresDatas = new List<TunningConfigData>();
      List<TunningConfigData> pFrequencyDatas = new List<TunningConfigData>();
      List<TunningConfigData> pGraphicDatas = new List<TunningConfigData>();
      List<TunningConfigData> pVoltageDatas = new List<TunningConfigData>();
      List<SaveTunningConfigData> pCoresDatas_s = new List<SaveTunningConfigData>();
      List<SaveTunningConfigData> pFrequencyDatas_s = new List<SaveTunningConfigData>();
      List<SaveTunningConfigData> pGraphicDatas_s = new List<SaveTunningConfigData>();
      List<SaveTunningConfigData> pVoltageDatas_s = new List<SaveTunningConfigData>();
      bool bDoReboot = false;
      bRebootSystem = false;

      // Checked before any file access, so an out-of-range index throws even when the catch below
      // would otherwise rebuild the file.
      if ((profileIndex < VAL_IDX_OC_START_PROFILE) ||
          (profileIndex > VAL_MAX_OC_PROFILE))
      {
        throw new IndexOutOfRangeException();
      }

      dataFileMgr = new OverclockProfileDataFile();

      try
      {
        RetrieveProfileFilePath(profileIndex, out xmlFilePath);
        dataFileMgr.FilePath = xmlFilePath;
        if (dataFileMgr.Exists == false)
        {
          return;
        }
        dataFileMgr.Read(ref pCoreProfileData, ref pFrequencyProfileData, ref pGraphicProfileData, ref pVoltageProfileData);

        dataConverter.ToSaveTunningConfigData(ref pCoreProfileData, ref pCoresDatas_s);
        dataConverter.ToSaveTunningConfigData(ref pFrequencyProfileData, ref pFrequencyDatas_s);
        dataConverter.ToSaveTunningConfigData(ref pGraphicProfileData, ref pGraphicDatas_s);
        dataConverter.ToSaveTunningConfigData(ref pVoltageProfileData, ref pVoltageDatas_s);
      }
      catch (Exception)
      {
        // Recovery path: the profile is rewritten from live values and the method returns with
        // bRebootSystem false. Exceptions raised here are not caught and reach the caller.
        this.RetrieveCpuRatioData(ref pCoresDatas);
        this.RetrieveFrequencyData(ref pFrequencyDatas);
        this.RetrieveGraphicData(ref pGraphicDatas);
        this.RetrieveVoltageData(ref pVoltageDatas);

        dataConverter.ToProfileData(ref pCoresDatas, ref pCoreProfileData);
        dataConverter.ToProfileData(ref pFrequencyDatas, ref pFrequencyProfileData);
        dataConverter.ToProfileData(ref pGraphicDatas, ref pGraphicProfileData);
        dataConverter.ToProfileData(ref pVoltageDatas, ref pVoltageProfileData);

        // FilePath is still empty only when the failure came before it was assigned, so the path
        // is derived again in that case.
        if (dataFileMgr.FilePath.Length == 0)
        {
          RetrieveProfileFilePath(profileIndex, out xmlFilePath);
          dataFileMgr.FilePath = xmlFilePath;
        }
        dataFileMgr.Write(profileIndex, ref pCoreProfileData, ref pFrequencyProfileData, ref pGraphicProfileData, ref pVoltageProfileData);
        return;
      }

      // Errors while applying are swallowed. The reboot flag keeps whatever was set before the
      // failure, and the registry index is recorded only after all four apply steps succeed.
      try
      {
        this.UpdateCoresData(ref pCoresDatas_s, out bDoReboot);
        if (bRebootSystem == false)
        {
          bRebootSystem = bDoReboot;
        }

        this.UpdateFrequencyData(ref pFrequencyDatas_s, out bDoReboot);
        if (bRebootSystem == false)
        {
          bRebootSystem = bDoReboot;
        }

        this.UpdateGraphicRatioData(ref pGraphicDatas_s);

        this.UpdateVoltageData(ref pVoltageDatas_s);

        XmlProfileIndexRegistry xmlMgr = new XmlProfileIndexRegistry();
        // Records only the file name, e.g. "ocProfile2.xml"; GetCurrentProfileIndex joins it with
        // the Profile folder.
        xmlFileName = Path.GetFileName(xmlFilePath);
        xmlMgr.SetProfileIndexForOverclock(profileIndex, xmlFileName);
      }
      catch (Exception)
      {
        //ignore it;
      }
    }

    /// <summary>
    /// Writes the snapshot the Is*Different methods compare against: processor signature, flex
    /// ratio, BIOS version and model, up to four default turbo ratios, and the onboard and discrete
    /// graphics ids. Registry write errors are not caught here.
    /// </summary>
    private void CreateIntelKeyComponentInfo()
    {
      RegistryKeyHandle rKeyHandle = new RegistryKeyHandle();
      uint eaxVal = 0;

      if (m_intelCpuMgr != null)
      {
        eaxVal = m_intelCpuMgr.ProcessorSignature;
        rKeyHandle.WriteDwordValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_CPU_SIGNATURE_NAME, eaxVal);
      }

      if (m_cpuRatioMgr != null)
      {
        // Same cast as IsProcessorDifferent, but here a failed cast propagates to the caller, and
        // the values after it are not written.
        IntelCpuRatio refMgr = (IntelCpuRatio)m_cpuRatioMgr;
        eaxVal = refMgr.FlexRatio;
        rKeyHandle.WriteDwordValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_CPU_FLEXRATIO_NAME, eaxVal);
      }

      Motherboard inMB = new Motherboard();
      rKeyHandle.WriteStringValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_MB_VERSION_NAME, inMB.BiosVersion);
      rKeyHandle.WriteStringValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_MB_MODEL_NAME, inMB.Model);

      uint ratioVal = 0;
      string ratioRegName = String.Empty;
      EasySetupTable easySetupMgr = new EasySetupTable();
      List<TunningConfigData> pRatioDatas = new List<TunningConfigData>();
      easySetupMgr.GetData(EASY_SETUP_CONTROL_TYPE.TurboRatio, ref pRatioDatas);

      // Uses the same index-to-name mapping as IsProcessorDifferent, so entries past the fourth
      // are never recorded.
      for (var i = 0; i < pRatioDatas.Count; i++)
      {
        switch (i)
        {
          case 0:
            ratioRegName = REG_CPU_RATIO1C_NAME;
            break;
          case 1:
            ratioRegName = REG_CPU_RATIO2C_NAME;
            break;
          case 2:
            ratioRegName = REG_CPU_RATIO3C_NAME;
            break;
          case 3:
            ratioRegName = REG_CPU_RATIO4C_NAME;
            break;
          default:
            ratioRegName = String.Empty;
            break;
        }

        if (ratioRegName.Length == 0)
        {
          break;
        }

        ratioVal = pRatioDatas[i].DefaultValue;
        rKeyHandle.WriteDwordValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, ratioRegName, ratioVal);
      }

      // Each graphics id is written only when its manager exists; otherwise the earlier stored
      // value is left in place.
      if (m_gpuMgr != null)
      {
        var onBoardDid = new StringBuilder("0x");
        onBoardDid.Append(Convert.ToString(m_gpuMgr.DeviceVendorID, 16).PadLeft(8, '0'));
        rKeyHandle.WriteStringValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_ONBOARD_VGA_ID, onBoardDid.ToString());
      }

      if (m_vgaCardMgr != null)
      {
        var onBoardDid = new StringBuilder("0x");
        onBoardDid.Append(Convert.ToString(m_vgaCardMgr.DeviceVendorID, 16).PadLeft(8, '0'));
        rKeyHandle.WriteStringValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_VGA_DEVICEID, onBoardDid.ToString());
      }
    }

    /// <summary>
    /// Builds "&lt;current directory&gt;\Profile\ocProfile&lt;n&gt;.xml" from
    /// Directory.GetCurrentDirectory(), so the result follows the process's working directory. As a
    /// side effect it creates the Profile folder when missing. An index outside 1..5 throws
    /// IndexOutOfRangeException before any disk access.
    /// </summary>
    private void RetrieveProfileFilePath(int profileIndex, out string pProfileFilePath)
    {
      string exeDir = string.Empty;
      string profileDir = string.Empty;
      string xmlFileName = string.Empty;

      pProfileFilePath = string.Empty;

      if ((profileIndex < VAL_IDX_OC_START_PROFILE) ||
          (profileIndex > VAL_MAX_OC_PROFILE))
      {
        throw new IndexOutOfRangeException();
      }

      exeDir = Directory.GetCurrentDirectory();
      profileDir = Path.Combine(exeDir, STR_PROFILE_FOLDER_NAME);
      if (Directory.Exists(profileDir) == false)
      {
        Directory.CreateDirectory(profileDir);
      }

      xmlFileName = string.Format("{0}{1}.{2}", STR_OC_PROFILE_PREFIX_NAME, profileIndex, STR_OC_PROFILE_EXTENSION_NAME);
      pProfileFilePath = Path.Combine(profileDir, xmlFileName);
    }

    /// <summary>
    /// Same folder as RetrieveProfileFilePath, without creating it and without an index.
    /// </summary>
    private void RetrieveProfileDirectoryPath(out string pProfilePath)
    {
      string exeDir = string.Empty;

      pProfilePath = string.Empty;

      exeDir = Directory.GetCurrentDirectory();
      pProfilePath = Path.Combine(exeDir, STR_PROFILE_FOLDER_NAME);
    }

    /// <summary>
    /// If any entry's id falls in 0x02..0x08, the whole list goes once to UpdateRatioData.
    /// Otherwise nothing is applied and no reboot is requested, even when the list holds a BCLK
    /// entry.
    /// </summary>
    private void UpdateCoresData(ref List<SaveTunningConfigData> pSaveTunningConfigDatas, out bool bRebootSystem)
    {
      bRebootSystem = false;

      foreach (SaveTunningConfigData config in pSaveTunningConfigDatas)
      {
        if ((config.ApplicationId >= APPID_CPU_RATIO) && (config.ApplicationId <= APPID_CPU_6C))
        {
          this.UpdateRatioData(ref pSaveTunningConfigDatas, out bRebootSystem);
          break;
        }
      }
    }

    /// <summary>
    /// Applies only the first BCLK entry and the first DDR ratio entry, each wrapped alone in its
    /// own one-element list. bRebootSystem is true if either step asks for a reboot.
    /// </summary>
    private void UpdateFrequencyData(ref List<SaveTunningConfigData> pSaveTunningConfigDatas, out bool bRebootSystem)
    {
      bool bDoReboot = false;
      List<SaveTunningConfigData> pCpuFrequencyConfig = new List<SaveTunningConfigData>();
      List<SaveTunningConfigData> pMemFrequencyConfig = new List<SaveTunningConfigData>();

      bRebootSystem = false;

      foreach (SaveTunningConfigData config in pSaveTunningConfigDatas)
      {
        if (config.ApplicationId == APPID_CPU_BCLK)
        {
          pCpuFrequencyConfig.Add(config);
          this.UpdateCpuFrequencyData(ref pCpuFrequencyConfig, out bDoReboot);
          break;
        }
      }
      if (bDoReboot == true)
      {
        bRebootSystem = true;
      }

      foreach (SaveTunningConfigData config in pSaveTunningConfigDatas)
      {
        if (config.ApplicationId == APPID_DDR_RATIO)
        {
          pMemFrequencyConfig.Add(config);
          this.UpdateMemoryRatioData(ref pMemFrequencyConfig, out bDoReboot);
          break;
        }
      }
      if (bDoReboot == true)
      {
        bRebootSystem = true;
      }
    }

    /// <summary>
    /// Returns the zero-based position of the first entry whose ApplicationId matches, or -1 when
    /// the list is empty or has no match. E.g. ids [1, 9, 2] searched for 9 give 1.
    /// </summary>
    private int SearchIndexOf(int applicationId, ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
    {
      int iIndex = 0;
      bool bFound = false;

      if (pSaveTunningConfigDatas.Count == 0)
      {
        iIndex = -1;
        return iIndex;
      }

      foreach (SaveTunningConfigData config in pSaveTunningConfigDatas)
      {
        if (config.ApplicationId != applicationId)
        {
          iIndex++;
          continue;
        }

        bFound = true;
        break;
      }
      if (bFound == false)
      {
        iIndex = -1;
      }

      return iIndex;
    }

    /// <summary>
    /// Produces at most two entries in this order: base clock, then memory ratio. Exceptions are
    /// swallowed, so a failure can leave only the base clock or an empty list, which
    /// GetProcessorBaseClock and GetMemoryRatio then report as NotSupportedException.
    /// </summary>
    private void RetrieveFrequencyData(ref List<TunningConfigData> pTunningConfigDatas)
    {
      TunningConfigData pBusSpeedData = null;
      TunningConfigData pMemRatioData = null;

      if (pTunningConfigDatas.Count > 0)
      {
        pTunningConfigDatas.Clear();
      }

      try
      {
        m_easySetupMgr.GetBaseClock(out pBusSpeedData);
        if (pBusSpeedData != null)
        {
          if (m_iccMgr != null)
          {
            float myfltBusSpeed = 0;
            float myactualBusSpeed = 0;
            IXTELIO_ICC_BASE_CLOCK_RANGES oClkRanges;

            m_iccMgr.GetCurrentBaseClock(out myfltBusSpeed, out oClkRanges);

            if (myfltBusSpeed > 0)
            {
              // The live speed is scaled by 100 and rounded by Convert.ToUInt32, e.g. 100.0 gives
              // 10000. A non-positive reading keeps the table's values, but editability still
              // follows IsClockDisabled.
              myactualBusSpeed = myfltBusSpeed * 100;
              pBusSpeedData.CurrentValue = System.Convert.ToUInt32(myactualBusSpeed);
              pBusSpeedData.ActiveValue = pBusSpeedData.CurrentValue;
            }

            pBusSpeedData.IsEditable = !m_iccMgr.IsClockDisabled;
          }

          pTunningConfigDatas.Add(pBusSpeedData);
        }

        m_easySetupMgr.GetMemoryRatio(out pMemRatioData);
        if (pMemRatioData != null)
        {
          pTunningConfigDatas.Add(pMemRatioData);
        }
          
      }
      catch (Exception)
      {
        //Ignore it;
      }
    }

    /// <summary>
    /// On Haswell the value is scaled down by 10^Precision (10000 with Precision 2 gives 100.0),
    /// and the clock manager decides on the reboot. On IvyBridgeE and SandyBridgeE the list goes to
    /// the easy-setup table and a reboot is always requested. On SandyBridge and IvyBridge the BCLK
    /// entry is ignored and no reboot is requested.
    /// </summary>
    private void UpdateCpuFrequencyData(ref List<SaveTunningConfigData> pSaveTunningConfigDatas, out bool bRebootSystem)
    {
      float myfltBusSpeed = 0;

      try
      {
        bRebootSystem = false;
        foreach (SaveTunningConfigData config in pSaveTunningConfigDatas)
        {
          if (config.ApplicationId == APPID_CPU_BCLK)
          {
            if (m_intelCpuMgr.DieCodeName == IntelCodeName.Haswell)
            {
              myfltBusSpeed = (float)(config.CurrentValue / Math.Pow(10, m_iccclkRanges.Precision));
              m_iccMgr.SetCurrentBaseClock(myfltBusSpeed, out bRebootSystem);
            }
            else if (m_intelCpuMgr.DieCodeName == IntelCodeName.IvyBridgeE || m_intelCpuMgr.DieCodeName == IntelCodeName.SandyBridgeE)
            {
              m_easySetupMgr.SetData(EASY_SETUP_CONTROL_TYPE.BCLK, ref pSaveTunningConfigDatas);
              bRebootSystem = true;
            }
            break;
          }
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// No-op with no reboot when the list is empty, its first entry isn't OC_Frequency, the table
    /// reports no memory ratio, or the requested value equals the table's current one. Any other
    /// case writes through the easy-setup table and requests a reboot. On an exception the flag is
    /// reset to false before rethrowing.
    /// </summary>
    private void UpdateMemoryRatioData(ref List<SaveTunningConfigData> pSaveTunningConfigDatas, out bool bRebootSystem)
    {
      TunningConfigData pMemRatioCfgData;
      SaveTunningConfigData pSaveMemCfgData;
      int iIndex = 0;

      bRebootSystem = false;

      if (pSaveTunningConfigDatas.Count == 0)
      {
        return;
      }

      if (pSaveTunningConfigDatas[0].Type != TunningConfigDataType.OC_Frequency)
      {
        return;
      }

      try
      {
        this.m_easySetupMgr.GetMemoryRatio(out pMemRatioCfgData);
        if (pMemRatioCfgData == null)
        {
          return;
        }

        iIndex = SearchIndexOf(pMemRatioCfgData.ApplicationId, ref pSaveTunningConfigDatas);

        pSaveMemCfgData = pSaveTunningConfigDatas[iIndex];

        if (pMemRatioCfgData.CurrentValue == pSaveMemCfgData.CurrentValue)
        {
          return;
        }

        this.m_easySetupMgr.SetData(EASY_SETUP_CONTROL_TYPE.Memory, ref pSaveTunningConfigDatas);
        bRebootSystem = true;
      }
      catch (Exception)
      {
        bRebootSystem = false;
        throw;
      }
    }

    /// <summary>
    /// Only the Intel path produces data; AMD and unknown vendors throw
    /// PlatformNotSupportedException, with "AMD" or "Unknown CPU Vendor" as the message.
    /// </summary>
    private void RetrieveCpuRatioData(ref List<TunningConfigData> pTunningConfigDatas)
    {
      if (pTunningConfigDatas.Count > 0)
      {
        pTunningConfigDatas.Clear();
      }

      try
      {
        if (m_intelCpuMgr != null)
        {
          this.m_cpuRatioMgr.GetRatio(ref pTunningConfigDatas);
        }
        else if (m_amdCpuMgr != null)
        {
          throw new PlatformNotSupportedException("AMD");
        }
        else
        {
          throw new PlatformNotSupportedException("Unknown CPU Vendor");
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// The ratio manager sets bRebootSystem on the Intel path; the other branches throw before it
    /// is assigned.
    /// </summary>
    private void UpdateRatioData(ref List<SaveTunningConfigData> pSaveTunningConfigDatas, out bool bRebootSystem)
    {
      try
      {
        if (m_intelCpuMgr != null)
        {
          this.m_cpuRatioMgr.SetRatio(ref pSaveTunningConfigDatas, out bRebootSystem);
        }
        else if (m_amdCpuMgr != null)
        {
          throw new PlatformNotSupportedException("AMD");
        }
        else
        {
          throw new PlatformNotSupportedException("Unknown CPU Vendor");
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Discrete card entries (GPU then memory frequency) come first when the card is supported,
    /// followed by the onboard entries from a fresh EasySetupTable. The first onboard GFX ratio
    /// entry then has its current, active and default values overwritten with the live multiplier
    /// times 50, e.g. 22 gives 1100.
    /// </summary>
    private void RetrieveGraphicData(ref List<TunningConfigData> pTunningConfigDatas)
    {
      EasySetupTable easySetupMgr;
      uint memGpuMultiplier = 0;
      IXTELIO_GPU_CLOCK_RANGES pClkRanges;

      if (pTunningConfigDatas.Count > 0)
      {
        pTunningConfigDatas.Clear();
      }

      try
      {
        if (this.m_vgaCardMgr.Supported == true)
        {
          this.m_vgaCardMgr.GetData(VGA_CONTROL_TYPE.GPUFrequency, ref pTunningConfigDatas);
          this.m_vgaCardMgr.GetData(VGA_CONTROL_TYPE.MemoryFrequency, ref pTunningConfigDatas);
        }

        if (this.m_gpuMgr != null)
        {
          if ((this.m_intelCpuMgr != null) && (this.m_gpuMgr.Supported == true))
          {
            easySetupMgr = new EasySetupTable();
            easySetupMgr.GetData(EASY_SETUP_CONTROL_TYPE.GFX, ref pTunningConfigDatas);

            m_gpuMgr.GetFrequency(out memGpuMultiplier, out pClkRanges);
            // A zero multiplier returns early, leaving the table's GFX values as they were.
            if (memGpuMultiplier == 0)
            {
              return;
            }

            foreach (TunningConfigData config in pTunningConfigDatas)
            {
              if ((config.Type == TunningConfigDataType.OC_Graphic) && (config.ApplicationId == APPID_GFX_RATIO))
              {
                config.CurrentValue = memGpuMultiplier * 50;
                config.ActiveValue = config.CurrentValue;
                config.DefaultValue = config.CurrentValue;
                break;
              }
            }
          }
          else if (this.m_amdCpuMgr != null)
          {
            throw new NotSupportedException();
          }
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// SandyBridge hands the whole list to the easy-setup table. IvyBridge applies the first GFX
    /// ratio entry, and Haswell applies every matching entry in turn, so the last one takes effect.
    /// The value is divided by 50 with integer division, e.g. 1120 gives 22. IvyBridgeE and
    /// SandyBridgeE change no onboard setting. The discrete card is then updated whenever it is
    /// supported.
    /// </summary>
    private void UpdateGraphicRatioData(ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
    {
      uint memGpuMultiplier = 0;

      try
      {
        if (this.m_intelCpuMgr != null)
        {
          if (m_intelCpuMgr.DieCodeName == IntelCodeName.SandyBridge)
          {
            this.m_easySetupMgr.SetData(EASY_SETUP_CONTROL_TYPE.GFX, ref pSaveTunningConfigDatas);
          }
          else if (m_intelCpuMgr.DieCodeName == IntelCodeName.IvyBridge)
          {
            // On IvyBridge the first entry with the GFX ratio ApplicationId is used.
            foreach (SaveTunningConfigData pSaveGpuCfgData in pSaveTunningConfigDatas)
            {
              if (pSaveGpuCfgData.ApplicationId == APPID_GFX_RATIO)
              {
                memGpuMultiplier = pSaveGpuCfgData.CurrentValue / 50;
                this.m_gpuMgr.SetFrequency(memGpuMultiplier);
                break;
              }
            }
          }
          else if (m_intelCpuMgr.DieCodeName == IntelCodeName.Haswell)
          {
            foreach (SaveTunningConfigData config in pSaveTunningConfigDatas)
            {
              if (config.ApplicationId == APPID_GFX_RATIO)
              {
                memGpuMultiplier = config.CurrentValue / 50;
                this.m_gpuMgr.SetFrequency(memGpuMultiplier);
              }
            }
          }
        }
        else if (this.m_amdCpuMgr != null)
        {
          throw new NotSupportedException();
        }
        else
        {
          throw new PlatformNotSupportedException("Unknown CPU Vendor");
        }

        // Runs after the onboard step for every Intel die, so a discrete card change is applied
        // even when no onboard ratio was sent.
        if ((this.m_vgaCardMgr != null) && (this.m_vgaCardMgr.Supported == true))
        {
          this.m_vgaCardMgr.SetData(VGA_CONTROL_TYPE.GPUFrequency, ref pSaveTunningConfigDatas);
          this.m_vgaCardMgr.SetData(VGA_CONTROL_TYPE.MemoryFrequency, ref pSaveTunningConfigDatas);
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Haswell processor voltages are added first, then the voltage manager's entries. Every entry
    /// is then retyped OC_Voltage, the type SetData and AdjustMemoryVoltageTo16V check on the first
    /// voltage entry.
    /// </summary>
    private void RetrieveVoltageData(ref List<TunningConfigData> pTunningConfigDatas)
    {
      if (pTunningConfigDatas.Count > 0)
      {
        pTunningConfigDatas.Clear();
      }

      try
      {
        if (m_intelCpuMgr.DieCodeName == IntelCodeName.Haswell)
        {
          m_cpuVoltageMgr.GetVoltage(ref pTunningConfigDatas);
        }

        if (m_voltageMgr != null)
        {
          m_voltageMgr.GetData(POWER_CONTROL_TYPE.Voltage, ref pTunningConfigDatas);
        }

        foreach (TunningConfigData config in pTunningConfigDatas)
        {
          config.Type = TunningConfigDataType.OC_Voltage;
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// The same full list goes to the Haswell processor voltage manager and then to the voltage
    /// manager; a failure in the first skips the second.
    /// </summary>
    private void UpdateVoltageData(ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
    {
      try
      {
        if (m_intelCpuMgr.DieCodeName == IntelCodeName.Haswell)
        {
          m_cpuVoltageMgr.SetVoltage(ref pSaveTunningConfigDatas);
        }

        if (m_voltageMgr != null)
        {
          m_voltageMgr.SetData(POWER_CONTROL_TYPE.Voltage, ref pSaveTunningConfigDatas);
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    #region Simple overclock interface
    /// <summary>
    /// DWORD read by IsAutoQuickBoost.
    /// </summary>
    private const string REG_AUTO_QUICK_BOOST = "AutoQuickBoost";

    /// <summary>
    /// True once the processor's managers are made (an Intel processor).
    /// </summary>
    public bool Supported
    {
      get { return m_intelCpuMgr != null; }
    }

    /// <summary>
    /// Whether quick boost follows the processor on its own: the DWORD AutoQuickBoost (1) in the
    /// EasyTune key.
    /// </summary>
    public bool IsAutoQuickBoost
    {
      get
      {
        uint value = 0;
        new RegistryKeyHandle().ReadDwordValue(RegistryHive.LocalMachine, REG_SUBKEY_EASYTUNE, REG_AUTO_QUICK_BOOST, out value);
        // Any stored value other than 1, including 0 or 2, reads as false.
        return value == 1;
      }
    }

    /// <summary>
    /// A Pentium whose ratio limits are programmable (platform-info bit 28, the ratio manager's
    /// TurboModeSupport): an unlocked one.
    /// </summary>
    public bool IsPentiumK
    {
      get
      {
        // The name match is a case-insensitive substring test; the cast requires the ratio manager
        // to be an IntelCpuRatio.
        if (m_intelCpuMgr == null || m_intelCpuMgr.Name.IndexOf("Pentium", StringComparison.OrdinalIgnoreCase) < 0) return false;
        return ((IntelCpuRatio)m_cpuRatioMgr).TurboModeSupport;
      }
    }

    /// <summary>
    /// Runs the full frequency read and returns the base clock entry with its value scaled by 100
    /// as in RetrieveFrequencyData; a missing entry throws NotSupportedException.
    /// </summary>
    public void GetProcessorBaseClock(ref TunningConfigData pBaseClockData)
    {
      RetrieveFrequencyItem(APPID_CPU_BCLK, ref pBaseClockData);
    }

    /// <summary>
    /// Returns the memory ratio entry from a full frequency read, or throws NotSupportedException
    /// if the read produced none.
    /// </summary>
    public void GetMemoryRatio(ref TunningConfigData pMemoryRatioData)
    {
      RetrieveFrequencyItem(APPID_DDR_RATIO, ref pMemoryRatioData);
    }

    /// <summary>
    /// Throws PlatformNotSupportedException when no ratio manager exists (non-Intel vendor).
    /// </summary>
    public void GetProcessorRatio(ref uint pRatioValue, ref CpuRatioRange pRatioRange)
    {
      if (m_cpuRatioMgr == null) throw new PlatformNotSupportedException();
      m_cpuRatioMgr.GetRatio(ref pRatioValue, ref pRatioRange);
    }

    /// <summary>
    /// The float goes straight to the clock manager, with no 10^Precision scaling as in
    /// UpdateCpuFrequencyData. Available on SandyBridge, IvyBridge and Haswell only; elsewhere it
    /// throws PlatformNotSupportedException.
    /// </summary>
    public void SetProcessorBaseClock(float clockValue, out bool bRebootSystem)
    {
      if (m_iccMgr == null) throw new PlatformNotSupportedException();
      m_iccMgr.SetCurrentBaseClock(clockValue, out bRebootSystem);
    }

    public void SetProcessorRatio(int ratioValue, out bool bRebootSystem)
    {
      if (m_cpuRatioMgr == null) throw new PlatformNotSupportedException();
      // Uses the ratio manager's own thread count. The int is cast to uint unchecked, so -1
      // becomes 4294967295.
      m_cpuRatioMgr.SetRatio((uint)ratioValue, m_cpuRatioMgr.ThreadCount, out bRebootSystem);
    }

    /// <summary>
    /// Returns the first matching object from a fresh frequency read, not a copy, and throws
    /// NotSupportedException when nothing matches.
    /// </summary>
    private void RetrieveFrequencyItem(int applicationId, ref TunningConfigData pConfigData)
    {
      List<TunningConfigData> frequencies = new List<TunningConfigData>();
      GetData(OVERCLOCK_CONTROL_TYPE.Frequency, ref frequencies);
      foreach (TunningConfigData item in frequencies)
      {
        if (item.ApplicationId == applicationId)
        {
          pConfigData = item;
          return;
        }
      }
      throw new NotSupportedException();
    }
    #endregion
  }
}
