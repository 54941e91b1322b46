/*
 * Wraps native NVAPI calls for one NVIDIA GPU handle and caches clock, voltage and power readings
 * in fields. Initial obtains the handle and loads the core and memory clock ranges. As the fields
 * they fill show, selector 1 returns the current value and selectors 2, 3 and 4 return minimum,
 * maximum and default. The clock and voltage setters turn an absolute target into an offset from
 * the cached default before calling the native modify functions, loading that default on demand.
 */
using Interop.gbtlib;
using System;

namespace bralezo.Graphic
{
    class NvidiaGPU
    {
        /// <summary>
        /// Zero until Initial runs; every native call receives this handle as it stands.
        /// </summary>
        IntPtr hGPU = IntPtr.Zero;
        int GPUClock = 0, GPUClockDefault = 0, GPUClockMax = 0, GPUClockMin = 0;
        int MemoryClock = 0, MemoryClockDefault = 0, MemoryClockMax = 0, MemoryClockMin = 0;
        /// <summary>
        /// The voltage and power caches are filled only by their own getters and _Info methods,
        /// never by Initial.
        /// </summary>
        int GPUVoltage = 0, GPUVoltageDefault = 0, GPUVoltageMax = 0, GPUVoltageMin = 0;
        int GPUPower = 0, GPUPowerDefault = 0, GPUPowerMax = 0, GPUPowerMin = 0;

        public void Initial(out uint result)
        {
            int returnValue = 0;
            bool Success = false;
            result = 0;

            // Success keeps the API result but is cleared below if any of the eight clock readings
            // is zero or negative. result is therefore 1 only when initialization and every
            // reading succeeded.
            Success = NativeNVAPIMethods.InitializeApi(out hGPU, out returnValue);

            int CoreClock = 2;
            GPUClockMin = NativeNVAPIMethods.GetGpuClock(hGPU, CoreClock);
            CoreClock = 3;
            GPUClockMax = NativeNVAPIMethods.GetGpuClock(hGPU, CoreClock);
            CoreClock = 4;
            GPUClockDefault = NativeNVAPIMethods.GetGpuClock(hGPU, CoreClock);
            this.GetCurrentCoreClock(out GPUClock);

            int MemClock = 2;
            MemoryClockMin = NativeNVAPIMethods.GetMemoryClock(hGPU, MemClock);
            MemClock = 3;
            MemoryClockMax = NativeNVAPIMethods.GetMemoryClock(hGPU, MemClock);
            MemClock = 4;
            MemoryClockDefault = NativeNVAPIMethods.GetMemoryClock(hGPU, MemClock);
            this.GetCurrentMemoryClock(out MemoryClock); //Set current memory clock


            if (GPUClockMin <= 0 || GPUClockMax <= 0 || GPUClockDefault <= 0 || GPUClock <= 0 ||
               MemoryClockMin <= 0 || MemoryClockMax <= 0 || MemoryClockDefault <= 0 || MemoryClock <= 0)
            {
                Success = false;
            }

            if (Success)
            {
                result = 1;
            }
        }

        public void SetNewCoreClock(int Frequency)
        {
            int NewClock = 0;
            if (GPUClockDefault == 0)
            {
                int StepSize = 0;
                GetGPUClock_Info(out GPUClockDefault, out GPUClockMax, out GPUClockMin, out StepSize);
            }
            // Example: with a cached default of 1000, a request of 1100 sends +100 and a request
            // of 900 sends -100. The default is fetched only while it is still 0.
            NewClock = (Frequency - GPUClockDefault);
            NativeNVAPIMethods.ModifyGpuClock(hGPU, (int)NewClock);
        }

        public void SetNewMemoryClock(int Frequency)
        {
            int NewClock = 0;
            if (MemoryClockDefault == 0)
            {
                int StepSize = 0;
                GetMemoryClock_Info(out MemoryClockDefault, out MemoryClockMax, out MemoryClockMin, out StepSize);
            }
            // Same offset scheme as the core clock, measured from the memory clock default.
            NewClock = (Frequency - MemoryClockDefault);
            NativeNVAPIMethods.ModifyMemClock(hGPU, (int)NewClock);
        }

        public void SetNewCoreVoltage(int Voltage)
        {
            int NewVoltage = 0;
            if (GPUVoltageDefault == 0)
            {
                int StepSize = 0;
                GetCoreVoltage_Info(out GPUVoltageDefault, out GPUVoltageMax, out GPUVoltageMin, out StepSize);
            }
            // Also an offset from the default; a default that reads back as 0 is fetched again on
            // every call.
            NewVoltage = (Voltage - GPUVoltageDefault);
            NativeNVAPIMethods.ModifyGpuVol(hGPU, (int)NewVoltage);
        }

