/*
 * Plain holder for a board's model name and BIOS version strings, with no checks on either.
 */
using System;

namespace bralezo.Mainboard
{
    public class MotherboardInfo
    {
        public String Model
        {
            get;
            set;
        }

        public String BiosVersion
        {
            get;
            set;
        }
    }
}
