// Stand-in for the Bluetooth radio library that Norrano.AutoGreen.BluetoothControl calls: the
// radio and the devices it sees are the Bluetooth entry of the simulated machine file (dongle,
// Device name/address/paired). Authenticating a device pairs it, for the life of the process.
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Interop.gbtlib;

namespace Norrano.AutoGreen.NativeAPI
{
    public enum BtFunction
    {
        BTS_GIGA_CORE_EXIST,
        BTS_REMOTE_DEVICE_COUNTS,
        BTS_GIGA_AUTH_DEVICE,
        BTS_GET_DEVICE_NAME,
        BTS_GET_DEVICE_ADDRESS,
        BTS_GET_DEVICE_STATE
    }

    public enum BtAuthenticationResult
    {
        BTS_AUTHENTICATE_SUCCESS = 0,
        BTS_AUTHENTICATE_FAILED = 1
    }

    public static class NativeBtSocket
    {
        /// <summary>
        /// CORE_EXIST: 1 with a radio; DEVICE_COUNTS: the devices seen; GET_DEVICE_NAME/ADDRESS:
        /// the device's text in text (-1 for no device); GET_DEVICE_STATE: success when paired;
        /// GIGA_AUTH_DEVICE: pairs the device.
        /// </summary>
        public static int GBFunc(int function, int index, StringBuilder text, StringBuilder unused)
        {
            XElement radio = Machine.Root.Element("Bluetooth");
            bool present = radio != null && (string)radio.Attribute("dongle") == "true";
            XElement[] devices = present ? radio.Elements("Device").ToArray() : new XElement[0];
            XElement device = (index >= 0 && index < devices.Length) ? devices[index] : null;
            switch ((BtFunction)function)
            {
                case BtFunction.BTS_GIGA_CORE_EXIST:
                    return present ? 1 : 0;
                case BtFunction.BTS_REMOTE_DEVICE_COUNTS:
                    return devices.Length;
                case BtFunction.BTS_GET_DEVICE_NAME:
                    if (device == null) return -1;
                    text.Append((string)device.Attribute("name"));
                    return 0;
                case BtFunction.BTS_GET_DEVICE_ADDRESS:
                    if (device == null) return -1;
                    text.Append((string)device.Attribute("address"));
                    return 0;
                case BtFunction.BTS_GET_DEVICE_STATE:
                    return (device != null && (string)device.Attribute("paired") == "true") ? (int)BtAuthenticationResult.BTS_AUTHENTICATE_SUCCESS : (int)BtAuthenticationResult.BTS_AUTHENTICATE_FAILED;
                case BtFunction.BTS_GIGA_AUTH_DEVICE:
                    if (device == null) return (int)BtAuthenticationResult.BTS_AUTHENTICATE_FAILED;
                    device.SetAttributeValue("paired", "true");
                    return (int)BtAuthenticationResult.BTS_AUTHENTICATE_SUCCESS;
                default:
                    return -1;
            }
        }
    }
}
