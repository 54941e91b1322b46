// Stand-in for the sensor service on 127.0.0.1 port 31001: serves the SensorService readings of
// the simulated machine file in the protocol of bralezo's HwMonitorNetClient. The client sends a
// request (gethwmall), which is echoed; then startsend, answered by the readings as XML and
// "[EOF]"; then the length it received, answered OK when it matches, else ERROR. Runs until
// killed.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Interop.gbtlib;

namespace HwMonitorService
{
    internal static class Program
    {
        private const int VAL_LISTEN_PORT = 31001;
        private const string STR_EOF = "[EOF]\r\n";

        private static void Main()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, VAL_LISTEN_PORT);
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:{0}", VAL_LISTEN_PORT);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        Serve(client.GetStream());
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        private static void Serve(NetworkStream stream)
        {
            string readings = string.Empty;
            string line;
            while ((line = ReadLine(stream)) != null)
            {
                if (line.StartsWith("gethwm"))
                {
                    Send(stream, line + "\r\n");
                }
                else if (line == "startsend")
                {
                    readings = Readings();
                    Send(stream, readings + STR_EOF);
                }
                else
                {
                    Send(stream, line == readings.Length.ToString() ? "OK\r\n" : "ERROR\r\n");
                    return;
                }
            }
        }

        /// <summary>
        /// The SensorService readings as HwMonitoredData elements, detected now.
        /// </summary>
        private static string Readings()
        {
            XElement service = Machine.Root.Element("SensorService");
            return new XElement("HwMonitoredDatas", service.Elements("Reading").Select(r => new XElement("HwMonitoredData",
                new XElement("Type", (string)r.Attribute("type")),
                new XElement("Title", (string)r.Attribute("title")),
                new XElement("Value", (string)r.Attribute("value")),
                new XElement("Unit", (string)r.Attribute("unit")),
                new XElement("DetectionTime", DateTime.Now)))).ToString();
        }

        private static string ReadLine(NetworkStream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != -1)
            {
                if (b == '\n') return line.ToString().TrimEnd('\r');
                line.Append((char)b);
            }
            return null;
        }

        private static void Send(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
