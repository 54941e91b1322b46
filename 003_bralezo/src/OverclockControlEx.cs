/*
 * Detects the processor vendor and Intel microarchitecture once, in the constructor, and builds
 * the matching ratio, voltage, base-clock and easy-setup managers, leaving the others null. The
 * public get and set methods then delegate to those managers. Ratio calls need an Intel processor,
 * and AMD or unknown vendors get PlatformNotSupportedException. Memory and voltage calls read a
 * PerformanceTuneCollection and turn its option strings or values into plain numbers or
 * TuningParameter objects. On the way back they find the option index that matches a value and
 * write the whole collection back. Voltage lists hold CPU entries, present only on Haswell, ahead
 * of chipset entries, and SetVoltageData relies on that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using bralezo.CPU;
using System.Collections.ObjectModel;

namespace bralezo
{
    public class OverclockControlEx
    {
        /// <summary>
        /// At most one of the two vendor objects is set. The ratio methods test them for null to
        /// tell which vendor was found, so both null means a vendor the constructor did not
        /// recognize.
        /// </summary>
        private bralezo.CPU.IntelCPU m_intelCpuMgr;
        private bralezo.CPU.AmdCPU m_amdCpuMgr;
        private EasySetupTable m_easySetupMgr;
        private VoltageControl m_voltageMgr;
        /// <summary>
        /// Created only for Haswell. The CPU voltage methods return early, or count zero CPU
        /// entries, when it is null.
        /// </summary>
        private bralezo.CPU.IntelCpuVoltageHaswell m_cpuVoltageMgr;
        private bralezo.CPU.CpuRatio m_cpuRatioMgr;
        /// <summary>
        /// Created only on the Intel path. The base-clock methods call it directly, so they need an
        /// Intel processor.
        /// </summary>
        private bralezo.CPU.IccBase m_iccMgr;
        /// <summary>
        /// Filled by the base-clock read in the constructor and kept with the instance.
        /// </summary>
        private bralezo.CPU.IXTELIO_ICC_CLOCK_RANGES m_iccclkRanges;

        public bool Supported { get; set; }

        public OverclockControlEx()
        {
            Supported = false;
            try
            {
                // The CPUID read is done between Opcode.Open and Opcode.Close, and its Vendor
                // picks the branch below.
                bralezo.Opcode.Open();
                bralezo.CPU.CPUID cpuid = new bralezo.CPU.CPUID(0);
                bralezo.Opcode.Close();
                

                switch (cpuid.Vendor)
                {
                    case bralezo.CPU.Vendor.Intel:
                        m_intelCpuMgr = new IntelCPU();
                        // Each supported generation gets its own ratio class but shares
                        // VoltageControl for chipset voltages; only Haswell also gets the CPU
                        // voltage manager. Any other Intel generation throws, so no instance is
                        // created.
                        switch (m_intelCpuMgr.Microarchitecture)
                        {
                            case bralezo.CPU.Microarchitecture.SandyBridge:
                                m_cpuRatioMgr = new bralezo.CPU.IntelCpuRatio();
                                m_voltageMgr = new VoltageControl();
                                break;
                            case bralezo.CPU.Microarchitecture.IvyBridge:
                                m_cpuRatioMgr = new bralezo.CPU.IntelCpuRatioIvyBridge();
                                m_voltageMgr = new VoltageControl();
                                break;
                            case bralezo.CPU.Microarchitecture.Haswell:
                                m_cpuRatioMgr = new bralezo.CPU.IntelCpuRatioHaswell();
                                m_voltageMgr = new VoltageControl();
                                m_cpuVoltageMgr = new bralezo.CPU.IntelCpuVoltageHaswell();
                                break;
                            default:
                                throw new PlatformNotSupportedException("Unknown CodeName Intel CPU");
                        }

                        // This first read fills m_iccclkRanges; the clock value itself is not
                        // kept.
                        float fClockValue = 0.0f;
                        m_iccMgr = new IntelIcc();
                        m_iccMgr.GetCurrentBaseClock(out fClockValue, out m_iccclkRanges);
                        break;
                    // AMD gets only the CPU object, so the ratio, voltage and base-clock managers
                    // stay null. A vendor matching neither case reaches the next line with all
                    // vendor managers null.
                    case bralezo.CPU.Vendor.AMD:
                        m_amdCpuMgr = new AmdCPU();
                        break;
                }
                // Created for every vendor that gets this far, so the memory frequency calls do
                // not depend on the vendor.
                m_easySetupMgr = new EasySetupTable();

            }
            catch (Exception)
            { throw; }
        }
        #region CPU Ratio
        /// <summary>
        /// The Intel test relies on the constructor having set the ratio manager together with
        /// m_intelCpuMgr. Both refs are passed through to that manager to be filled.
        /// </summary>
        public void GetProcessorRatio(ref int pRatioValue, ref bralezo.CPU.CpuRatioRange pRatioRange)
        {
            try
            {
                if (m_intelCpuMgr != null)
                {
                    m_cpuRatioMgr.GetRatio(ref pRatioValue, ref pRatioRange);
                }
                else if (m_amdCpuMgr != null)
                {
                    throw new PlatformNotSupportedException("AMD");
                }
                else throw new PlatformNotSupportedException("Unknown CPU Vendor");

            }
            catch (Exception)
            { throw; }

        }
        /// <summary>
        /// The reboot flag comes from the ratio manager. On AMD or an unknown vendor the call
        /// throws before the flag is assigned.
        /// </summary>
        public void SetProcessorRatio(int ratioValue, out bool bRebootSystem)
        {
            try
            {
                if (m_intelCpuMgr != null)
                {
                    m_cpuRatioMgr.SetRatio(ratioValue, out bRebootSystem);
                }
                else if (m_amdCpuMgr != null)
                {
                    throw new PlatformNotSupportedException("AMD");
                }
                else throw new PlatformNotSupportedException("Unknown CPU Vendor");
            }
            catch (Exception)
            { throw; }

        }

        #endregion
        #region Processor BCLK Control
        /// <summary>
        /// Passes straight through to the ICC manager. The range returned is read fresh, not taken
        /// from m_iccclkRanges.
        /// </summary>
        public void GetProcessorBaseClock(out float pClockValue, out bralezo.CPU.IXTELIO_ICC_CLOCK_RANGES pClockRange)
        {
            try
            {
                m_iccMgr.GetCurrentBaseClock(out pClockValue, out pClockRange);

            }
            catch (Exception)
            { throw; }

        }
        /// <summary>
        /// Whether a reboot is needed is decided by the ICC manager.
        /// </summary>
        public void SetProcessorBaseClock(float clockValue, out bool bRebootSystem)
        {
            try
            {
                m_iccMgr.SetCurrentBaseClock(clockValue, out bRebootSystem);
            }
            catch (Exception)
            { throw; }

        }
        #endregion
        #region Memory Frequency Control
        /// <summary>
        /// Uses the first easy-setup memory entry that has any values. Those values are cast to
        /// Int32 and sorted ascending into the options list, while the current frequency is read
        /// through ActiveIndex from the entry itself, so it does not depend on the sorted order.
        /// Example: values 1600, 1333, 1866 give options 1333, 1600, 1866. If no entry has values,
        /// the frequency stays 0 and the list stays empty. The options list must not be null
        /// because it is cleared and filled in place.
        /// </summary>
        public void GetMemoryFrequency(ref int pMemoryFrequency, ref List<int> pMemoryFrequencyOptions)
        {
            PerformanceTuneCollection _uiCollection = new PerformanceTuneCollection();
            pMemoryFrequency = 0;

            if (pMemoryFrequencyOptions.Count != 0)
            {
                pMemoryFrequencyOptions.Clear();
            }
            try
            {
                m_easySetupMgr.GetData(EASY_SETUP_CONTROL_TYPE.Memory, ref _uiCollection);

                foreach (bralezo.PerformanceTune pTune in _uiCollection)
                {
                    foreach (UInt64 tempValue in pTune.ParametersValue)
                    {
                        Int32 clkValue = 0;
                        // In the default unchecked context, a UInt64 above Int32.MaxValue wraps to
                        // a negative number here.
                        clkValue = (Int32)tempValue;
                        pMemoryFrequencyOptions.Add(clkValue);
                    }

                    if (pMemoryFrequencyOptions.Count != 0)
                    {
                        pMemoryFrequencyOptions.Sort();
                        pMemoryFrequency = (Int32)pTune.GetValueFromCollection(pTune.ActiveIndex);
                        break;
                    }
                }
            }
            catch (Exception)
            { throw; }
        }
        /// <summary>
        /// Searches the values in collection order, not sorted order, counting positions until the
        /// requested frequency matches exactly. Example: values 1333, 1600, 1866 and a request for
        /// 1600 give index 1. The count continues across entries, and the result goes to the first
        /// entry's CurrentIndex before the whole collection is saved. A frequency that is not
        /// offered throws ArgumentException and nothing is written.
        /// </summary>
        public void SetMemoryFrequency(int memoryFrequency)
        {
            Int32 currentIndex = 0;
            bool bRetVal = false;
            PerformanceTuneCollection _uiCollection = new PerformanceTuneCollection();
            try
            {
                m_easySetupMgr.GetData(EASY_SETUP_CONTROL_TYPE.Memory, ref _uiCollection);
                foreach (bralezo.PerformanceTune pTune in _uiCollection)
                {
                    foreach (UInt64 tempValue in pTune.ParametersValue)
                    {
                        Int32 clkValue = 0;

                        clkValue = (Int32)tempValue;
                        if (memoryFrequency != clkValue)
                        {
                            currentIndex++;
                        }
                        else
                        {
                            bRetVal = true;
                            break;
                        }
                    }
                    if (bRetVal)
                    {
                        break;
                    }
                }
                if (bRetVal == false)
                {
                    throw new ArgumentException();

                }
                // Needs at least one entry, which the successful match above guarantees.
                _uiCollection[0].CurrentIndex = currentIndex;
                m_easySetupMgr.SetData(EASY_SETUP_CONTROL_TYPE.Memory, ref _uiCollection);
            }
            catch (Exception)
            { throw; }

        }

        #endregion
        #region CPU & CHIPSET Voltage Control
        /// <summary>
        /// CPU voltages are appended before chipset voltages; SetVoltageData splits such a list at
        /// the CPU manager's entry count.
        /// </summary>
        public void GetVoltageData(ref List<TuningParameter> pTuningParameters)
        {
            // CPU entries must come first because SetVoltageData splits at the CPU entry count.
            // Both calls append, so anything already in the list stays ahead of them.
            RetreieveCpuVoltageData(true, ref pTuningParameters);
            RetreieveVoltageData(true, ref pTuningParameters);
        }
        /// <summary>
        /// Re-reads the CPU voltage collection only to learn how many leading entries belong to the
        /// CPU. Example: three CPU entries and a list of five send the first three to the CPU
        /// update and the last two to the chipset update.
        /// </summary>
        public void SetVoltageData(ref List<TuningParameter> pTuningParameters)
        {
            PerformanceTuneCollection _uiCpuCollection = new PerformanceTuneCollection();
            if (m_cpuVoltageMgr != null)
            {
                m_cpuVoltageMgr.GetVoltage(ref _uiCpuCollection);
            }
            int cpuCount = Math.Min(_uiCpuCollection.Count, pTuningParameters.Count);
            // Reached when there is no CPU manager or the list is empty, and the whole list then
            // goes to both updates. With a non-empty list the CPU update returns at once because
            // its manager is null. With an empty list the CPU update throws ArgumentException.
            if (cpuCount == 0)
            {
                UpdaqteCpuVoltageData(ref pTuningParameters);
                UpdaqteVoltageData(ref pTuningParameters);
                return;
            }
            List<TuningParameter> cpuParameters = pTuningParameters.GetRange(0, cpuCount);
            List<TuningParameter> chipsetParameters = pTuningParameters.GetRange(cpuCount, pTuningParameters.Count - cpuCount);
            UpdaqteCpuVoltageData(ref cpuParameters);
            // Skipped when empty because the chipset update throws ArgumentException on an empty
            // list.
            if (chipsetParameters.Count > 0)
            {
                UpdaqteVoltageData(ref chipsetParameters);
            }
        }
        /// <summary>
        /// Fills options only for entries that have a non-zero ApplicationID and RequireFormula
        /// set, which RetreieveCpuVoltageData does for millivolt entries. The list index is the raw
        /// value: index i shows (i - 1024) / 1024 volts expressed in millivolts. So index 0 shows
        /// -1000, 1024 shows 0 and 2047 shows about 999.02, matching the 0 to 2048 range set for
        /// those entries.
        /// </summary>
        public void GetVoltageOptionList(ref TuningParameter pTuningParameter, ref ObservableCollection<String> pOptionList)
        {
            if (pTuningParameter.ApplicationID == 0)
                return;

            if (!pTuningParameter.RequireFormula)
                return;

            if (pOptionList.Count != 0)
            {
                pOptionList.Clear();
            }

            float fVoltValue = 0.0f;
            float fMilliValue = 0.0f;
            String szStrinValue = String.Empty;

            for (float fDecimalValue = 0.0f; fDecimalValue < 2048.0f; fDecimalValue++)
            {
                fVoltValue = (fDecimalValue - 1024.0f) / 1024.0f;
                fMilliValue = fVoltValue * 1000.0f;
                szStrinValue = String.Format("{0} {1}", fMilliValue, pTuningParameter.Unit);
                pOptionList.Add(szStrinValue);
            }
        }


        /// <summary>
        /// Counts the characters after the "." in the float's default string form. Example: 1.25f
        /// gives "1.25" and 2, while 3f gives "3" and 0. Zero returns 0 at once. A culture whose
        /// decimal separator is not "." yields no split and 0.
        /// </summary>
        public void GetNumberOfDecimalPlace(float decimalValue, out int pNumberOfDecimalPlaces)
        {
            string pString = String.Empty;
            string[] stringSeparators = new string[] { "." };
            pNumberOfDecimalPlaces = 0;

            if (decimalValue == 0.0f)
                return;

            pString = decimalValue.ToString();
            string[] result = pString.Split(stringSeparators, StringSplitOptions.None);

            if (result.Count() < 2)
                return;

            pNumberOfDecimalPlaces = result[1].Length;

        }
        /// <summary>
        /// Returns without touching the list when there is no chipset voltage manager. Each option
        /// string is split on a single space into value and unit, with the unit taken from the
        /// first two-part string. Values are rounded to three decimals. Maximum and Minimum span
        /// all options, but Step is the gap between the first two, so at least two options are
        /// needed. Example: "1.050 V" then "1.100 V" give Step 0.05 and Unit "V". Current and
        /// default values are parsed from the option texts at CurrentIndex and DefaultIndex.
        /// </summary>
        private void RetreieveVoltageData(bool bAppendData, ref List<TuningParameter> pTuningParameters)
        {
            PerformanceTuneCollection _uiCollection = new PerformanceTuneCollection();
            if (m_voltageMgr == null)
                return;

            if (!bAppendData && pTuningParameters.Count > 0)
            {
                pTuningParameters.Clear();
            }
            try
            {


                m_voltageMgr.GetData(POWER_CONTROL_TYPE.Voltage, ref _uiCollection);

                foreach (PerformanceTune pTune in _uiCollection)
                {
                    List<float> fListValues = new List<float>();
                    String szStringValue = String.Empty;
                    String[] stringSeparators = new string[] { " " };

                    TuningParameter tuner = new TuningParameter();
                    tuner.ApplicationID = (int)pTune.ApplicationId;
                    tuner.Title = pTune.Title;

                    tuner.Unit = String.Empty;

                    foreach (string paramString in pTune.Parameters)
                    {
                        string[] valueAndUnit = paramString.Split(stringSeparators, StringSplitOptions.None);
                        if (valueAndUnit.Count() == 2 && tuner.Unit.Length == 0)
                        {
                            tuner.Unit = valueAndUnit[1];
                        }

                        // Convert.ToSingle parses with the current culture and throws
                        // FormatException on text that is not a number.
                        fListValues.Add((float)Math.Round(Convert.ToSingle(valueAndUnit[0]), 3, MidpointRounding.AwayFromZero));

                    }

                    tuner.Maximum = fListValues.Max();
                    tuner.Minimum = fListValues.Min();
                    tuner.Step = (float)Math.Round(Math.Abs(fListValues[1] - fListValues[0]), 3, MidpointRounding.AwayFromZero);

                    szStringValue = pTune.GetStringFromCollection(pTune.CurrentIndex);
                    String[] currentValueAndUnit = szStringValue.Split(stringSeparators, StringSplitOptions.None);
                    tuner.CurrentValue = (float)Math.Round(Convert.ToSingle(currentValueAndUnit[0]), 3, MidpointRounding.AwayFromZero);

                    szStringValue = pTune.GetStringFromCollection(pTune.DefaultIndex);
                    String[] defaultValueAndUnit = szStringValue.Split(stringSeparators, StringSplitOptions.None);
                    tuner.DefaultValue = (float)Math.Round(Convert.ToSingle(defaultValueAndUnit[0]), 3, MidpointRounding.AwayFromZero);

                    pTuningParameters.Add(tuner);
                }
            }
            catch (Exception)
            { throw; }
        }
        /// <summary>
        /// The list must match the collection in count and order. Entries are paired by position
        /// and updated only when their ApplicationID also matches; otherwise they keep the index
        /// just read. An empty list throws ArgumentException even when there is no manager.
        /// </summary>
        private void UpdaqteVoltageData(ref List<TuningParameter> pTuningParameters)
        {
            PerformanceTuneCollection _uiCollection = new PerformanceTuneCollection();
            if (pTuningParameters.Count == 0)
            {
                throw new ArgumentException();
            }
            if (m_voltageMgr == null)
                return;

            try
            {
                m_voltageMgr.GetData(POWER_CONTROL_TYPE.Voltage, ref _uiCollection);

                if (pTuningParameters.Count != _uiCollection.Count)
                {
                    throw new ArgumentException();
                }

                for (int i = 0; i < _uiCollection.Count; i++)
                {
                    if (pTuningParameters[i].ApplicationID == _uiCollection[i].ApplicationId)
                    {
                        List<String> _uiParamList = _uiCollection[i].Parameters.ToList();
                        String _uiSearchString = String.Empty;
                        Int32 index = 0;

                        if (pTuningParameters[i].Unit.Length > 0)
                        {
                            // The value is turned back into text and must equal an option string
                            // exactly. For example, CurrentValue 1.1 with Unit "V" gives "1.1 V",
                            // which does not match "1.100 V".
                            _uiSearchString = String.Format("{0} {1}", pTuningParameters[i].CurrentValue, pTuningParameters[i].Unit);
                        }
                        else
                        {
                            _uiSearchString = pTuningParameters[i].CurrentValue.ToString();
                        }
                        // BinarySearch returns a non-negative index only at an equal string, so a
                        // hit is always correct. A miss, which can happen when the options are not
                        // sorted, falls through to the linear scan.
                        index = _uiParamList.BinarySearch(_uiSearchString);
                        if (index < 0)
                        {
                            bool bRet = false;
                            Int32 _uiIndex = 0;

                            foreach (String lookup in _uiParamList)
                            {
                                if (lookup != _uiSearchString)
                                    _uiIndex++;
                                else
                                {
                                    bRet = true;
                                    break;
                                }
                            }
                            if (bRet)
                                index = _uiIndex;
                            else
                            {
                                throw new ArgumentException();
                            }
                        }
                        _uiCollection[i].CurrentIndex = index;
                    }

                }
                // All matched indices are set first, then the collection is written back in one
                // call.
                m_voltageMgr.SetData(POWER_CONTROL_TYPE.Voltage, ref _uiCollection);
            }
            catch (Exception)
            { throw; }
        }
        /// <summary>
        /// Produces CPU entries only when the CPU voltage manager exists and the processor is
        /// Haswell. The first option decides the form. Millivolt entries get RequireFormula, a
        /// fixed 0 to 2048 range, and current and default values parsed from the texts at
        /// CurrentIndex and DefaultIndex. Other entries are built like the chipset ones, except
        /// that "Auto" counts as 0 and values are not rounded.
        /// </summary>
        private void RetreieveCpuVoltageData(bool bAppendData, ref List<TuningParameter> pTuningParameters)
        {
            PerformanceTuneCollection _uiCollection = new PerformanceTuneCollection();
            if (m_cpuVoltageMgr == null)
                return;

            if (m_intelCpuMgr.Microarchitecture != bralezo.CPU.Microarchitecture.Haswell)
            {
                return;
            }

            if (!bAppendData && pTuningParameters.Count > 0)
            {
                pTuningParameters.Clear();
            }
            try
            {

                m_cpuVoltageMgr.GetVoltage(ref _uiCollection);

                foreach (PerformanceTune pTune in _uiCollection)
                {
                    TuningParameter tuner = new TuningParameter();
                    tuner.ApplicationID = (int)pTune.ApplicationId;
                    tuner.Title = pTune.Title;
                    tuner.Unit = String.Empty;
                    tuner.RequireFormula = false;

                    // Reads Parameters[0], so every entry needs at least one option.
                    if (IsUnitMilliVoltage(pTune.Parameters[0]))
                    {
                        tuner.RequireFormula = true;

                        tuner.Unit = "mV";
                        tuner.Maximum = 2048.0f;
                        tuner.Minimum = 0.0f;
                        tuner.Step = 1024.0f;
                        float _uiTempValue = 0.0f;
                        ConvertString2Float(pTune.GetStringFromCollection(pTune.CurrentIndex), out _uiTempValue);
                        tuner.CurrentValue = _uiTempValue;

                        ConvertString2Float(pTune.GetStringFromCollection(pTune.DefaultIndex), out _uiTempValue);
                        tuner.DefaultValue = _uiTempValue;

                    }
                    else
                    {

                        List<float> fListValues = new List<float>();
                        String szStringValue = String.Empty;
                        String[] stringSeparators = new string[] { " " };



                        foreach (string paramString in pTune.Parameters)
                        {
                            string[] valueAndUnit = paramString.Split(stringSeparators, StringSplitOptions.None);
                            if (valueAndUnit.Count() == 2 && tuner.Unit.Length == 0)
                            {
                                tuner.Unit = valueAndUnit[1];
                            }
                            // "Auto" has no number, so it is mapped to 0 instead of being parsed.
                            if (paramString == "Auto")
                            {
                                fListValues.Add(0.0f);
                            }
                            else
                            {
                                fListValues.Add(Convert.ToSingle(valueAndUnit[0]));
                            }

                        }

                        tuner.Maximum = fListValues.Max();
                        tuner.Minimum = fListValues.Min();
                        tuner.Step = Math.Abs(fListValues[1] - fListValues[0]);

                        szStringValue = pTune.GetStringFromCollection(pTune.CurrentIndex);
                        if (szStringValue == "Auto")
                        {
                            tuner.CurrentValue = 0.0f;
                        }
                        else
                        {
                            String[] currentValueAndUnit = szStringValue.Split(stringSeparators, StringSplitOptions.None);
                            tuner.CurrentValue = Convert.ToSingle(currentValueAndUnit[0]);
                        }

                        szStringValue = pTune.GetStringFromCollection(pTune.DefaultIndex);
                        if (szStringValue == "Auto")
                        {
                            tuner.DefaultValue = 0.0f;
                        }
                        else
                        {
                            String[] defaultValueAndUnit = szStringValue.Split(stringSeparators, StringSplitOptions.None);
                            tuner.DefaultValue = Convert.ToSingle(defaultValueAndUnit[0]);
                        }
                    }

                    pTuningParameters.Add(tuner);
                }
            }
            catch (Exception)
            { throw; }
        }
        /// <summary>
        /// Does the same conversion as RetreieveVoltageData, but from a collection the caller
        /// supplies, and replaces the list's contents. An empty collection leaves the list as it
        /// was.
        /// </summary>
        private void ConvertPerformanceTune2TuningParameter(ref PerformanceTuneCollection pPerformanceTunes, ref List<TuningParameter> pTuningParameters)
        {
            if (pPerformanceTunes.Count == 0)
            {
                return;
            }

            if (pTuningParameters.Count > 0)
            {
                pTuningParameters.Clear();
            }

            foreach (PerformanceTune pTune in pPerformanceTunes)
            {
                TuningParameter tuner = new TuningParameter();
                List<float> fListValues = new List<float>();

                String szStringValue = String.Empty;
                String[] stringSeparators = new string[] { " " };
                tuner.ApplicationID = (int)pTune.ApplicationId;
                tuner.Title = pTune.Title;

                tuner.Unit = String.Empty;

                foreach (string paramString in pTune.Parameters)
                {
                    string[] valueAndUnit = paramString.Split(stringSeparators, StringSplitOptions.None);
                    if (valueAndUnit.Count() == 2 && tuner.Unit.Length == 0)
                    {
                        tuner.Unit = valueAndUnit[1];
                    }

                    fListValues.Add((float)Math.Round(Convert.ToSingle(valueAndUnit[0]), 3, MidpointRounding.AwayFromZero));

                }

                tuner.Maximum = fListValues.Max();
                tuner.Minimum = fListValues.Min();
                tuner.Step = (float)Math.Round(Math.Abs(fListValues[1] - fListValues[0]), 3, MidpointRounding.AwayFromZero);

                szStringValue = pTune.GetStringFromCollection(pTune.CurrentIndex);
                String[] currentValueAndUnit = szStringValue.Split(stringSeparators, StringSplitOptions.None);
                tuner.CurrentValue = (float)Math.Round(Convert.ToSingle(currentValueAndUnit[0]), 3, MidpointRounding.AwayFromZero);

                szStringValue = pTune.GetStringFromCollection(pTune.DefaultIndex);
                String[] defaultValueAndUnit = szStringValue.Split(stringSeparators, StringSplitOptions.None);
                tuner.DefaultValue = (float)Math.Round(Convert.ToSingle(defaultValueAndUnit[0]), 3, MidpointRounding.AwayFromZero);

                pTuningParameters.Add(tuner);
            }
        }
        /// <summary>
        /// Keeps the text before the first space. A string with no number, such as "Auto", makes
        /// Convert.ToSingle throw FormatException.
        /// </summary>
        private void ConvertString2Float(String source, out float destination)
        {
            String[] stringSeparators = new string[] { " " };
            string[] valueAndUnit = source.Split(stringSeparators, StringSplitOptions.None);
            destination = Convert.ToSingle(valueAndUnit[0]);
        }
        /// <summary>
        /// Unlike the chipset update, each parameter is matched to the entry with the same
        /// ApplicationID anywhere in the collection, and the first match wins. Order does not
        /// matter, but the counts must be equal. A parameter with no matching ID changes nothing.
        /// An empty list throws ArgumentException even without a manager.
        /// </summary>
        private void UpdaqteCpuVoltageData(ref List<TuningParameter> pTuningParameters)
        {
            PerformanceTuneCollection _uiCollection = new PerformanceTuneCollection();
            if (pTuningParameters.Count == 0)
            {
                throw new ArgumentException();
            }
            if (m_cpuVoltageMgr == null)
                return;
            try
            {
                m_cpuVoltageMgr.GetVoltage(ref _uiCollection);

                if (pTuningParameters.Count != _uiCollection.Count)
                {
                    throw new ArgumentException();
                }

                for (int i = 0; i < pTuningParameters.Count; i++)
                {
                    TuningParameter tuner;
                    tuner = pTuningParameters[i];

                    for (int j = 0; j < _uiCollection.Count; j++)
                    {
                        if (tuner.ApplicationID == _uiCollection[j].ApplicationId)
                        {
                            List<String> _uiParamList = _uiCollection[j].Parameters.ToList();
                            String _uiSearchString = String.Empty;
                            Int32 index = 0;

                            if (tuner.Unit.Length > 0)
                            {
                                // Uses the same text rebuilding and two-step search as
                                // UpdaqteVoltageData. A value that matches no option throws
                                // ArgumentException.
                                _uiSearchString = String.Format("{0} {1}", tuner.CurrentValue, tuner.Unit);
                            }
                            else
                            {
                                _uiSearchString = tuner.CurrentValue.ToString();
                            }
                            index = _uiParamList.BinarySearch(_uiSearchString);
                            if (index < 0)
                            {
                                bool bRet = false;
                                Int32 _uiIndex = 0;

                                foreach (String lookup in _uiParamList)
                                {
                                    if (lookup != _uiSearchString)
                                        _uiIndex++;
                                    else
                                    {
                                        bRet = true;
                                        break;
                                    }
                                }
                                if (bRet)
                                    index = _uiIndex;
                                else
                                {
                                    throw new ArgumentException();
                                }
                            }
                            _uiCollection[j].CurrentIndex = index;
                            break;
                        }

                    }
                }
                // Writes all CPU voltage indices back in one call.
                m_cpuVoltageMgr.SetVoltage(ref _uiCollection);
            }
            catch (Exception)
            { throw; }
        }

        /// <summary>
        /// Returns true only when the text splits on single spaces into at least two parts and the
        /// second part is exactly "mV". Example: "-50 mV" is true, while "Auto", "1.2 V" and an
        /// empty string are false.
        /// </summary>
        private bool IsUnitMilliVoltage(String compareString)
        {
            bool bHasMVoltage = false;
            String[] stringSeparators = new String[] { " " };
            if (compareString.Length == 0)
                return bHasMVoltage;

            String[] resultString = compareString.Split(stringSeparators, StringSplitOptions.None);
            if (resultString.Count() == 1)
            {
                return bHasMVoltage;
            }
            bHasMVoltage = resultString[1] == "mV" ? true : false;

            return bHasMVoltage;

        }
        #endregion
    }
}
