/*
 * Talks to Intel integrated graphics through the PCI configuration ports and a memory-mapped
 * overclocking interface. Subclasses fill m_gpuList with accepted device/vendor dwords.
 * RetrievePciAddress then scans configuration space for one of them, and RetrieveGttmmAddress
 * turns that function's base register into the interface address; both results are cached in
 * fields on the first read or write. Each frequency method maps one page at that address, puts a
 * command in dword 0, exchanges data through dword 1 and unmaps. RetrieveDeviceVendorId separately
 * finds a display-class function on bus 0 so subclasses can test support.
 */
using System.Collections.Generic;
using Interop.gbtlib;


namespace bralezo.Graphic
{
    internal class IntelGPU
    {
        /// <summary>
        /// Command words are written into dword 0 of the mapped interface; the reply or argument
        /// lives in dword 1.
        /// </summary>
        private const uint CMD_READ_MIN_FREQUENCY_TABLE = 0x80000009;
        private const uint CMD_WRITE_OVERCLOCK_PARAMS = 0x8000000B;
        private const uint CMD_READ_OVERCLOCK_PARAMS = 0x8000000C;

        /// <summary>
        /// Configuration-port address, already offset by 0x10, of the matched GPU. Zero means
        /// discovery has not succeeded, so the next public call repeats the scan.
        /// </summary>
        protected uint m_pciAddress;
        /// <summary>
        /// Physical address of the overclocking interface derived from m_pciAddress. Zero makes
        /// every read and write return without touching memory.
        /// </summary>
        protected uint m_gttmmAddress;
        /// <summary>
        /// Full configuration dwords (device id above vendor id) that subclasses accept. While this
        /// list is empty, discovery returns zero at once.
        /// </summary>
        protected List<uint> m_gpuList;

        public IntelGPU()
        {
            try
            {
                m_pciAddress = 0;
                m_gttmmAddress = 0;
                m_gpuList = new List<uint>();
                VendorID = 0;
                DeviceVendorID = 0;
                Supported = false;
            }
            catch (System.Exception exp)
            {
                
                throw;
            }
        }

        public virtual void GetFrequency(out uint pClockValue, out IXTELIO_GPU_CLOCK_RANGES pClockRanges)
        {
            pClockValue = 0;
            throw new System.NotSupportedException();
        }

        public virtual void SetFrequency(uint clockValue)
        {
            throw new System.NotSupportedException();
        }

