/*
 * Reads voltage channels from an IT87XX environment controller found through IT87XXFinder, and
 * turns the raw readings into scaled, labelled voltages for the motherboard health ID given at
 * construction. The constructor runs InitObjects, which stores the ID, retries the controller
 * search and sets Supported and VoltageCount. GetHardwareMonitorDatas and GetDisplayName return
 * nothing while the controller field m_iteMgr is null. A read refreshes the controller, scales
 * channels 2 to 4 by fixed multipliers and copies the results into the caller's list. For the
 * B001, B002 and B003 IDs it keeps at most five values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrano.EnvironemntControl.Sensor;

namespace Norrano.EnvironemntControl.HwMonitor.Amd.Voltage
{
    /// <summary>
    /// AmdVoltageDetector allows accessing voltages detected
    /// from the IT87XX environment controller.
    /// </summary>
    internal class AmdVoltageDetector : VoltageMeter
    {
        /// <summary>
        /// Upper bound on controller search attempts in InitIT87XX. VAL_MAX_SLEEP_TIME is slept
        /// after each miss, so a controller that never appears blocks construction for about 6 ×
        /// 500 = 3000 ms.
        /// </summary>
        private const int                             VAL_MAX_FIND_COUNT          = 6;
        private const int                             VAL_MAX_SLEEP_TIME          = 500;
        /// <summary>
        /// Created once in InitObjects and reused by every search attempt; InitIT87XX does nothing
        /// while it is null.
        /// </summary>
        private       IT87XXFinder                    m_finder                    = null;
  
        /// <summary>
        /// MHID_Unknown falls to the default branches, so readings get the generic scaling without
        /// the five-value limit.
        /// </summary>
        public AmdVoltageDetector() : this(AmdMotherboardHealthIdentification.MHID_Unknown)
        {
        }

        public AmdVoltageDetector(AmdMotherboardHealthIdentification healthid)
        {
            // Supported and VoltageCount keep these values if InitObjects returns before its try
            // block, which it does when a controller is already held.
            Supported    = false;
            VoltageCount = 0;
            HealthNumber = 0;
            HealthID     = AmdMotherboardHealthIdentification.MHID_Unknown;

            InitObjects(healthid);
        }

        /// <summary>
        /// Gets the corresponding motherboard health identification number
        /// </summary>
        public AmdMotherboardHealthIdentification HealthID
        {
            get; protected set;
        }

        #region IAmdVoltageAccess Members
        /// <summary>
        /// Yields an empty name when no controller is held, when the controller reports no
        /// channels, or when the index is at or past its channel count. A negative index passes the
        /// bound check and ends in the generic "Voltage {n}" label.
        /// </summary>
        public override void GetDisplayName(int voltageIndex, out string pDisplayName)
        {
            pDisplayName = string.Empty;
            if (m_iteMgr == null || m_iteMgr.VoltageCount == 0) return;
            if (voltageIndex < m_iteMgr.VoltageCount)
            {
                RetrieveDisplayName(HealthID, voltageIndex, out pDisplayName);
            }
        }

        /// <summary>
        /// The caller's list must not be null. It is emptied first, so an empty list after the call
        /// means there was no controller or no readings.
        /// </summary>
        public override void GetHardwareMonitorDatas(ref List<float> pVoltageDatas)
        {
            if (pVoltageDatas.Count > 0) pVoltageDatas.Clear();
            
            if (m_iteMgr == null) return;
            RetrieveHardwareMonitorDatas(HealthID, ref pVoltageDatas);
        }

        #endregion

        #region Private functions.

        /// <summary>
        /// Initialize all of the objects (i.e. IT87XXFinder, IT87XX)
        /// that could retrieve voltages data's.
        /// </summary>
        /// <param name="healthid"> Motherboard health identification number. </param>
        private void InitObjects(AmdMotherboardHealthIdentification healthid)
        {
            // The ID is recorded before the early return, so it decides which scaling later reads
            // use even when a controller is already held.
            HealthNumber = (uint)healthid;
            HealthID     = healthid;
            if (m_iteMgr != null) return;

            int  voltageCount   = 0;
            bool bFailedCreate  = false;

            try
            {
                if (m_finder == null) m_finder = new IT87XXFinder();

                // m_iteMgr itself is passed as the out argument, so InitIT87XX writes the field
                // directly and the null check right after sees the search result.
                InitIT87XX(healthid, out m_iteMgr, out voltageCount);
                // This return still runs the finally block, so a failed search leaves Supported
                // false.
                if (m_iteMgr == null) { bFailedCreate = true; return; }

                // Every ID currently ends with five channels, matching the five fixed names
                // RetrieveDisplayName knows.
                switch (healthid)
                {
                    case AmdMotherboardHealthIdentification.MHID_B001:
                    case AmdMotherboardHealthIdentification.MHID_B003:
                    case AmdMotherboardHealthIdentification.MHID_B002:
                        VoltageCount = 5;
                        break;
                    default:
                        VoltageCount = 5;
                        break;
                }
            }
            catch
            {
                bFailedCreate = true;
            }
            finally
            {
                // Supported is true only when the search gave a controller and nothing in the try
                // block threw.
                Supported = (bFailedCreate) ? false : true;
            }
        }

        private bool CheckSupportStatus4SecondController(AmdMotherboardHealthIdentification healthid)
        {
            return false;
        }

        /// <summary>
        /// Calls Find up to VAL_MAX_FIND_COUNT times, sleeping between misses, then reports the
        /// controller's channel count. Both outputs stay null and 0 if the finder is missing or no
        /// attempt succeeds.
        /// </summary>
        private void InitIT87XX(AmdMotherboardHealthIdentification healthid, 
                                out IT87XX                 pEnvironmentController,
                                out int                    pVoltageCount)
        {
            pEnvironmentController = null;
            pVoltageCount         = 0;
            if (m_finder == null) return;

            for (int retryCount = 0; retryCount < VAL_MAX_FIND_COUNT; retryCount++)
            {
                m_finder.Find(true, out pEnvironmentController);
                // The caller passes m_iteMgr as pEnvironmentController, so this field check reads
                // the value Find just wrote through the out parameter.
                if (m_iteMgr != null) break;
                // This also runs after the last failed attempt, so six misses cost six sleeps.
                System.Threading.Thread.Sleep(VAL_MAX_SLEEP_TIME);
            }
            if (pEnvironmentController == null) return;

            // By the same aliasing, m_iteMgr here is the controller just found, so this reads its
            // channel count.
            pVoltageCount = m_iteMgr.VoltageCount;
        }
        
        /// <summary>
        /// Refreshes the controller, reads its raw channel values, scales them per health ID and
        /// appends the results to the caller's list, which GetHardwareMonitorDatas has already
        /// cleared.
        /// </summary>
        private void RetrieveHardwareMonitorDatas(AmdMotherboardHealthIdentification healthid, 
                                                  ref List<float>  pVoltageDatas)
        {
            if (m_iteMgr == null) return;

            // Operation 1:
            // Get the voltages data from IO Chip(s)
            List<float> voltageDatas = new List<float>();
            m_iteMgr.Update();
            m_iteMgr.GetVoltageHardwareMonitorDatas(ref voltageDatas);
            // An empty read adds nothing, leaving the caller's list empty.
            if (voltageDatas.Count == 0) return;

            // Operation 2:
            // Adjust the values of voltages data for some types of motherboards
            switch (healthid)
            {
                case AmdMotherboardHealthIdentification.MHID_B001:
                case AmdMotherboardHealthIdentification.MHID_B003:
                case AmdMotherboardHealthIdentification.MHID_B002:
                    // These three IDs use the variant that also trims the list to its first five
                    // channels.
                    AdjustVoltageHardwareMonitorDatas4MHID_B001(ref voltageDatas);
                    break;
                default:
                    AdjustVoltageHardwareMonitorDatas(ref voltageDatas);
                    break;
            }

            // Operation 3:
            // Transform to the values with standard data type
            foreach ( float voltageData in voltageDatas)
            {   
                pVoltageDatas.Add(voltageData);
            }
        }

        private void RetrieveDisplayName(AmdMotherboardHealthIdentification healthid, 
                                         int                  voltageIndex, 
                                         out string pDisplayText)
        {
            pDisplayText = string.Empty;
            if (m_iteMgr == null) return;

            RetrieveDisplayName(voltageIndex, out pDisplayText);
        }

        /// <summary>
        /// Fixed labels cover channels 0 to 4. Any higher index below the controller's count gets a
        /// numbered label; for example, index 6 gives "Voltage 6".
        /// </summary>
        private void RetrieveDisplayName(int voltageIndex, out string pDisplayText)
        {
            pDisplayText = string.Empty;
            if (m_iteMgr == null) return;
            if (voltageIndex >= m_iteMgr.VoltageCount) return;

            switch (voltageIndex)
            {
                case 0: pDisplayText = "CPU";         break;
                case 1: pDisplayText = "DRAM Voltage"; break;
                case 2: pDisplayText = "+12V";        break;
                case 3: pDisplayText = "+5V";         break;
                case 4: pDisplayText = "+3.3V";       break;
                default: pDisplayText = string.Format("Voltage {0}", voltageIndex); break;
            }
        }

        /// <summary>
        /// Scales raw readings in place by channel position and rounds each to five decimals, away
        /// from zero. Index 2 is multiplied by 6, index 3 by 2.5 and index 4 by 1.649; others are
        /// unchanged. For a raw 2.0, index 2 gives 12.0, index 3 gives 5.0 and index 4 gives about
        /// 3.298.
        /// </summary>
        private void AdjustVoltageHardwareMonitorDatas(ref List<float> pVoltageDatas)
        {
            const float VAL_3P3V_MULTIPLE = 1.649f;
            const float VAL_12V_MULTIPLE  = 6f;
            const float VAL_5V_MULTIPLE   = 2.5f;

            const int VAL_12V_INDEX = 2;
            const int VAL_5V_INDEX = 3;
            const int VAL_3P3V_INDEX = 4;

            float originalData = 0;
            float adjustedData = 0;
            float temp = 0;
            int count = 0;

            if (pVoltageDatas == null) return;
            if (pVoltageDatas.Count == 0) return;
            count = pVoltageDatas.Count;
            for (int i = 0; i < count; i++)
            {
                temp = 0;
                adjustedData = 0;
                originalData = pVoltageDatas[i];

                // Zero readings are left as they are, with no scaling or rounding.
                if (originalData != 0)
                {
                    switch (i)
                    {
                        case VAL_3P3V_INDEX:
                            adjustedData = originalData * VAL_3P3V_MULTIPLE;
                            break;
                        case VAL_12V_INDEX:
                            adjustedData = originalData * VAL_12V_MULTIPLE;
                            break;
                        case VAL_5V_INDEX:
                            adjustedData = originalData * VAL_5V_MULTIPLE;
                            break;
                        default:
                            adjustedData = originalData;
                            break;
                    }

                    // A result of zero or less, which comes from a negative raw reading, is stored
                    // as 0 because temp keeps its reset value.
                    if (adjustedData > 0)
                    {
                        temp = Convert.ToSingle(Math.Round((double)adjustedData, 5, MidpointRounding.AwayFromZero));
                    }
                    pVoltageDatas[i] = temp;
                }
            }
        }

        /// <summary>
        /// Applies the same scaling and rounding as AdjustVoltageHardwareMonitorDatas, but on a
        /// copy. It then refills the caller's list with at most the first five values: seven
        /// readings come back as five, and three readings as three.
        /// </summary>
        private void AdjustVoltageHardwareMonitorDatas4MHID_B001(ref List<float> pVoltageDatas)
        {
            const float VAL_3P3V_MULTIPLE = 1.649f;
            const float VAL_12V_MULTIPLE  = 6f;
            const float VAL_5V_MULTIPLE   = 2.5f;

            const int VAL_12V_INDEX = 2;
            const int VAL_5V_INDEX = 3;
            const int VAL_3P3V_INDEX = 4;

            float originalData = 0;
            float adjustedData = 0;
            float temp = 0;
            int count = 0;

            if (pVoltageDatas == null) return;
            if (pVoltageDatas.Count == 0) return;

            // The copy is taken before Clear so the raw values survive emptying the caller's list.
            List<float> voltageDatasCopy = pVoltageDatas.ToList();
            count = voltageDatasCopy.Count;

            pVoltageDatas.Clear();

            for (int i = 0; i < count; i++)
            {
                temp = 0;
                adjustedData = 0;
                originalData = voltageDatasCopy[i];

                if (originalData != 0)
                {
                    switch (i)
                    {
                        case VAL_3P3V_INDEX:
                            adjustedData = originalData * VAL_3P3V_MULTIPLE;
                            break;
                        case VAL_12V_INDEX:
                            adjustedData = originalData * VAL_12V_MULTIPLE;
                            break;
                        case VAL_5V_INDEX:
                            adjustedData = originalData * VAL_5V_MULTIPLE;
                            break;
                        default:
                            adjustedData = originalData;
                            break;
                    }

                    if (adjustedData > 0)
                    {
                        temp = Convert.ToSingle(Math.Round((double)adjustedData, 5, MidpointRounding.AwayFromZero));
                    }

                    voltageDatasCopy[i] = temp;
                }
            }

            // Stops early when fewer than five values exist, so the list is never padded.
            for (int i = 0; i < 5; i++)
            {
                if (i >= voltageDatasCopy.Count) return;
                pVoltageDatas.Add(voltageDatasCopy[i]);
            }
        }
        #endregion
    }
}
