/*
 * Sensor chip identifiers stored as 16-bit values; Unknown is 0.
 */
using System;

namespace Norrano.EnvironemntControl.Sensor
{
    enum Chip : UInt16
    {
        Unknown = 0,
        IT8620E = 0x8620,
        IT8628E = 0x8628,
        IT8728F = 0x8728,
        IT8790F = 0x8790,
        IT8791E = 0x8733,
    }
}
