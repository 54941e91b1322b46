/*
 * Haswell graphics support that identifies the GPU through the base class's bus-0 scan and then
 * uses the CPU overclocking mailbox instead of the memory-mapped interface. The constructor
 * accepts a single device/vendor dword, and only a match creates the mailbox manager. While the
 * manager is null, both overrides do nothing beyond zeroing their outputs. Reads and writes target
 * the voltage/frequency override definition of domain 1.
 */
using bralezo.CPU;
using Interop.gbtlib;


namespace bralezo.Graphic
{
    internal class IntelGPUHaswell : IntelGPU
    {
        private const uint MSR_OVERCLOCKING_MAILBOX = 0x150;
       
        /// <summary>
        /// Null whenever the detected GPU is not in the list; both frequency methods test this
        /// rather than Supported.
        /// </summary>
        private IntelCpuMailbox m_mailboxMgr;

        public IntelGPUHaswell()
        {
            try
            {
                m_gpuList.Add(0x4128086);

                VendorID = 0;
                DeviceVendorID = 0;
                Supported = false;

                uint deviceVendorID;
                RetrieveDeviceVendorId(out deviceVendorID);

                VendorID = deviceVendorID & 0xFFFF;
                DeviceVendorID = deviceVendorID;
                Supported = CompareDeviceIdWithGpuList(deviceVendorID);

                if (Supported == false)
                {
                    return;
                }

                m_mailboxMgr = new IntelCpuMailbox();
            }
            catch (System.Exception exp)
            {

                throw;
            }
        }

        public override void GetFrequency(out uint pClockValue, out IXTELIO_GPU_CLOCK_RANGES pClockRanges)
        {
            VolFreqOverrideParameter pParameter = new VolFreqOverrideParameter();
            pClockValue = 0;
            pClockRanges.FrequencyMax = 0;
            pClockRanges.FrequencyMin = 0;
            pClockRanges.FrequencyDefault = 0;
            pClockRanges.StepSize = 0;

            if (m_mailboxMgr == null)
            {
                return;
            }

            try
            {
                pParameter.Command = OC_MAILBOX_COMMAND.OC_VOLTAGE_FREQUENCY_OVERRIDE_DEFINITION_READ;
                pParameter.DomainId = 1;
                m_mailboxMgr.GetGraphicVolFreqOverrideDefinition(ref pParameter);
                pClockValue = pParameter.MaxOcRatio;
                // Only the clock value (MaxOcRatio) and a step of 1 are filled; minimum, maximum
                // and default stay 0 on this path.
                pClockRanges.StepSize = 1;
            }
            catch (System.Exception exp)
            {

                throw;
            }
        }

        public override void SetFrequency(uint clockValue)
        {
            VolFreqOverrideParameter pParameter = new VolFreqOverrideParameter();

            if (m_mailboxMgr == null)
            {
                return;
            }

            try
            {
                pParameter.Command = OC_MAILBOX_COMMAND.OC_VOLTAGE_FREQUENCY_OVERRIDE_DEFINITION_READ;
                pParameter.DomainId = 1;
                m_mailboxMgr.GetGraphicVolFreqOverrideDefinition(ref pParameter);
                // Read-modify-write: the definition just read is sent back with only the command
                // and MaxOcRatio changed, so its other fields keep their current values.
                pParameter.Command = OC_MAILBOX_COMMAND.OC_VOLTAGE_FREQUENCY_OVERRIDE_DEFINITION_WRITE;
                pParameter.MaxOcRatio = clockValue;
                m_mailboxMgr.SetGraphicVolFreqOverrideDefinition(ref pParameter);
            }
            catch (System.Exception exp)
            {

                throw;
            }
        }
    }
}
