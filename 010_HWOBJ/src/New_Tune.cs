/*
 * Wraps the overclocking and QuickBoost controllers behind a small integer API. The constructor
 * refreshes the SMI data file and builds both controllers. Set_Fre_Table_EFI reads the base clock,
 * memory ratio and CPU ratio into a frequency table that the caller supplies, and the setters push
 * single values back. QuickBoost levels are exposed as small integers mapped onto Level2 to
 * Level5. Set_Fre_Table_EFI caches the raw and converted configs in fields and derives
 * G_BCLK_value, so that field only has meaning after a table fill that reads a base clock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using bralezo;
using bralezo.CPU;
using bralezo.DataStructure;
using bralezo.QuickBoost;
using Norrano.EnvironemntControl.EasyFunctions;
using OverclockControlEx = bralezo.OverclockControl;
using TuningConfigData = bralezo.DataStructure.TunningConfigData;
using TuningConfigDataConverter = bralezo.DataStructure.TunningConfigDataConverter;

namespace HW_OBJ
{
    class New_Tune
    {
        /// <summary>
        /// Base clock in whole units, set by Set_Fre_Table_EFI as the integer quotient of the raw
        /// current value and its precision; it stays 0 until a call finds a base clock config.
        /// </summary>
        public int   G_BCLK_value;
        #region Private Field
        private TuningConfigDataConverter m_tcdConverter = new TuningConfigDataConverter();
        private OverclockControlEx  m_ocMgr=null;
        /// <summary>
        /// Raw and converted configs filled by Set_Fre_Table_EFI; each converted copy is rebuilt
        /// from its raw config whenever that raw config is non-null after the read.
        /// </summary>
        private TuningConfigData m_bclkConfig=null;
        private ControlConfigData m_ctrlBclkConfig=null;
        private TuningConfigData m_memoryConfig=null;
        private ControlConfigData m_ctrlMemConfig=null;
        private QuickBoostControl m_quickBoostMgr=null;

        private List<TuningConfigData> m_voltageConfigs;
        private ControlConfigDataCollection m_ctrlVoltageConfigs;
        #endregion
        #region 個人方法
        /// <summary>
        /// Returns 0 both when QuickBoost is unsupported and when the current level is none of
        /// Level2 to Level5.
        /// </summary>
        public int Return_QBLV() //讀取QB Level
        {
            if (m_quickBoostMgr.IsSupported)
            {
                // Level2 and Level3 both read back as 1, so a level of 0 set by Set_QBLV
                // (Level2) is reported as 1, and the read does not round-trip.
                if (m_quickBoostMgr.CurrentLevel == QuickBoostLevels.Level2) return 1; //快2級 1
                if (m_quickBoostMgr.CurrentLevel == QuickBoostLevels.Level3) return 1;//快3級 1
                if (m_quickBoostMgr.CurrentLevel == QuickBoostLevels.Level4) return 2;//快4級 2
                if (m_quickBoostMgr.CurrentLevel == QuickBoostLevels.Level5) return 3;//快5級 3
            }
            return 0;//回復預設值 0
        }
        /// <summary>
        /// Maps 0..3 to Level2..Level5; any other value, or an unsupported controller,
        /// leaves the level unchanged without reporting it.
        /// </summary>
        public void Set_QBLV(int LV)//設定QB Level
        {


            if (m_quickBoostMgr.IsSupported)
            {
                 
                switch (LV)
                {
                    case 0:
                        {
                            m_quickBoostMgr.SetLevel(QuickBoostLevels.Level2);//快2級
                        }
                        break;
                    case 1:
                        {
                            m_quickBoostMgr.SetLevel(QuickBoostLevels.Level3);//快3級
                        }
                        break;
                    case 2:
                        {
                            m_quickBoostMgr.SetLevel(QuickBoostLevels.Level4);//快4級
                        }
                        break;
                    case 3:
                        {
                            m_quickBoostMgr.SetLevel(QuickBoostLevels.Level5);//快5級
                        }
                        break;

                }

            }
        }
        #endregion
        #region "Constructor"
        /// <summary>
        /// The SMI data file is refreshed before any controller is created; the converter made by
        /// the field initializer is replaced here by a new instance.
        /// </summary>
        public New_Tune()
        {
            EasyTableControl oEasyTable = new EasyTableControl();
            oEasyTable.UpdateSmiDataFile();
            m_tcdConverter = new TuningConfigDataConverter();
            m_quickBoostMgr = new QuickBoostControl();
            m_ocMgr = new OverclockControlEx();
        }
        #endregion

        /// <summary>
        /// Parses the text as a float using the current culture, scales it by Par and truncates
        /// toward zero, e.g. "1066.67" with Par 100 gives 106667; text that does not parse yields
        /// -1.
        /// </summary>
        private int Conv_Value(string Org_str,int Par)
        {
            int Rtn_value = -1;
            float   Value = 0;
            if (float.TryParse(Org_str, out Value))
            {
                Rtn_value = (int)(Value * Par);
            }
            return Rtn_value;
        }
        /// <summary>
        /// The base clock goes to index 0 and memory to index 1; the CPU ratio goes to index 2 when
        /// memory was read and to index 1 otherwise, so the full case needs three entries. Returns
        /// false when overclocking is unsupported or any step throws, and entries written before
        /// the exception keep their new values.
        /// </summary>
        public bool Set_Fre_Table_EFI(ref HWmonitorObj.Fre_Class[] Fre_Table)
        {
            int Temp=-1;
            int Counter_Fre = 0;
           
            try
            {
                if(!m_ocMgr.Supported) 
                    return false;

                m_ocMgr.GetProcessorBaseClock(ref m_bclkConfig);
                if (m_bclkConfig != null)
                {
                     m_ctrlBclkConfig = new ControlConfigData();
                    m_tcdConverter.ToControlConfigData(ref m_bclkConfig, ref m_ctrlBclkConfig);
                    Counter_Fre = 0;
                    Fre_Table[Counter_Fre].Fre_Attr = 1;
                    Fre_Table[Counter_Fre].Fre_Name = "BCLK";
                    Fre_Table[Counter_Fre].Current_Value = (int)m_bclkConfig.CurrentValue;
                    // The maximum comes from the last value range, while the base value, precision
                    // and increment come from the first; an empty range list throws, and the
                    // method returns false.
                    Fre_Table[Counter_Fre].Max_Value = (int)m_bclkConfig.ValueRanges.Last().MaximumValue;
                    Fre_Table[Counter_Fre].Min_Value = (int)m_bclkConfig.ValueRanges.First().BaseValue;
                    Fre_Table[Counter_Fre].Vol_Precision = (int)m_bclkConfig.ValueRanges.First().Precision;
                    Fre_Table[Counter_Fre].Step_Level = (int)m_bclkConfig.ValueRanges.First().Increment;
                    Fre_Table[Counter_Fre].Fre_Desp = "MHZ";
                    // Integer division, e.g. a raw value of 10000 with precision 100 gives 100; a
                    // precision of 0 throws DivideByZeroException, and the method returns false.
                    G_BCLK_value = Fre_Table[Counter_Fre].Current_Value / Fre_Table[Counter_Fre].Vol_Precision;
                }
                m_ocMgr.GetMemoryRatio(ref m_memoryConfig);
                if (m_memoryConfig != null)
                {
                    m_ctrlMemConfig = new ControlConfigData();
                    m_tcdConverter.ToControlConfigData(ref m_memoryConfig, ref m_ctrlMemConfig);
                    Counter_Fre++;
                    Fre_Table[Counter_Fre].Fre_Attr = 2;
                    Fre_Table[Counter_Fre].Fre_Name = "System DRAM";
                    Fre_Table[Counter_Fre].Current_Value = (int)m_memoryConfig.CurrentValue;
                    // One step entry per converted memory parameter; each parameter string is
                    // scaled by the first range's precision into an integer.
                    Fre_Table[Counter_Fre].Step_Value_Table = new HWmonitorObj.Step_Table_Class[m_ctrlMemConfig.Parameters.Count];

                     for (int i = 0; i < Fre_Table[Counter_Fre].Step_Value_Table.Length; i++)
                    {
                        Fre_Table[Counter_Fre].Step_Value_Table[i].Index = i;

                        Temp = Conv_Value(m_ctrlMemConfig.Parameters[i], (int)m_memoryConfig.ValueRanges.First().Precision);
                        // A string that does not parse takes the previous entry's value; at index
                        // 0 there is no previous entry, so the lookup throws and the method
                        // returns false.
                        if (Temp != -1)
                        {
                            Fre_Table[Counter_Fre].Step_Value_Table[i].Index_Value = Temp;
                        }
                        else
                        {
                            Fre_Table[Counter_Fre].Step_Value_Table[i].Index_Value = Fre_Table[Counter_Fre].Step_Value_Table[i - 1].Index_Value;
                        }
                    }

                    // Min and max are simply the first and last step values, in the order the
                    // parameters were given; with no parameters, index 0 throws and the method
                    // returns false.
                    Fre_Table[Counter_Fre].Min_Value =Fre_Table[Counter_Fre].Step_Value_Table[0].Index_Value;
                    Fre_Table[Counter_Fre].Max_Value = Fre_Table[Counter_Fre].Step_Value_Table[Fre_Table[Counter_Fre].Step_Value_Table.Length - 1].Index_Value;
                    // Memory step values are already scaled integers, so precision and step are
                    // both 1.
                    Fre_Table[Counter_Fre].Vol_Precision = 1;
                    Fre_Table[Counter_Fre].Step_Level = 1;
                    Fre_Table[Counter_Fre].Fre_Desp = "MHZ";
                }
                uint rationCurrentValue = 0;
                CpuRatioRange ratioRange = new CpuRatioRange();
                ObservableCollection<uint> ratioItems = new ObservableCollection<uint>();
                m_ocMgr.GetProcessorRatio(ref rationCurrentValue, ref ratioRange);
                // Lists every allowed ratio, e.g. min 8, max 12, step 2 gives 8, 10, 12; when
                // RatioMin exceeds RatioMax, nothing is added.
                for (uint i = ratioRange.RatioMin; i <= ratioRange.RatioMax; i += ratioRange.Step)
                {
                    ratioItems.Add(i);
                }
                
                Counter_Fre++;
                Fre_Table[Counter_Fre].Fre_Attr = 1;
                Fre_Table[Counter_Fre].Fre_Name = "CPU Ratio";
                Fre_Table[Counter_Fre].Current_Value = (int)rationCurrentValue;
                // With no ratios listed, the current ratio serves as both bounds.
                if (ratioItems.Count > 0)
                {
                     Fre_Table[Counter_Fre].Max_Value = (int)ratioItems.Last();
                     Fre_Table[Counter_Fre].Min_Value = (int)ratioItems.First();
                }
                else
                {
                    Fre_Table[Counter_Fre].Max_Value = (int)rationCurrentValue;
                    Fre_Table[Counter_Fre].Min_Value = (int)rationCurrentValue;
                }
                Fre_Table[Counter_Fre].Vol_Precision = 1;
                Fre_Table[Counter_Fre].Step_Level = 1;
                Fre_Table[Counter_Fre].Fre_Desp = "";

                return true;
            }
            catch (Exception) {

                return false;
             }
        }
        /// <summary>
        /// Builds its own controller on each call. The result stays false when overclocking is
        /// unsupported or an exception is thrown; otherwise it is what SetProcessorBaseClock
        /// reports.
        /// </summary>
        public bool Set_Bclk(float Value)
        {
            bool result = false;
            try
            {
                OverclockControlEx oc_mgr = new OverclockControlEx();

                if (oc_mgr.Supported)
                {
                    oc_mgr.SetProcessorBaseClock(Value, out result);
                }
            }
            catch (Exception) { result = false; }
            return result;
        }
        /// <summary>
        /// Checks support on a new controller but writes through the controller built in the
        /// constructor. The uint is cast to int, so in the default unchecked context values above
        /// int.MaxValue become negative.
        /// </summary>
        public bool Set_Ratio(uint Value)
        {
            bool result = false;
            try
            {
                OverclockControlEx oc_mgr = new OverclockControlEx();

                if (oc_mgr.Supported)
                {
                    m_ocMgr.SetProcessorRatio((int)Value, out result);
                }
            }
            catch (Exception) { result = false; }
            return result;
        }
        
      
    }
}