        public void SetNewPower(int PowerPercentage)
        {
            int NewPower = 0;
            // Unlike the other setters, this refresh depends on the requested value being 0, and
            // the fetched range is not used. The percentage reaches SetPowerCap unchanged, as an
            // absolute value.
            if (PowerPercentage == 0)
            {
                int StepSize = 0;
                GetPower_Info(out GPUPowerDefault, out GPUPowerMax, out GPUPowerMin, out StepSize);
            }
            NewPower = (PowerPercentage);
            NativeNVAPIMethods.SetPowerCap(hGPU, (int)NewPower);
        }

        /// <summary>
        /// Selector 1 reads the current value and also stores it in the matching field; the other
        /// three getters follow the same pattern.
        /// </summary>
        public void GetCurrentCoreClock(out int Frequency)
        {
            int CoreClock = 1;
            GPUClock = NativeNVAPIMethods.GetGpuClock(hGPU, CoreClock);
            Frequency = GPUClock;
        }

        public void GetCurrentMemoryClock(out int Frequency)
        {
            int CoreClock = 1;
            MemoryClock = NativeNVAPIMethods.GetMemoryClock(hGPU, CoreClock);
            Frequency = MemoryClock;
        }

        public void GetCurrentCoreVoltage(out int Voltage)
        {
            int CoreVol = 1;
            GPUVoltage = NativeNVAPIMethods.GetGpuVoltage(hGPU, CoreVol);
            Voltage = GPUVoltage;
        }

        public void GetCurrentPower(out int PowerPercentage)
        {
            int CoreVol = 1;
            GPUPower = NativeNVAPIMethods.GetPowerInfo(hGPU, CoreVol);
            PowerPercentage = GPUPower;
        }

        /// <summary>
        /// Re-reads minimum, maximum and default with selectors 2, 3 and 4, updates the cached
        /// fields and reports a fixed step of 1. The three _Info methods below repeat this for
        /// memory clock, voltage and power.
        /// </summary>
        public void GetGPUClock_Info(out int FrequencyDefault, out int FrequencyMax, out int FrequencyMin, out int StepSize)
        {
            int CoreClock = 2;
            GPUClockMin = NativeNVAPIMethods.GetGpuClock(hGPU, CoreClock);
            CoreClock = 3;
            GPUClockMax = NativeNVAPIMethods.GetGpuClock(hGPU, CoreClock);
            CoreClock = 4;
            GPUClockDefault = NativeNVAPIMethods.GetGpuClock(hGPU, CoreClock);

            FrequencyDefault = GPUClockDefault;
            FrequencyMax = GPUClockMax;
            FrequencyMin = GPUClockMin;
            StepSize = 1;
        }

        public void GetMemoryClock_Info(out int FrequencyDefault, out int FrequencyMax, out int FrequencyMin, out int StepSize)
        {
            int CoreClock = 2;
            MemoryClockMin = NativeNVAPIMethods.GetMemoryClock(hGPU, CoreClock);
            CoreClock = 3;
            MemoryClockMax = NativeNVAPIMethods.GetMemoryClock(hGPU, CoreClock);
            CoreClock = 4;
            MemoryClockDefault = NativeNVAPIMethods.GetMemoryClock(hGPU, CoreClock);

            FrequencyDefault = MemoryClockDefault;
            FrequencyMax = MemoryClockMax;
            FrequencyMin = MemoryClockMin;
            StepSize = 1;
        }

        public void GetCoreVoltage_Info(out int VoltageDefault, out int VoltageMax, out int VoltageMin, out int StepSize)
        {
            int CoreVol = 2;
            GPUVoltageMin = NativeNVAPIMethods.GetGpuVoltage(hGPU, CoreVol);
            CoreVol = 3;
            GPUVoltageMax = NativeNVAPIMethods.GetGpuVoltage(hGPU, CoreVol);
            CoreVol = 4;
            GPUVoltageDefault = NativeNVAPIMethods.GetGpuVoltage(hGPU, CoreVol);

            VoltageDefault = GPUVoltageDefault;
            VoltageMax = GPUVoltageMax;
            VoltageMin = GPUVoltageMin;
            StepSize = 1;
        }
        public void GetPower_Info(out int PowerDefault, out int PowerMax, out int PowerMin, out int StepSize)
        {
            int CoreVol = 2;
            GPUPowerMin = NativeNVAPIMethods.GetPowerInfo(hGPU, CoreVol);
            CoreVol = 3;
            GPUPowerMax = NativeNVAPIMethods.GetPowerInfo(hGPU, CoreVol);
            CoreVol = 4;
            GPUPowerDefault = NativeNVAPIMethods.GetPowerInfo(hGPU, CoreVol);

            PowerDefault = GPUPowerDefault;
            PowerMax = GPUPowerMax;
            PowerMin = GPUPowerMin;
            StepSize = 1;
        }
    }
}