        public unsafe void RetrieveFrequencyMin(out uint pClockValue)
        {
            uint* pLock = null;
            uint readData1 = 0;
            ulong result = 0;

            pClockValue = 0;


            // Lazy discovery runs only while no PCI address is cached, so a failed scan is
            // repeated on every call.
            if (m_pciAddress == 0)
            {
                m_pciAddress = RetrievePciAddress();
                m_gttmmAddress = RetrieveGttmmAddress(m_pciAddress);
            }

            try
            {
                // Maps one 4096-byte page at the OC interface address; if discovery failed this
                // address is zero and nothing is mapped.
                if (m_gttmmAddress == 0)
                {
                    return;
                }
                result = NativeYccMethods.MapMemEx((long)m_gttmmAddress, 4096);
                if (result == 0)
                {
                    return;
                }

                
                unsafe
                {
                    // Dword 0 receives the command and the 500 ms wait lets the interface answer.
                    // The answer is read from dword 1 and only its low byte is kept: a reply of
                    // 0x00001A2C gives 0x2C.
                    pLock = ((uint*)result);
                    *pLock = CMD_READ_MIN_FREQUENCY_TABLE;
                    //
                    //sleep 500 milliseconds
                    //
                    System.Threading.Thread.Sleep(500);

                    readData1 = *((uint*)pLock + 1);
                    pClockValue = readData1 & 0xFF;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                // The finally also runs for the early returns, so even when no interface was found
                // the call still waits 500 ms. A successful read takes about a second.
                if (result > 0)
                {
                    NativeYccMethods.UnMapMemEx(result);
                }
                System.Threading.Thread.Sleep(500);
            }
        }

        public unsafe void RetrieveFrequency(out uint pClockValue)
        {
            uint* pLock = null;
            uint readData1 = 0;
            ulong result = 0;

            pClockValue = 0;


            if (m_pciAddress == 0)
            {
                m_pciAddress = RetrievePciAddress();
                m_gttmmAddress = RetrieveGttmmAddress(m_pciAddress);
            }

            try
            {
                if (m_gttmmAddress == 0)
                {
                    return;
                }
                result = NativeYccMethods.MapMemEx((long)m_gttmmAddress, 4096);
                if (result == 0)
                {
                    return;
                }


                unsafe
                {
                    // Same exchange as RetrieveFrequencyMin but with the read-overclock-parameters
                    // command; the low byte of dword 1 is the current value.
                    pLock = ((uint*)result);
                    *pLock = CMD_READ_OVERCLOCK_PARAMS;
                    //
                    //sleep 500 milliseconds
                    //
                    System.Threading.Thread.Sleep(500);

                    readData1 = *((uint*)pLock + 1);
                    pClockValue = readData1 & 0xFF;

                }
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                if (result > 0)
                {
                    NativeYccMethods.UnMapMemEx(result);
                }
                System.Threading.Thread.Sleep(500);
            }
        }

        public unsafe void UpdateFrequency(uint clockValue)
        {
            uint* pLock = null;
            ulong result = 0;


            if (m_pciAddress == 0)
            {
                m_pciAddress = RetrievePciAddress();
                m_gttmmAddress = RetrieveGttmmAddress(m_pciAddress);
            }

            try
            {
                if (m_gttmmAddress == 0)
                {
                    return;
                }
                result = NativeYccMethods.MapMemEx((long)m_gttmmAddress, 4096);
                if (result == 0)
                {
                    return;
                }


                unsafe
                {
                    //
                    //1. Set clock volume.
                    //
                    pLock = ((uint*)result);
                    // The value goes into dword 1 before the command word is written to dword 0,
                    // so the argument is already in place when the command is issued.
                    pLock = pLock + 1;
                    *pLock = clockValue;
                    //
                    //2. Set Update command
                    //
                    pLock = ((uint*)result);
                    *pLock = CMD_WRITE_OVERCLOCK_PARAMS;

                }
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                // Unmaps without the trailing sleep that the two read paths use.
                if (result > 0)
                {
                    NativeYccMethods.UnMapMemEx(result);
                }
            }
        }

        /// <summary>
        /// Reads the dword at the given configuration address, clears its low 16 bits and adds
        /// 0x138124. For example, a read of 0xF7C00004 becomes 0xF7C00000 + 0x138124 = 0xF7D38124.
        /// A zero address or a zero read yields zero, which callers treat as no interface.
        /// </summary>
        protected uint RetrieveGttmmAddress(uint pciAddress)
        {
            uint gttmmAddress = 0;
            uint readValue = 0;

            if (pciAddress == 0)
            {
                return gttmmAddress;
            }
            try
            {
                NativeYccMethods.gb_outpd(0xCF8, pciAddress);
                readValue = NativeYccMethods.gb_inpd(0xCFC);

                if (readValue == 0)
                {
                    return gttmmAddress;
                }
                //
                //Clear bits 0-15 to get the GTTMM base address.
                //
                readValue = readValue & 0xFFFF0000;
                //
                //Base address + 0x138124 = address of OC interface.
                //
                readValue = readValue + 0x138124;
                gttmmAddress = readValue;
            }
            catch (System.Exception)
            {
                throw;
            }
            return gttmmAddress;
        }

        /// <summary>
        /// Writes a composed address to port 0xCF8 and reads the dword back from 0xCFC, stopping at
        /// the first value found in m_gpuList. It returns that address plus 0x10, or zero when
        /// nothing matches or the list is empty. The worst case is 256 × 16 × 8 = 32768 probes, and
        /// the checks after each inner loop carry the break outward.
        /// </summary>
        protected uint RetrievePciAddress()
        {
            uint pciAddress = 0;
            uint addresspre = 0;
            uint pciEnable = 0x80000000;  //(1<<31)
            uint deviceId = 0;

            if (m_gpuList.Count == 0)
            {
                return pciAddress;
            }

            try
            {
                for (uint deviceNum = 0; deviceNum <= 0xFF; deviceNum++)
                {
                    for (uint funcNum = 0; funcNum <= 0x0F; funcNum++)
                    {
                        for (uint reg = 0; reg <= 0x07; reg++)
                        {
                            addresspre = pciEnable;
                            // Example: deviceNum 0, funcNum 2 and reg 0 give 0x80000000 | 0x1000 =
                            // 0x80001000, and a match there returns 0x80001010.
                            addresspre |= deviceNum << 15;
                            addresspre |= funcNum << 11;
                            addresspre |= reg << 8;
                            NativeYccMethods.gb_outpd(0xCF8, addresspre);

                            deviceId = NativeYccMethods.gb_inpd(0xCFC);
                            if (CompareDeviceIdWithGpuList(deviceId))
                            {
                                pciAddress = addresspre + 0x10;
                                break;
                            }
                        }
                        if (pciAddress > 0)
                        {
                            break;
                        }
                    }
                    if (pciAddress > 0)
                    {
                        break;
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }

            return pciAddress;
        }

        /// <summary>
        /// Probes bus 0, devices 0–15 and functions 0–7 at register 0x08, whose top byte is the
        /// base class. On a 0x03 match it rereads register 0x00 to get the device/vendor dword. The
        /// result is zero when no display-class function is found.
        /// </summary>
        protected void RetrieveDeviceVendorId(out uint pDeviceVendorId)
        {
            uint pciAddress = 0;
            uint pciEnable = 0x80000000;  //(1<<31)
            uint readValue = 0;
            uint deviceVendorId = 0;
            uint displayBaseClass = 0x03;

            try
            {
                pDeviceVendorId = deviceVendorId;
                for (uint bus = 0; bus < 1; bus++)
                {
                    for (uint deviceNum = 0; deviceNum <= 0x0F; deviceNum++)
                    {
                        for (uint fuctionNum = 0; fuctionNum <= 0x07; fuctionNum++)
                        {

                            pciAddress = pciEnable;
                            pciAddress |= ((bus << 16) |
                                            (deviceNum << 11) |
                                            (fuctionNum << 8) |
                                            0x08);
                            NativeYccMethods.gb_outpd(0xCF8, pciAddress);

                            readValue = NativeYccMethods.gb_inpd(0xCFC);
                            // Example: a class dword of 0x03000009 shifts to 0x03 and matches,
                            // while an empty slot reading 0xFFFFFFFF shifts to 0xFF and does not.
                            readValue = readValue >> 24;
                            if (readValue == displayBaseClass)
                            {
                                pciAddress -= 0x08;
                                NativeYccMethods.gb_outpd(0xCF8, pciAddress);
                                deviceVendorId = NativeYccMethods.gb_inpd(0xCFC);
                                // This break leaves only the function loop and the device loop
                                // keeps scanning. When several display-class functions exist, the
                                // last one found on bus 0 is kept.
                                break;
                            }
                        }
                    }
                    if (deviceVendorId > 0)
                    {
                        break;
                    }
                }

                pDeviceVendorId = deviceVendorId;

            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Linear search for an exact match of the whole dword, so both the device half and the
        /// vendor half must agree. An empty list returns false.
        /// </summary>
        protected bool CompareDeviceIdWithGpuList(uint deviceId)
        {
            bool isEqual = false;

            if (m_gpuList.Count == 0)
            {
                return isEqual;
            }

            foreach (var gpu in m_gpuList)
            {
                if (deviceId == gpu)
                {
                    isEqual = true;
                    break;
                }
            }

            return isEqual;
        }

        #region Properties

        /// <summary>
        /// VendorID is the low 16 bits of DeviceVendorID, which is the full dword read from
        /// register 0x00. Supported says whether that dword appears in m_gpuList. Subclass
        /// constructors set all three.
        /// </summary>
        public uint VendorID { get; protected set; }
        public uint DeviceVendorID { get; protected set; }
        public bool Supported { get; protected set; }

        #endregion
    }
}
