/*
 * Reads and writes per-domain CPU voltage settings through the overclocking mailbox model-specific
 * register, converting between raw mailbox fields and the TunningConfigData entries a caller shows
 * or edits. GetVoltage rebuilds the caller's list by sending one read request per domain and mode
 * pair, then derives a value range and a current value for each entry from the reply. SetVoltage
 * takes saved entries back, maps each ApplicationId to a domain and mode, and writes a request
 * built from the saved value plus bits kept from a fresh read. IsH8Series, fixed once in the
 * constructor from the chipset series, selects both the ranges and the index arithmetic, so
 * reading and writing follow the same rule. Every hardware access is a write to the mailbox
 * register followed at once by a read of the same register.
 */
using System;
using System.Collections.Generic;

using bralezo.DataStructure;
using Interop.gbtlib;
using Norrano.EnvironemntControl.Mainboard;

namespace bralezo.CPU
{
    /// <summary>
    /// Keeps no state besides IsH8Series, so one instance can serve repeated GetVoltage and
    /// SetVoltage calls; each call goes straight to the register and nothing is cached between
    /// calls.
    /// </summary>
    internal class IntelCpuVoltageHaswell
    {
        /// <summary>
        /// Register used for every request in this class. A request is written with bit 63 set, and
        /// the same register is then read to take the reply, whose bits 32 to 39 hold the
        /// completion code tested in RetrieveBasicConfig.
        /// </summary>
        const UInt32 MSR_OVERCLOCKING_MAILBOX = 0x00000150;
        const UInt32 MSR_FLEX_RATIO = 0x00000194;

        //
        //  Overclocking read/write constants
        //
        const UInt32 OVERCLOCKING_VOLTAGE_COMMAND_READ = 16;
        /// <summary>
        /// Placed in bits 32 to 39 of a write request. Read requests set bit 36 instead, which puts
        /// 16 in that same byte, because 1 &lt;&lt; 36 equals 16 &lt;&lt; 32.
        /// </summary>
        const UInt32 OVERCLOCKING_VOLTAGE_COMMAND_WRITE = 17;
        const UInt32 OVERCLOCKING_SVID_COMMAND_READ = 18;
        const UInt32 OVERCLOCKING_SVID_COMMAND_WRITE = 19;

        public IntelCpuVoltageHaswell()
        {
            // The series starts as Unknow, so if GetSeriesChipsets leaves it unchanged it counts
            // as neither Z87 nor H87 and IsH8Series becomes true.
            SeriesChipsets chipsetsSeries = SeriesChipsets.Unknow;
            Mainboard.Motherboard.GetSeriesChipsets(ref chipsetsSeries);
            // True for every series except Intel_Z87Series and Intel_H87Series. When true,
            // RetrieveValueRange uses the narrow ranges and RetrieveBasicConfig shifts indices by
            // the range base.
            IsH8Series = (chipsetsSeries == SeriesChipsets.Intel_Z87Series
                || chipsetsSeries == SeriesChipsets.Intel_H87Series) ? (false) : (true);
        }

        /// <summary>
        /// Set only by the constructor and read by RetrieveValueRange and RetrieveBasicConfig. The
        /// private setter keeps the ranges used when reading and the values later written in step
        /// with the same chipset rule.
        /// </summary>
        public bool IsH8Series
        {
            get;
            private set;
        }

