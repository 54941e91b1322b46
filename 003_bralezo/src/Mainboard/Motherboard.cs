/*
 * Identifies the board. The constructor gets model and BIOS version through BdrStructure, reads a
 * 32-bit identifier from PCI configuration space, maps it to a SeriesChipsets value, and fills the
 * list that IsSupportAutoTuning checks against. RetrieveMotherboardSeriesNumber does a fresh
 * hardware read on each call, so GetSeriesChipsets and IsSupportAutoTuning read the hardware again
 * instead of using SeriesNumber.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Interop.gbtlib;
using ezflib;
using Norrano.EnvironemntControl.Mainboard;

namespace bralezo.Mainboard
{
    class Motherboard
    {
        private const UInt32 VAL_Z87SERIES = 0x8C448086; // Intel Z87 Series.
        private const UInt32 VAL_Z85SERIES = 0x8C468086; // Intel Z85 Series.
        private const UInt32 VAL_H81SERIES = 0x8C5C8086; // Intel H81 Series.
        private const UInt32 VAL_H86SERIES = 0x8C498086; // Intel H86 Series.
        private const UInt32 VAL_H87SERIES = 0x8C4A8086; // Intel H87 Series.
        private const UInt32 VAL_Q85SERIES = 0x8C4C8086; // Intel Q85 Series.
        private const UInt32 VAL_Q87SERIES = 0x8C4E8086; // Intel Q87 Series.
        private const UInt32 VAL_B85SERIES = 0x8C508086; // Intel B85 Series.

        private const UInt32 VAL_X79SERIES = 0x1D418086; // Intel X79 Series.
        /// <summary>
        /// Filled by InitAutoTuningVariables during construction and only read afterwards.
        /// </summary>
        private List<UInt32> m_autoTuningSupportList = null;

        /// <summary>
        /// Order matters here: the chipset is derived from the series number just read. Any
        /// exception from the hardware read propagates out of the constructor.
        /// </summary>
        public Motherboard()
        {
            String boardModel;
            String boardBiosVersion;
            UInt32 boardSeriesNumber;
            SeriesChipsets chipsetInfo = SeriesChipsets.Unknow;

            RetrieveBoardInfo(out boardModel, out boardBiosVersion);

            BiosVersion = boardBiosVersion;
            Model = boardModel;
            RetrieveMotherboardSeriesNumber(out boardSeriesNumber);
            SeriesNumber = boardSeriesNumber;
            RetrieveChipsetInfo(boardSeriesNumber, out chipsetInfo);
            Chipset = chipsetInfo;

            InitAutoTuningVariables();
        }

        public String Model
        {
            get;
            // Set only from inside the class or a derived class.
            protected set;
        }

        public String BiosVersion
        {
            get;
            protected set;
        }

        public UInt32 SeriesNumber
        {
            get;
            protected set;
        } 

        public SeriesChipsets Chipset
        {
            get;
            protected set;
        }

        /// <summary>
        /// Any exception during the check is swallowed, so failures report false rather than
        /// throwing.
        /// </summary>
        public Boolean IsSupportAutoTuning()
        {
            Boolean isSupported = false;

            try
            {
                CheckAutoTuningSupportStatus(out isSupported);
            }
            catch (Exception )
            {
            }

            return isSupported;
        }

        /// <summary>
        /// Static, so it needs no instance and skips the model and BIOS lookup. It still performs
        /// its own PCI read.
        /// </summary>
        public static void GetSeriesChipsets(ref SeriesChipsets pChipsetInfo)
        {
            UInt32 boardSeriesNumber = 0;
            SeriesChipsets chipsetInfo = SeriesChipsets.Unknow;

            pChipsetInfo = SeriesChipsets.Unknow;

            RetrieveMotherboardSeriesNumber(out boardSeriesNumber);
            RetrieveChipsetInfo(boardSeriesNumber, out chipsetInfo);

            pChipsetInfo = chipsetInfo;
        }

        /// <summary>
        /// The list is cleared before filling, so repeated calls do not duplicate entries; it ends
        /// with five values.
        /// </summary>
        private void InitAutoTuningVariables()
        {
            if (m_autoTuningSupportList == null)
                m_autoTuningSupportList = new List<UInt32>();

            if (m_autoTuningSupportList.Count > 0)
                m_autoTuningSupportList.Clear();

            m_autoTuningSupportList.Add(0x1E448086);
            m_autoTuningSupportList.Add(0x1E498086);
            m_autoTuningSupportList.Add(0x1E4A8086);
            m_autoTuningSupportList.Add(0x1E478086);
            m_autoTuningSupportList.Add(VAL_Z87SERIES);
        }

        private void RetrieveBiosVersion(out String pBiosVersion)
        {
            StringBuilder buffer = new StringBuilder(255);
            pBiosVersion = String.Empty;

            try
            {
                NativeMbApi.GBFunc(16, 0, "", buffer);
                pBiosVersion = buffer.ToString();
            }
            catch (Exception ) 
            {
                throw;
            }
        }

        private void RetrieveModel(out String pModel)
        {
            StringBuilder buffer = new StringBuilder(255);
            pModel = String.Empty;

            try
            {
                NativeMbApi.GBFunc(2, 0, "", buffer);
                pModel = buffer.ToString();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void RetrieveBoardInfo(out String pModel, out String pBiosVersion)
        {
            BdrStructure clsBdr = new BdrStructure();

            clsBdr.GetMotherboardInfo(out pModel, out pBiosVersion);
        }

        /// <summary>
        /// Any value with no matching branch, including 0, leaves the result Unknow.
        /// </summary>
        private static void RetrieveChipsetInfo(UInt32 seriesNumber, out SeriesChipsets pChipsetInfo)
        {
            pChipsetInfo = SeriesChipsets.Unknow;

            if (seriesNumber == 0)
                return;

            // Intel.
            if (seriesNumber == VAL_Z87SERIES)
                pChipsetInfo = SeriesChipsets.Intel_Z87Series;
            else if (seriesNumber == VAL_Z85SERIES)
                pChipsetInfo = SeriesChipsets.Intel_Z85Series;
            else if (seriesNumber == VAL_H81SERIES)
                pChipsetInfo = SeriesChipsets.Intel_H81Series;
            else if (seriesNumber == VAL_H86SERIES)
                pChipsetInfo = SeriesChipsets.Intel_H86Series;
            else if (seriesNumber == VAL_H87SERIES)
                pChipsetInfo = SeriesChipsets.Intel_H87Series;
            else if (seriesNumber == VAL_Q85SERIES)
                pChipsetInfo = SeriesChipsets.Intel_Q85Series;
            else if (seriesNumber == VAL_Q87SERIES)
                pChipsetInfo = SeriesChipsets.Intel_Q87Series;
            else if (seriesNumber == VAL_B85SERIES)
                pChipsetInfo = SeriesChipsets.Intel_B85Series;
        }

        private static void RetrieveMotherboardSeriesNumber(out UInt32 pSeriesNumber)
        {
            UInt32 command = 0;
            UInt32 pciBus = 0;
            UInt32 pciDev = 0;
            UInt32 pciFunc = 0;
            UInt32 pciReg = 0;
            // Bit 31 of a PCI configuration mechanism #1 address enables the access.
            const UInt32 enablePci = 0x80000000;
            UInt32 seriesNumber = 0;

            try
            {
                pSeriesNumber = 0;

                pciBus = 0;
                pciDev = (0x1F);
                pciFunc = (0);
                pciReg = (0);

                command = enablePci;
                // Bus, device, function and register go to bits 16, 11, 8 and 0. With bus 0,
                // device 0x1F, function 0 and register 0 the command is 0x8000F800.
                command |= pciBus << 16 | pciDev << 11 | pciFunc << 8 | pciReg;

                // The address must be written to port 0xCF8 before the dword at port 0xCFC is
                // read. Register 0 holds the vendor ID in its low 16 bits and the device ID in its
                // high 16 bits, and the whole dword is compared against the constants above.
                NativeYccMethods.gb_outpd(0xCF8, command);
                seriesNumber = NativeYccMethods.gb_inpd(0xCFC);

                // A zero read leaves the output at 0, which RetrieveChipsetInfo maps to Unknow.
                if (seriesNumber == 0)
                    return;

                pSeriesNumber = seriesNumber;
            }
            catch (Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// An exact match of the freshly read identifier against the list gives true. An empty list
        /// or no match leaves false.
        /// </summary>
        private void CheckAutoTuningSupportStatus(out Boolean bSupported)
        {
            UInt32 seriesNumber = 0;
            bSupported = false;

            if ( m_autoTuningSupportList.Count == 0)
                return;

            try
            {
                RetrieveMotherboardSeriesNumber(out seriesNumber);

                foreach (UInt32 series in m_autoTuningSupportList)
                {
                    if (series == seriesNumber)
                    {
                        bSupported = true;
                        break;
                    }
                }
            }
            catch (Exception )
            {
                throw;
            }
        }
    }
}
