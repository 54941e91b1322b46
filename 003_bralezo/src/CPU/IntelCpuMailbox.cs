using System;
using Interop.gbtlib;

namespace bralezo.CPU
{
    /// <summary>
    /// The overclocking mailbox (MSR 0x150): one command is written with the run bit (63) and its
    /// reply read back. Fields: ratio bits 0-7, voltage target 8-18 (1/1024 V), target mode 20,
    /// voltage offset 21-31, command 32-39 (completion code in the reply), domain 40-47.
    /// </summary>
    internal class IntelCpuMailbox
    {
        private const uint MSR_OVERCLOCKING_MAILBOX = 0x150;

        public void GetGraphicVolFreqOverrideDefinition(ref VolFreqOverrideParameter pParameter)
        {
            Run(ref pParameter);
        }

        public void SetGraphicVolFreqOverrideDefinition(ref VolFreqOverrideParameter pParameter)
        {
            Run(ref pParameter);
        }

        private static void Run(ref VolFreqOverrideParameter pParameter)
        {
            ulong mailboxValue = (pParameter.MaxOcRatio & 0xFF)
                | ((ulong)(pParameter.VoltageTarget & 0x7FF) << 8)
                | ((ulong)(pParameter.VoltageTargetMode & 0x1) << 20)
                | ((ulong)(pParameter.VoltageOffset & 0x7FF) << 21)
                | ((ulong)pParameter.Command << 32)
                | ((ulong)(pParameter.DomainId & 0xFF) << 40)
                | (1UL << 63);
            NativeYccMethods.WriteMSR(MSR_OVERCLOCKING_MAILBOX, ref mailboxValue);
            NativeYccMethods.ReadMSR(MSR_OVERCLOCKING_MAILBOX, out mailboxValue);

            pParameter.MaxOcRatio = (UInt32)(mailboxValue & 0xFF);
            pParameter.VoltageTarget = (UInt32)((mailboxValue >> 8) & 0x7FF);
            pParameter.VoltageTargetMode = (UInt32)((mailboxValue >> 20) & 0x1);
            pParameter.VoltageOffset = (UInt32)((mailboxValue >> 21) & 0x7FF);
            pParameter.CompletionCode = ((mailboxValue >> 63) == 0) ? (OC_MAILBOX_COMPLETION_CODE)((mailboxValue >> 32) & 0xFF) : OC_MAILBOX_COMPLETION_CODE.OC_MAILBOX_COMPLETION_CODE_PASS;
        }
    }
}