        /// <summary>
        /// Writes the editable saved entries in list order through UpdateVoltageData. The bare
        /// rethrow keeps the original stack, and an exception stops the loop with the earlier
        /// writes already applied.
        /// </summary>
        public virtual void SetVoltage(ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
        {
            try
            {
                this.UpdateVoltageData(ref pSaveTunningConfigDatas);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces the list's contents with entries read from the hardware. The list is cleared
        /// first, so an exception partway leaves it holding only the entries built before the
        /// failure.
        /// </summary>
        public virtual void GetVoltage(ref List<TunningConfigData> pTunningConfigDatas)
        {
            try
            {
                this.RetrieveVoltageData(ref pTunningConfigDatas);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the entries in domain order. For core, graphics and ring the adaptive entry comes
        /// before the override entry, because the mode loop counts down from PcuAdaptive to
        /// Override.
        /// </summary>
        private void RetrieveVoltageData(ref List<TunningConfigData> pTunningConfigDatas)
        {
            UInt64 mailboxValue = 0;
            // Clearing first means the list ends up holding only freshly read entries, whatever
            // the caller passed in.
            if (pTunningConfigDatas.Count > 0)
                pTunningConfigDatas.Clear();
            try
            {
                // The domain enum is stepped by one, so every underlying value from IA_CORE to
                // IO_DIGITAL is visited.
                for (OverclockMainboxDomainID command = OverclockMainboxDomainID.IA_CORE;
                    command <= OverclockMainboxDomainID.IO_DIGITAL; command++)
                {
                    for (OverclockMainboxVoltageTargetMode mode = OverclockMainboxVoltageTargetMode.PcuAdaptive;
                        mode >= OverclockMainboxVoltageTargetMode.Override; mode-- )
                    {
                        // System agent, I/O analog and I/O digital get only an Override entry.
                        // RetrieveBasicConfig fills nothing for them in adaptive mode, and
                        // UpdateVoltageData skips adaptive writes for them.
                        if (command == OverclockMainboxDomainID.SYSTEM_AGENT
                            && mode == OverclockMainboxVoltageTargetMode.PcuAdaptive)
                            continue;

                        if (command == OverclockMainboxDomainID.IO_ANALOG
                            && mode == OverclockMainboxVoltageTargetMode.PcuAdaptive)
                            continue;

                        if (command == OverclockMainboxDomainID.IO_DIGITAL
                            && mode == OverclockMainboxVoltageTargetMode.PcuAdaptive)
                            continue;

                        TunningConfigData pTunningConfigData = new TunningConfigData();
                        TunningValueRange pTunningValueRange = new TunningValueRange();

                        //
                        // Initial common setting
                        //
                        pTunningConfigData.Type = TunningConfigDataType.OC_Voltage;
                        pTunningConfigData.IsUsingFormula = true;
                        // Starts false. RetrieveBasicConfig turns it on for unlocked core,
                        // graphics and ring entries, and for the system agent and I/O override
                        // entries whatever the reply says.
                        pTunningConfigData.IsEditable = false;
                        pTunningConfigData.Unit = "V";

                        // Only the mode field lies below bit 32. With bit 36 set, the command byte
                        // at bits 32 to 39 reads 16, the same value as
                        // OVERCLOCKING_VOLTAGE_COMMAND_READ.
                        mailboxValue = (UInt64)mode << 20;
                        mailboxValue = mailboxValue
                            // Set read command (offset 36)
                            | ((UInt64)1 << 36)
                            // Select list domain for overclocking (offset 40)
                            | ((UInt64)command << 40)
                            // Set run bit for overclocking (offset 63)
                            | ((UInt64)1 << 63)
                            ;

                        // The write posts the request and the read overwrites mailboxValue with
                        // the reply, which RetrieveBasicConfig decodes for lock state and voltage
                        // fields. There is no wait or retry between the two calls.
                        NativeYccMethods.WriteMSR(MSR_OVERCLOCKING_MAILBOX, ref mailboxValue);
                        NativeYccMethods.ReadMSR(MSR_OVERCLOCKING_MAILBOX, out mailboxValue);

                        // Must run before RetrieveBasicConfig, which reads ValueRanges[0] both to
                        // subtract the base and to look up the final value.
                        this.RetrieveValueRange(command, mode, ref pTunningValueRange);
                        pTunningConfigData.ValueRanges.Add(pTunningValueRange);
                        this.RetrieveBasicConfig(command, mode, mailboxValue, ref pTunningConfigData);

                        pTunningConfigDatas.Add(pTunningConfigData);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Chooses the range an entry's value is taken from. The default of 0 to 2048 with step 1
        /// and precision 1024 stays for adaptive entries on non-H8 boards and for any adaptive
        /// domain not named in the switch.
        /// </summary>
        private void RetrieveValueRange(
            OverclockMainboxDomainID command, OverclockMainboxVoltageTargetMode mode,
            ref TunningValueRange pTunningValueRange)
        {
            pTunningValueRange.BaseValue = 0;
            pTunningValueRange.MaximumValue = 2048;
            pTunningValueRange.Increment = 1;
            pTunningValueRange.Precision = 1024;

            if (mode == OverclockMainboxVoltageTargetMode.PcuAdaptive)
            {
                // On non-H8 boards the adaptive range keeps base 0 and step 1, so an index and the
                // value it yields are the same number as the raw mailbox field.
                if (!this.IsH8Series)
                    return;
                switch (command)
                {
                    case OverclockMainboxDomainID.IA_CORE:
                        {
                            pTunningValueRange.BaseValue = 922;
                            pTunningValueRange.MaximumValue = 1229;
                            break;
                        }
                    case OverclockMainboxDomainID.GT:
                        {
                            pTunningValueRange.BaseValue = 922;
                            pTunningValueRange.MaximumValue = 1127;
                            break;
                        }
                    case OverclockMainboxDomainID.LLC_RING:
                        {
                            pTunningValueRange.BaseValue = 973;
                            pTunningValueRange.MaximumValue = 1178;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }//end switch
            }
            else if (mode == OverclockMainboxVoltageTargetMode.Override)
            {
                // On H8 boards the core, graphics and ring overrides start from 922 to 1127 and
                // end at -102 to 103 after the shift below. Every other override starts from 0 to
                // 2048 and ends at -1024 to 1024.
                if (this.IsH8Series)
                {
                    if (command == OverclockMainboxDomainID.IA_CORE
                        || command == OverclockMainboxDomainID.GT
                        || command == OverclockMainboxDomainID.LLC_RING)
                    {
                        pTunningValueRange.BaseValue = 922;
                        pTunningValueRange.MaximumValue = 1127;
                    }
                }

                // Subtracting 1024 turns both bounds into signed offsets. This is why the override
                // comparisons in RetrieveBasicConfig cast to Int32.
                pTunningValueRange.BaseValue -= 1024;
                pTunningValueRange.MaximumValue -= 1024;
            }
        }

        /// <summary>
        /// Sets the identity and flags for one entry from its domain and mode, then derives an
        /// index into its range from the reply and turns that index into DefaultValue and
        /// CurrentValue. Adaptive entries take the index from bits 8 to 18 and override entries
        /// from bits 21 to 31; both fields are 11 bits wide.
        /// </summary>
        private void RetrieveBasicConfig(
            OverclockMainboxDomainID command,
            OverclockMainboxVoltageTargetMode mode,
            UInt64 mailboxValue,
            ref TunningConfigData pTunningConfigData)
        {
            bool isLocked = false;
            UInt64 targetIndex = 0;
            // A completed reply (run bit 63 clear) whose completion code, bits 32 to 39, is other
            // than pass marks the entry as locked; an unlocked entry is editable in either mode.
            if ((mailboxValue >> 63) == 0 && ((mailboxValue >> 32) & 0xFF) != 0)
                isLocked = true;
            switch (command)
            {
                case OverclockMainboxDomainID.IA_CORE:
                    {
                        if (mode == OverclockMainboxVoltageTargetMode.PcuAdaptive)
                        {
                            // The ApplicationId values 0x1100 to 0x110B set in this switch are the
                            // ones UpdateVoltageData maps back to a domain and mode, so the two
                            // switches must change together.
                            pTunningConfigData.ApplicationId = 0x1100;
                            pTunningConfigData.Title = "CPU Vcore";
                            pTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", pTunningConfigData.Title);
                            pTunningConfigData.IsAutoOption = true;

                            // On H8 boards a zero reading becomes index 205, which gives 922 + 205
                            // = 1127 in the core range. On other boards the index stays the raw
                            // reading, so a zero reading gives 0.
                            targetIndex = (mailboxValue >> 8) & 0x7FF;
                            if (targetIndex == 0)
                            {
                                targetIndex = 0;
                                if (this.IsH8Series)
                                    targetIndex = 205;
                            }
                            else
                            {
                                // On H8 boards a nonzero reading is turned into an index by
                                // subtracting the range base. Because the value is UInt64, any
                                // reading below the base wraps to a huge number.
                                if (this.IsH8Series)
                                    targetIndex -= pTunningConfigData.ValueRanges[0].BaseValue;
                            }

                            // Reached only in adaptive mode. A locked reply leaves the entry
                            // read-only, and UpdateVoltageData then skips it.
                            if (!isLocked)
                                pTunningConfigData.IsEditable = true;
                        }
                        else if (mode == OverclockMainboxVoltageTargetMode.Override)
                        {
                            pTunningConfigData.ApplicationId = 0x1101;
                            pTunningConfigData.Title = "CPU Vcore Offset";
                            pTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", pTunningConfigData.Title);
                            pTunningConfigData.IsSignSymbol = true;
                            if (!isLocked)
                                pTunningConfigData.IsEditable = true;
                        }
                        break;
                    }
                case OverclockMainboxDomainID.GT:
                    {
                        if (mode == OverclockMainboxVoltageTargetMode.PcuAdaptive)
                        {
                            pTunningConfigData.ApplicationId = 0x1102;
                            pTunningConfigData.Title = "CPU Graphics (VAXG)";
                            pTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", pTunningConfigData.Title);
                            pTunningConfigData.IsAutoOption = true;

                            // On H8 boards a zero reading becomes index 102, which gives 922 + 102
                            // = 1024 in the graphics range.
                            targetIndex = (mailboxValue >> 8) & 0x7FF;
                            if (targetIndex == 0)
                            {
                                targetIndex = 0;
                                if (this.IsH8Series)
                                    targetIndex = 102;
                            }
                            else
                            {
                                // The lookup adds the base back, so a raw reading inside the range
                                // comes out unchanged. For example, raw 1000 gives index 78 and
                                // value 922 + 78 = 1000.
                                if (this.IsH8Series)
                                    targetIndex -= pTunningConfigData.ValueRanges[0].BaseValue;
                            }

                            if (!isLocked)
                                pTunningConfigData.IsEditable = true;
                        }
                        else if (mode == OverclockMainboxVoltageTargetMode.Override)
                        {
                            pTunningConfigData.ApplicationId = 0x1103;
                            pTunningConfigData.Title = "CPU Graphics Offset";
                            pTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", pTunningConfigData.Title);
                            pTunningConfigData.IsSignSymbol = true;
                            if (!isLocked)
                                pTunningConfigData.IsEditable = true;
                        }
                        break;
                    }
                case OverclockMainboxDomainID.LLC_RING:
                    {
                        if (mode == OverclockMainboxVoltageTargetMode.PcuAdaptive)
                        {
                            pTunningConfigData.ApplicationId = 0x1104;
                            pTunningConfigData.Title = "CPU RING";
                            pTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", pTunningConfigData.Title);
                            pTunningConfigData.IsAutoOption = true;

                            // On H8 boards a zero reading becomes index 155, which gives 973 + 155
                            // = 1128 in the ring range.
                            targetIndex = (mailboxValue >> 8) & 0x7FF;
                            if (targetIndex == 0)
                            {
                                targetIndex = 0;
                                if (this.IsH8Series)
                                    targetIndex = 155;
                            }
                            else
                            {
                                if (this.IsH8Series)
                                    targetIndex -= pTunningConfigData.ValueRanges[0].BaseValue;
                            }

                            if (!isLocked)
                                pTunningConfigData.IsEditable = true;
                        }
                        else if (mode == OverclockMainboxVoltageTargetMode.Override)
                        {
                            pTunningConfigData.ApplicationId = 0x1105;
                            pTunningConfigData.Title = "CPU RING Offset";
                            pTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", pTunningConfigData.Title);
                            pTunningConfigData.IsSignSymbol = true;
                            if (!isLocked)
                                pTunningConfigData.IsEditable = true;
                        }
                        break;
                    }
                case OverclockMainboxDomainID.SYSTEM_AGENT:
                    {
                        // Unlike core, graphics and ring, these override entries are made editable
                        // without checking isLocked.
                        if (mode == OverclockMainboxVoltageTargetMode.Override)
                        {
                            pTunningConfigData.ApplicationId = 0x1107;
                            pTunningConfigData.Title = "CPU System Agent";
                            pTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", pTunningConfigData.Title);
                            pTunningConfigData.IsEditable = true;
                            pTunningConfigData.IsSignSymbol = true;
                        }
                        break;
                    }
                case OverclockMainboxDomainID.IO_ANALOG:
                    {
                        if (mode == OverclockMainboxVoltageTargetMode.Override)
                        {
                            pTunningConfigData.ApplicationId = 0x1109;
                            pTunningConfigData.Title = "CPU I/O Analog";
                            pTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", pTunningConfigData.Title);
                            pTunningConfigData.IsEditable = true;
                            pTunningConfigData.IsSignSymbol = true;
                        }

                        break;
                    }
                case OverclockMainboxDomainID.IO_DIGITAL:
                    {
                        if (mode == OverclockMainboxVoltageTargetMode.Override)
                        {
                            pTunningConfigData.ApplicationId = 0x110B;
                            pTunningConfigData.Title = "CPU I/O Digital";
                            pTunningConfigData.Hint = string.Format("{0} displayed for this element in the user interface", pTunningConfigData.Title);
                            pTunningConfigData.IsEditable = true;
                            pTunningConfigData.IsSignSymbol = true;
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            // Set the default voltage parameter in override mode.
            if (mode == OverclockMainboxVoltageTargetMode.Override)
            {
                // The override field is an 11-bit two's complement offset. Raw values below 1024
                // are positive, and 1024 through 2047 are negative.
                targetIndex = (mailboxValue >> 21) & 0x7FF;
                if (this.IsH8Series)
                {
                    // For H8 core, graphics and ring, the lookup visits values -102 to 102, which
                    // are indices 0 to 204. Index 205 is never reached, so the lookup returns 0.
                    // For the other domains, index 1024 in the -1024 range is also 0, so a zero
                    // reading yields 0 either way.
                    if (targetIndex == 0)
                    {
                        if (mode == OverclockMainboxVoltageTargetMode.Override)
                        {
                            if (command == OverclockMainboxDomainID.IA_CORE
                                || command == OverclockMainboxDomainID.GT
                                || command == OverclockMainboxDomainID.LLC_RING)
                            {
                                targetIndex = 205;
                            }
                            else
                            {
                                targetIndex = 1024;
                            }
                        }
                        else
                        {
                            targetIndex = 1024;
                        }
                    }
                    else
                    {
                        // On H8 boards a raw 0 offset lands at index 102, the middle of the -102
                        // to 103 range, for core, graphics and ring, and at index 1024 of the
                        // -1024 to 1024 range for the other domains.
                        UInt64 zeroIndex = (command == OverclockMainboxDomainID.IA_CORE
                            || command == OverclockMainboxDomainID.GT
                            || command == OverclockMainboxDomainID.LLC_RING) ? 102UL : 1024UL;
                        // A positive offset is added to zeroIndex. For example, raw 10 on core
                        // gives index 112, and -102 + 112 = 10.
                        if (targetIndex < 1024)
                        {
                            targetIndex = targetIndex + zeroIndex;
                        }
                        else
                        {
                            targetIndex = targetIndex & 0x3FF;
                            // The inverted low 10 bits plus one give the size of the negative
                            // offset. For example, raw 0x7FF gives 1, so the index is one below
                            // zeroIndex. The following check stops a larger offset from going
                            // below zero.
                            targetIndex = ((~targetIndex) & 0x3FF) + 1;
                            if (targetIndex > zeroIndex)
                                targetIndex = zeroIndex;
                            targetIndex = zeroIndex - targetIndex;
                        }
                    }
                }
                else
                {
                    // The range starts at -1024, so index 1024 is an offset of 0.
                    if (targetIndex == 0)
                    {
                        targetIndex = 1024;
                    }
                    else
                    {
                        if (targetIndex < 1024)
                        {
                            // Raw 10 gives index 1034, and -1024 + 1034 = 10.
                            targetIndex = targetIndex + 1024;
                        }
                        else
                        {
                            // For a negative reading the low 10 bits already equal 1024 plus the
                            // offset. For example, raw 0x7F6 is -10, its low bits give 0x3F6 =
                            // 1014, and -1024 + 1014 = -10.
                            targetIndex = targetIndex & 0x3FF;
                        }
                    }
                }
            }

            // An index past the last value the lookup visits, or a negative one after the cast,
            // leaves targetVoltage at 0.
            TunningValueRange pTunningValueRange = pTunningConfigData.ValueRanges[0];
            UInt32 targetVoltage = 0;
            this.RetrieveCurrentValueFromValueRange((int)targetIndex, ref pTunningValueRange, ref targetVoltage);
            // The Int32 casts keep a negative override value from being compared as a huge
            // unsigned number.
            if ((Int32)targetVoltage > (Int32)pTunningValueRange.MaximumValue)
                targetVoltage = pTunningValueRange.MaximumValue;

            // In override mode the values are signed and BaseValue serves as the floor. In
            // adaptive mode, BaseValue serves as the floor as well.
            if (mode == OverclockMainboxVoltageTargetMode.Override)
            {
                if ((Int32)targetVoltage < (Int32)pTunningValueRange.BaseValue)
                    targetVoltage = pTunningValueRange.BaseValue;
            }
            else
            {
                // Adaptive ranges are never negative, so an unsigned floor is enough here.
                if (targetVoltage < pTunningValueRange.BaseValue)
                    targetVoltage = pTunningValueRange.BaseValue;
            }

            // Both fields get the decoded reading. UpdateVoltageData later writes CurrentValue
            // back in the same units.
            pTunningConfigData.DefaultValue = targetVoltage;
            pTunningConfigData.CurrentValue = targetVoltage;
        }

        /// <summary>
        /// Returns the value at position targetIndex in the sequence base, base + increment, and so
        /// on, stopping before MaximumValue. For example, base -102 with index 112 and increment 1
        /// gives 10. A negative index or one past the last position leaves the result at 0.
        /// </summary>
        private void RetrieveCurrentValueFromValueRange(Int32 targetIndex,
            ref TunningValueRange pTunningValueRange, ref UInt32 pTargetValue)
        {
            Int32 reachIndex = 0;
            pTargetValue = 0;
            for (Int32 value = (Int32)pTunningValueRange.BaseValue; value < pTunningValueRange.MaximumValue;
                    value += (Int32)pTunningValueRange.Increment)
            {
                if (reachIndex != targetIndex)
                {
                    reachIndex++;
                    continue;
                }

                pTargetValue = (UInt32)value;
                break;
            }
        }

        /// <summary>
        /// For each editable saved entry, maps its ApplicationId to a domain and mode, reads the
        /// current reply for that domain, merges chosen bits of the reply into a new write request,
        /// and writes that request. No reply is read after the final write.
        /// </summary>
        private void UpdateVoltageData(ref List<SaveTunningConfigData> pSaveTunningConfigDatas)
        {
            // Declared outside the loop, so an ApplicationId the switch does not match keeps the
            // domain and mode of the previous entry. The first entry starts from IA_CORE and
            // Override.
            OverclockMainboxVoltageTargetMode mode = OverclockMainboxVoltageTargetMode.Override;
            OverclockMainboxDomainID command = OverclockMainboxDomainID.IA_CORE;
            UInt64 mailboxValue = 0;
            UInt64 tmpMailboxValue = 0;
            UInt64 tmpTargetValue = 0;
            UInt64 targetValue = 0;
            try
            {
                foreach (SaveTunningConfigData iSaveTunningConfigData in pSaveTunningConfigDatas)
                {
                    // Entries that are not editable send no request at all, not even the read.
                    if (!iSaveTunningConfigData.IsEditable)
                        continue;
                    switch (iSaveTunningConfigData.ApplicationId)
                    {
                        case 0x1100:
                            {
                                command = OverclockMainboxDomainID.IA_CORE;
                                mode = OverclockMainboxVoltageTargetMode.PcuAdaptive;
                                break;
                            }
                        case 0x1101:
                            {
                                command = OverclockMainboxDomainID.IA_CORE;
                                mode = OverclockMainboxVoltageTargetMode.Override;
                                break;
                            }
                        case 0x1102:
                            {
                                command = OverclockMainboxDomainID.GT;
                                mode = OverclockMainboxVoltageTargetMode.PcuAdaptive;
                                break;
                            }
                        case 0x1103:
                            {
                                command = OverclockMainboxDomainID.GT;
                                mode = OverclockMainboxVoltageTargetMode.Override;
                                break;
                            }
                        case 0x1104:
                            {
                                command = OverclockMainboxDomainID.LLC_RING;
                                mode = OverclockMainboxVoltageTargetMode.PcuAdaptive;
                                break;
                            }
                        case 0x1105:
                            {
                                command = OverclockMainboxDomainID.LLC_RING;
                                mode = OverclockMainboxVoltageTargetMode.Override;
                                break;
                            }
                        case 0x1107:
                            {
                                command = OverclockMainboxDomainID.SYSTEM_AGENT;
                                mode = OverclockMainboxVoltageTargetMode.Override;
                                break;
                            }
                        case 0x1109:
                            {
                                command = OverclockMainboxDomainID.IO_ANALOG;
                                mode = OverclockMainboxVoltageTargetMode.Override;
                                break;
                            }
                        case 0x110B:
                            {
                                command = OverclockMainboxDomainID.IO_DIGITAL;
                                mode = OverclockMainboxVoltageTargetMode.Override;
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }

                    tmpMailboxValue = 0;
                    mailboxValue = 0;
                    // The mask test passes for 0x1100 to 0x110B and also for any other id with
                    // both of those bits set.
                    if ((iSaveTunningConfigData.ApplicationId & 0x1100) == 0x1100)
                    {
                        if (mode == OverclockMainboxVoltageTargetMode.Override)
                        {
                            // CurrentValue holds the signed offset produced by
                            // RetrieveBasicConfig. Masking to 11 bits yields the two's complement
                            // field, so -10 becomes 0x7F6 while 10 stays 0x00A.
                            tmpTargetValue = iSaveTunningConfigData.CurrentValue & 0x7FF;

                            // Set write command (offset 32)
                            mailboxValue = (UInt64)OVERCLOCKING_VOLTAGE_COMMAND_WRITE << 32;
                            mailboxValue = mailboxValue
                                // Select list domain for overclocking (offset 40)
                                | ((UInt64)command << 40)
                                // Set run bit for overclocking (offset 63)
                                | ((UInt64)1 << 63)
                                // Set target voltage
                                | (tmpTargetValue << 21)
                                ;

                            targetValue = 0;
                            // This read request matches the one RetrieveVoltageData sends, with
                            // the mode at bit 20.
                            tmpMailboxValue = (UInt64)mode << 20;
                            tmpMailboxValue = tmpMailboxValue
                                // Set to read command (offset 36)
                                | ((UInt64)1 << 36)
                                // Select list domain for overclocking (offset 40)
                                | ((UInt64)command << 40)
                                // Set run bit for overclocking (offset 63)
                                | ((UInt64)1 << 63)
                                ;

                            NativeYccMethods.WriteMSR(MSR_OVERCLOCKING_MAILBOX, ref tmpMailboxValue);
                            NativeYccMethods.ReadMSR(MSR_OVERCLOCKING_MAILBOX, out tmpMailboxValue);
                            // The mask 0x001000FF keeps bits 0 to 7 and bit 20 of the current
                            // reply. The write carries those over, while the new offset fills bits
                            // 21 to 31.
                            tmpMailboxValue = tmpMailboxValue & 0x001000FF;
                            mailboxValue = mailboxValue | tmpMailboxValue;
                        }
                        else if (mode == OverclockMainboxVoltageTargetMode.PcuAdaptive)
                        {
                            if ((command == OverclockMainboxDomainID.SYSTEM_AGENT)
                                || (command == OverclockMainboxDomainID.IO_ANALOG)
                                || (command == OverclockMainboxDomainID.IO_DIGITAL))
                            {
                                continue;
                            }
                            // Unlike the override path, the value is used unmasked. On H8 boards
                            // it is the voltage value itself, such as 1127, not a range index,
                            // which matches the raw field RetrieveBasicConfig decodes at bits 8 to
                            // 18.
                            tmpTargetValue = iSaveTunningConfigData.CurrentValue;

                            // Bit 20 is always set in the adaptive write request before the merge
                            // below.
                            mailboxValue = 1 << 20;
                            mailboxValue = mailboxValue
                                // Set write command (offset 32)
                                | ((UInt64)OVERCLOCKING_VOLTAGE_COMMAND_WRITE << 32)
                                // Select list domain for overclocking (offset 40)
                                | ((UInt64)command << 40)
                                // Set run bit for overclocking (offset 63)
                                | ((UInt64)1 << 63)
                                | (tmpTargetValue << 8)
                                ;

                            targetValue = 0;
                            // tmpMailboxValue was reset to 0 before the switch, so this read
                            // request carries no mode bits, unlike the one RetrieveVoltageData
                            // sends.
                            tmpMailboxValue = tmpMailboxValue
                                // Set to read command (offset 36)
                                | ((UInt64)1 << 36)
                                // Select list domain for overclocking (offset 40)
                                | ((UInt64)command << 40)
                                // Set run bit for overclocking (offset 63)
                                | ((UInt64)1 << 63)
                                ;

                            NativeYccMethods.WriteMSR(MSR_OVERCLOCKING_MAILBOX, ref tmpMailboxValue);
                            NativeYccMethods.ReadMSR(MSR_OVERCLOCKING_MAILBOX, out tmpMailboxValue);
                            // A saved value of 0 keeps only the low byte of the reply and clears
                            // bit 20 with the 0xFFFFFFFFFFEFFFFF mask. Any other value keeps bit
                            // 20 set along with the low byte.
                            if (tmpTargetValue == 0)
                            {
                                tmpMailboxValue = tmpMailboxValue & 0x000000FF;
                                mailboxValue = mailboxValue | tmpMailboxValue;
                                mailboxValue = mailboxValue & 0xFFFFFFFFFFEFFFFF;
                            }
                            else
                            {
                                tmpMailboxValue = tmpMailboxValue & 0x001000FF;
                                mailboxValue = mailboxValue | tmpMailboxValue;
                            }
                        }

                        // For the core adaptive entry, bits 4 and 6 of the low byte are also set,
                        // on top of whatever the reply supplied there.
                        if (iSaveTunningConfigData.ApplicationId == 0x1100)
                            mailboxValue = mailboxValue | 0x50;

                        // One write per entry, issued after the merge. If an exception escapes
                        // here, the loop stops and the remaining entries are not written.
                        NativeYccMethods.WriteMSR(MSR_OVERCLOCKING_MAILBOX, ref mailboxValue);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
