/*
 * Caches ATi clock values read through a native interop layer and forwards new clock values to it.
 * The native getters take a selector. In the calls here, 1 yields the current value, 2 the
 * minimum, 3 the maximum, 4 the default, and 5 the value reported as step size. Initial is the
 * only method that calls the native initialiser. The Info and GetCurrent methods re-query the
 * native layer on each call and overwrite the cached fields, so the fields hold only the last
 * values read.
 */
using System;

namespace bralezo.Graphic
{
    class AtiGPU : Hardware
    {
        /// <summary>
        /// Last values read from the native layer, refreshed by Initial, the Info methods and the
        /// GetCurrent methods.
        /// </summary>
        private Int32 GPUClock;
        private Int32 GPUClockDefault;
        private Int32 GPUClockMax;
        private Int32 GPUClockMin;
        private Int32 MemoryClock;
        private Int32 MemoryClockDefault;
        private Int32 MemoryClockMax;
        private Int32 MemoryClockMin;     
        private IntPtr hGPU = IntPtr.Zero;

        /// <summary>
        /// Sets result to 1 only when the native initialiser returns true and all ten queried
        /// values are positive. Otherwise result stays 0 and ExternalGPU treats the card as
        /// unsupported.
        /// </summary>
        public void Initial(out System.UInt32 result)
        {
            Boolean IsSuccessful = false;
            Int32 outType = 2;
            Int32 PanelNoNeed = 1;
            Int32 TempI = 1;

            result = 0;

            IsSuccessful = Interop.gbtlib.NativeATIAPIMethods.InitializeApi_ATi();

            // Get Core Clock Info
            outType = 2;
            this.GPUClockMin = Interop.gbtlib.NativeATIAPIMethods.GetGpuClock_ATi(outType);

            outType = 3;
            this.GPUClockMax = Interop.gbtlib.NativeATIAPIMethods.GetGpuClock_ATi(outType);

            outType = 4;
            this.GPUClockDefault = Interop.gbtlib.NativeATIAPIMethods.GetGpuClock_ATi(outType);

            outType = 5;
            // Selector 5 is the value GetGPUClock_Info reports as step size; here it only takes
            // part in the positivity check.
            PanelNoNeed = Interop.gbtlib.NativeATIAPIMethods.GetGpuClock_ATi(outType);

            this.GetCurrentCoreClock(out this.GPUClock);

            // Get Mmemory Clock Info
            outType = 2;
            this.MemoryClockMin = Interop.gbtlib.NativeATIAPIMethods.GetMemoryClock_ATi(outType);

            outType = 3;
            this.MemoryClockMax = Interop.gbtlib.NativeATIAPIMethods.GetMemoryClock_ATi(outType);

            outType = 4;
            this.MemoryClockDefault = Interop.gbtlib.NativeATIAPIMethods.GetMemoryClock_ATi(outType);

            outType = 5;
            TempI = Interop.gbtlib.NativeATIAPIMethods.GetMemoryClock_ATi(outType);

            this.GetCurrentMemoryClock(out this.MemoryClock);

            if (GPUClockMin <= 0 ||
                GPUClockMax <= 0 ||
                GPUClockDefault <= 0 || 
                PanelNoNeed <= 0 ||                     
                GPUClock <= 0 ||

                MemoryClockMin <= 0 ||
                MemoryClockMax <= 0 ||
                MemoryClockDefault <= 0 ||
                TempI <= 0 ||
                MemoryClock <= 0)
                IsSuccessful = false;

            if (IsSuccessful)            
                result = 1;
        }

        /// <summary>
        /// Refreshes the cached core clock range when the cached default is 0, then forwards the
        /// requested value as given to the native setter.
        /// </summary>
        public void SetNewCoreClock(int Frequency)
        {
            int temp = 0;

            if(this.GPUClockDefault == 0)
            {
                int PanelNoNeed = 0;
                this.GetGPUClock_Info(out this.GPUClockDefault, out this.GPUClockMax, out this.GPUClockMin, out PanelNoNeed);                                
            }

            temp = Frequency;
            Interop.gbtlib.NativeATIAPIMethods.ModifyGpuClock(temp);
        }

