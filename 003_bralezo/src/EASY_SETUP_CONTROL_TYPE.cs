/*
 * Declares an internal enum of easy setup control kinds, numbered from zero.
 */
using System;

namespace bralezo
{
    enum EASY_SETUP_CONTROL_TYPE
    {
        BCLK,
        Memory,
        XMP,
        Ratio,
        TurboRatio,
        GFX,
        Voltage
    }
}
