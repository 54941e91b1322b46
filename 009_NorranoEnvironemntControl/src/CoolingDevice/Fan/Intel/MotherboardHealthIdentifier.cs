/*
 * Works out which supported Intel board group the machine belongs to, as a
 * MotherboardHealthIdentification value. GetGroupNumber first asks the base class for a numeric
 * group and accepts it only when it is nonzero and in the supported list. Failing that, it
 * compares the motherboard model name with one known model. Any exception yields MHID_Unknown.
 */
using System.Management;

using Norrano.EnvironemntControl.Sensor;
using Norrano.EnvironemntControl.Processor;


namespace Norrano.EnvironemntControl.CoolingDevice.Fan.Intel
{
    internal class MotherboardHealthIdentifier : MotherboardHealthIdentifierBase
    {
        /// <summary>
        /// Compared case-insensitively with the whole model string; a match maps to MHID_F001.
        /// </summary>
        private const string STR_MODEL_G1_SNIPER_B6 = "G1.Sniper B6";

        public MotherboardHealthIdentifier()
            : base()
        {
            Vendor = ProcessorVendors.Intel;
        }

        public void GetGroupNumber(out MotherboardHealthIdentification pGroupNumber)
        {
            uint groupNumber = 0;
            MotherboardHealthIdentification mbIdentification = MotherboardHealthIdentification.MHID_Unknown;

            pGroupNumber = MotherboardHealthIdentification.MHID_Unknown;

            try
            {
                RetrieveGroupNumber(out groupNumber);
                // Zero means no group number. A nonzero value outside the supported list is also
                // rejected and falls through to the model lookup.
                if ((groupNumber > 0) && (this.IsSupport((uint)groupNumber) == true))
                {
                    mbIdentification = (MotherboardHealthIdentification)groupNumber;
                    CheckSupport(mbIdentification);
                    pGroupNumber = mbIdentification;
                }
            }
            catch
            {
                pGroupNumber = MotherboardHealthIdentification.MHID_Unknown;
            }

            if (pGroupNumber != MotherboardHealthIdentification.MHID_Unknown)
            {
                return;
            }

            try
            {
                // The motherboard info object is created on first use and reused by later calls.
                if (m_motherboardInfo == null)
                {
                    m_motherboardInfo = new Mainboard.Motherboard();
                }
                RetrieveGroupNumber(m_motherboardInfo.Model, out pGroupNumber);
            }
            catch
            {
                pGroupNumber = MotherboardHealthIdentification.MHID_Unknown;
            }
        }

        public override bool IsSupport(uint groupNumber)
        {
            bool bRet = false;
            MotherboardHealthIdentification vHealthIdentification = MotherboardHealthIdentification.MHID_Unknown;

            try
            {
                vHealthIdentification = (MotherboardHealthIdentification)groupNumber;
                bRet = CheckSupport(vHealthIdentification);
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        public bool IsSupport(MotherboardHealthIdentification groupNumber)
        {
            return CheckSupport(groupNumber);
        }

        private void RetrieveGroupNumber(string motherboardModel, out MotherboardHealthIdentification pGroupNumber)
        {
            pGroupNumber = MotherboardHealthIdentification.MHID_Unknown;
            // A null or empty model leaves the result at MHID_Unknown.
            if (string.IsNullOrEmpty(motherboardModel))
            {
                return;
            }

            if (string.Compare(motherboardModel, STR_MODEL_G1_SNIPER_B6, true) == 0)
            {
                pGroupNumber = MotherboardHealthIdentification.MHID_F001;
            }
        }

        /// <summary>
        /// Accepts A001 to A003, B001 to B003, C001 to C003, D001 and F001. E-series identifiers
        /// and any other value give false, so the numeric path never yields an E-series identifier.
        /// </summary>
        private bool CheckSupport(MotherboardHealthIdentification healthid)
        {
            bool bRet;
            switch (healthid)
            {
                case MotherboardHealthIdentification.MHID_A001:
                case MotherboardHealthIdentification.MHID_A002:
                case MotherboardHealthIdentification.MHID_A003:
                case MotherboardHealthIdentification.MHID_B001:
                case MotherboardHealthIdentification.MHID_B002:
                case MotherboardHealthIdentification.MHID_B003:
                case MotherboardHealthIdentification.MHID_C001:
                case MotherboardHealthIdentification.MHID_C002:
                case MotherboardHealthIdentification.MHID_C003:
                case MotherboardHealthIdentification.MHID_D001:
                case MotherboardHealthIdentification.MHID_F001:
                    {
                        bRet = true;
                    }
                    break;

                default:
                    {
                        bRet = false;
                    }
                    break;
            }


            return bRet;
        }
    }
}
