/*
 * Sandy Bridge graphics support whose flow matches the Ivy Bridge class; only its six accepted
 * device/vendor dwords differ. The constructor detects the bus-0 display device and sets
 * Supported. GetFrequency combines the current-value and minimum-table reads from IntelGPU, and
 * SetFrequency forwards the value to UpdateFrequency.
 */
using Interop.gbtlib;


namespace bralezo.Graphic
{
    internal class IntelGPUSandyBridge : IntelGPU
    {
        public IntelGPUSandyBridge()
        {
            try
            {
                m_gpuList.Add(0x1028086); //GT1
                m_gpuList.Add(0x1168086); //GT2
                m_gpuList.Add(0x1128086); //GT2
                m_gpuList.Add(0x1268086); //GT2
                m_gpuList.Add(0x1228086); //GT2
                m_gpuList.Add(0x10A8086); //GT1

                VendorID = 0;
                DeviceVendorID = 0;
                Supported = false;

                uint deviceVendorID;
                RetrieveDeviceVendorId(out deviceVendorID);

                VendorID = deviceVendorID & 0xFFFF;
                DeviceVendorID = deviceVendorID;
                // The full dword is compared, so a device that shares the vendor half but is
                // absent from the list leaves Supported false.
                Supported = CompareDeviceIdWithGpuList(deviceVendorID);
            }
            catch (System.Exception exp)
            {

                throw;
            }
        }

        public override void GetFrequency(out uint pClockValue, out IXTELIO_GPU_CLOCK_RANGES pClockRanges)
        {
            pClockValue = 0;
            pClockRanges.FrequencyMax = 0;
            pClockRanges.FrequencyMin = 0;
            pClockRanges.FrequencyDefault = 0;
            pClockRanges.StepSize = 0;

            try
            {
                // If discovery fails, pClockValue stays 0 here and that 0 also becomes the
                // reported maximum and default.
                RetrieveFrequency(out pClockValue);
                RetrieveFrequencyMin(out pClockRanges.FrequencyMin);

                pClockRanges.FrequencyMax = pClockValue;
                pClockRanges.FrequencyDefault = pClockValue;
                pClockRanges.StepSize = 1;

            }
            catch (System.Exception exp)
            {

                throw;
            }
        }

        public override void SetFrequency(uint clockValue)
        {
            try
            {
                UpdateFrequency(clockValue);
            }
            catch (System.Exception exp)
            {

                throw;
            }
        }
    }
}