        public void SetNewMemoryClock(int Frequency)
        {
            int temp = 0;

            if (this.MemoryClockDefault == 0)
            {
                int TempI = 0;
                this.GetMemoryClock_Info(out this.MemoryClockDefault, out this.MemoryClockMax, out this.MemoryClockMin, out TempI);
            }

            temp = Frequency;
            Interop.gbtlib.NativeATIAPIMethods.ModifyMemoryClock(temp);
        }

        /// <summary>
        /// Selector 1 returns the live value, which also replaces the cached GPUClock.
        /// </summary>
        public void GetCurrentCoreClock(out Int32 Frequency)
        {
            Int32 outType = 1;
            this.GPUClock = Interop.gbtlib.NativeATIAPIMethods.GetGpuClock_ATi(outType);
            Frequency = this.GPUClock;
        }

        public void GetCurrentMemoryClock(out Int32 Frequency)
        {
            Int32 outType = 1;
            this.MemoryClock = Interop.gbtlib.NativeATIAPIMethods.GetMemoryClock_ATi(outType);
            Frequency = this.MemoryClock;
        }

        /// <summary>
        /// Re-reads four values and substitutes fallbacks for zeros: a default of 0 becomes 1000,
        /// maximum and minimum fall back to the raw default, and a step of 0 becomes 1. Example:
        /// four reads of 0 report default 1000, max 0, min 0 and step 1. ExternalGPU accepts that
        /// as a range from 0 to 0.
        /// </summary>
        public void GetGPUClock_Info(out Int32 FrequencyDefault, out Int32 FrequencyMax, out Int32 FrequencyMin, out Int32 StepSize)
        {
            Int32 outType = 2;
            Int32 TempI = 1;

            this.GPUClockMin = Interop.gbtlib.NativeATIAPIMethods.GetGpuClock_ATi(outType);            

            outType = 3;
            this.GPUClockMax = Interop.gbtlib.NativeATIAPIMethods.GetGpuClock_ATi(outType);            

            outType = 4;
            this.GPUClockDefault = Interop.gbtlib.NativeATIAPIMethods.GetGpuClock_ATi(outType);
            

            outType = 5;
            TempI = Interop.gbtlib.NativeATIAPIMethods.GetGpuClock_ATi(outType);
            

            if (GPUClockDefault != 0)            
                FrequencyDefault = GPUClockDefault ;            
            else            
                FrequencyDefault = 1000 ;            

            if (GPUClockMax != 0)            
                FrequencyMax = GPUClockMax;            
            else            
                FrequencyMax = GPUClockDefault;            

            if (GPUClockMin != 0)            
                FrequencyMin = GPUClockMin;
            else            
                FrequencyMin = GPUClockDefault;
            

            if (TempI != 0)            
                StepSize = TempI;            
            else            
                StepSize = 1;         
        }

        /// <summary>
        /// Uses the same zero fallbacks as the core clock info, except that a nonzero default is
        /// reported as the minimum. Example: min 300 and default 1750 report a default of 300.
        /// </summary>
        public void GetMemoryClock_Info(out Int32 FrequencyDefault, out Int32 FrequencyMax, out Int32 FrequencyMin, out Int32 StepSize)
        {
            Int32 outType = 2;
            Int32 TempI = 1;

            this.MemoryClockMin = Interop.gbtlib.NativeATIAPIMethods.GetMemoryClock_ATi(outType);

            outType = 3;
            this.MemoryClockMax = Interop.gbtlib.NativeATIAPIMethods.GetMemoryClock_ATi(outType);

            outType = 4;
            this.MemoryClockDefault = Interop.gbtlib.NativeATIAPIMethods.GetMemoryClock_ATi(outType);


            outType = 5;
            TempI = Interop.gbtlib.NativeATIAPIMethods.GetMemoryClock_ATi(outType);


            // Since all devices have only 1 clock. chang to Min Clock as MemoryClockDefault
            if (MemoryClockDefault != 0)
                FrequencyDefault = MemoryClockMin;
            else
                FrequencyDefault = 1000;

            if (MemoryClockMax != 0)
                FrequencyMax = MemoryClockMax;
            else
                FrequencyMax = MemoryClockDefault;

            if (MemoryClockMin != 0)
                FrequencyMin = MemoryClockMin;
            else
                FrequencyMin = MemoryClockDefault;


            if (TempI != 0)
                StepSize = TempI;
            else
                StepSize = 1;
        }
    }
}
