// Stand-in for the power settings that Norrano.AutoGreen asks: whether waking the computer asks
// for a password, from the PowerScheme entry of the simulated machine file.
using Interop.gbtlib;

namespace Norrano.AutoGreen.PowerSchemes
{
    public class PowerCfg
    {
        public bool IsRequirePasswordOnWakeup()
        {
            System.Xml.Linq.XElement scheme = Machine.Root.Element("PowerScheme");
            return scheme != null && (string)scheme.Attribute("requirePasswordOnWakeup") == "true";
        }
    }
}
