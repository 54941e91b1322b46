/*
 * Categories of system information, numbered 0 to 3 in declaration order.
 */
using System;

namespace Norrano.EnvironemntControl.Mainboard
{
    public enum SystemInformationType
    {
        Clock,
        Processor,
        Motherboard,
        Memory
    }
}
