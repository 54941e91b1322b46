/*
 * A named List of SmartGuardianFanConfig, adding no members of its own.
 */
using System.Collections.Generic;
using Norrano.Xml;

namespace Norrano.EnvironemntControl.Sensor
{
    public class SmartGuardianFanConfigCollection : List<SmartGuardianFanConfig>
    {
    }
}
