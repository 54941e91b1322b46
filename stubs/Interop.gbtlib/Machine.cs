// Stand-in for the driver library Interop.gbtlib: a simulated machine. Ports, PCI configuration,
// MSRs, physical memory, SMI answers, CPUID leaves and the board, memory and GPU query answers are
// plain stores seeded from one machine file (XML). The environment variable NORRANO_MACHINE names
// the file; without it machine.xml beside this assembly is used. State lives for the process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("System.Management")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("System.ServiceProcess")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("HwMonitorService")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("NativeBtSocket")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PowerCfg")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("VAP")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace Interop.gbtlib
{
    internal static class Machine
    {
        public const string ENV_MACHINE_FILE = "NORRANO_MACHINE";
        const int PAGE = 4096;

        static XElement s_root;
        static readonly Dictionary<long, byte[]> s_pages = new Dictionary<long, byte[]>();
        static readonly Dictionary<uint, ulong> s_msrs = new Dictionary<uint, ulong>();
        static readonly Dictionary<ushort, byte> s_ports = new Dictionary<ushort, byte>();
        static readonly Dictionary<ushort, IndexDataPair> s_pairs = new Dictionary<ushort, IndexDataPair>();
        static readonly Dictionary<uint, byte[]> s_pci = new Dictionary<uint, byte[]>();
        static readonly Dictionary<ulong, ulong> s_mailboxDomains = new Dictionary<ulong, ulong>();
        static uint s_pciAddress;

        class IndexDataPair
        {
            public ushort IndexPort, DataPort;
            public bool Banked;
            public byte Index, Bank;
            public readonly Dictionary<int, byte[]> Banks = new Dictionary<int, byte[]>();
            public byte[] Registers(int bank)
            {
                byte[] regs;
                if (!Banks.TryGetValue(bank, out regs))
                    Banks[bank] = regs = new byte[256];
                return regs;
            }
        }

        /// <summary>The machine file, loaded at first use.</summary>
        public static XElement Root
        {
            get
            {
                if (s_root == null)
                    Load();
                return s_root;
            }
        }


        static void Load()
        {
            string path = Environment.GetEnvironmentVariable(ENV_MACHINE_FILE);
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Machine).Assembly.CodeBase).LocalPath), "machine.xml");
            XElement root = XDocument.Load(path).Root;
            s_pages.Clear(); s_msrs.Clear(); s_ports.Clear(); s_pairs.Clear(); s_pci.Clear();
            foreach (XElement e in root.Elements("Memory"))
                WriteMemory(Number(e, "address"), Fields(e));
            foreach (XElement e in root.Elements("Msr"))
                s_msrs[(uint)Number(e, "index")] = (ulong)Number(e, "value");
            s_mailboxDomains.Clear();
            foreach (XElement e in root.Elements("MailboxDomain"))
                s_mailboxDomains[(ulong)Number(e, "id")] = ((ulong)Number(e, "ratio") & 0xFF) | (((ulong)Number(e, "target") & 0x7FF) << 8)
                    | (((ulong)Number(e, "mode") & 1) << 20) | (((ulong)Number(e, "offset") & 0x7FF) << 21);
            foreach (XElement e in root.Elements("IndexData"))
            {
                IndexDataPair pair = new IndexDataPair();
                pair.IndexPort = (ushort)Number(e, "index");
                pair.DataPort = (ushort)Number(e, "data");
                pair.Banked = (string)e.Attribute("banked") == "true";
                foreach (XElement bank in e.Elements("Bank"))
                    Fields(bank).CopyTo(pair.Registers(bank.Attribute("device") == null ? -1 : (int)Number(bank, "device")), 0);
                s_pairs[pair.IndexPort] = s_pairs[pair.DataPort] = pair;
            }
            foreach (XElement e in root.Elements("Pci"))
            {
                byte[] space = new byte[256];
                Fields(e).CopyTo(space, 0);
                s_pci[PciKey(0x80000000u | ((uint)Number(e, "bus") << 16) | ((uint)Number(e, "device") << 11) | ((uint)Number(e, "function") << 8))] = space;
            }
            s_root = root;
        }

        #region Field encoding
        /// <summary>Parses a number written in decimal or with a 0x prefix.</summary>
        public static long Number(string text)
        {
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return (long)ulong.Parse(text.Substring(2), NumberStyles.HexNumber);
            return long.Parse(text, CultureInfo.InvariantCulture);
        }

        public static long Number(XElement e, string attribute)
        {
            return Number((string)e.Attribute(attribute));
        }

        /// <summary>
        /// Lays out the children of a region as little-endian bytes: u8, u16, u32, u64 numbers,
        /// ascii and utf16 text (size pads with zeros), hex byte strings; "at" places a field.
        /// </summary>
        public static byte[] Fields(XElement region)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            foreach (XElement field in region.Elements())
            {
                if (field.Attribute("at") != null)
                {
                    long at = Number(field, "at");
                    while (stream.Length < at) stream.WriteByte(0);
                    stream.Position = at;
                }
                byte[] bytes;
                switch (field.Name.LocalName)
                {
                    case "u8": bytes = new[] { (byte)Number(field.Value) }; break;
                    case "u16": bytes = BitConverter.GetBytes((ushort)Number(field.Value)); break;
                    case "u32": bytes = BitConverter.GetBytes((uint)Number(field.Value)); break;
                    case "u64": bytes = BitConverter.GetBytes((ulong)Number(field.Value)); break;
                    case "ascii": bytes = Encoding.ASCII.GetBytes(field.Value); break;
                    case "utf16": bytes = Encoding.Unicode.GetBytes(field.Value); break;
                    case "hex":
                        string hex = new string(field.Value.Where(Uri.IsHexDigit).ToArray());
                        bytes = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
                        break;
                    default: continue;
                }
                writer.Write(bytes);
                if (field.Attribute("size") != null)
                    for (long i = bytes.Length; i < Number(field, "size"); i++) writer.Write((byte)0);
            }
            return stream.ToArray();
        }
        #endregion

        #region Physical memory
        public static void ReadMemory(long address, byte[] buffer)
        {
            object _ = Root;
            for (int i = 0; i < buffer.Length; i++)
            {
                byte[] page;
                long a = address + i;
                buffer[i] = s_pages.TryGetValue(a / PAGE, out page) ? page[a % PAGE] : (byte)0;
            }
        }

        public static void WriteMemory(long address, byte[] buffer)
        {
            for (int i = 0; i < buffer.Length; i++)
            {
                byte[] page;
                long a = address + i;
                if (!s_pages.TryGetValue(a / PAGE, out page))
                {
                    if (buffer[i] == 0) continue;
                    s_pages[a / PAGE] = page = new byte[PAGE];
                }
                page[a % PAGE] = buffer[i];
            }
        }
        #endregion

        #region Ports, PCI and MSRs
        static uint PciKey(uint address)
        {
            return address & 0xFFFFFF00u;
        }

        public static void OutByte(ushort port, byte value)
        {
            IndexDataPair pair;
            if (Root != null && s_pairs.TryGetValue(port, out pair))
            {
                if (port == pair.IndexPort)
                    pair.Index = value;
                else if (pair.Banked && pair.Index == 0x07)
                    pair.Bank = value;
                else
                    pair.Registers(pair.Banked && pair.Index >= 0x30 ? pair.Bank : -1)[pair.Index] = value;
                return;
            }
            s_ports[port] = value;
        }

        public static byte InByte(ushort port)
        {
            IndexDataPair pair;
            if (Root != null && s_pairs.TryGetValue(port, out pair))
            {
                if (port == pair.IndexPort)
                    return pair.Index;
                if (pair.Banked && pair.Index == 0x07)
                    return pair.Bank;
                return pair.Registers(pair.Banked && pair.Index >= 0x30 ? pair.Bank : -1)[pair.Index];
            }
            byte value;
            return s_ports.TryGetValue(port, out value) ? value : (byte)0xFF;
        }

        public static void OutDword(ushort port, uint value)
        {
            object _ = Root;
            byte[] space;
            if (port == 0xCF8)
                s_pciAddress = value;
            else if (port >= 0xCFC && port <= 0xCFF && s_pci.TryGetValue(PciKey(s_pciAddress), out space))
                BitConverter.GetBytes(value).CopyTo(space, (int)(s_pciAddress & 0xFC));
            else
                for (int i = 0; i < 4; i++) OutByte((ushort)(port + i), (byte)(value >> (8 * i)));
        }

        public static uint InDword(ushort port)
        {
            object _ = Root;
            byte[] space;
            if (port == 0xCF8)
                return s_pciAddress;
            if (port >= 0xCFC && port <= 0xCFF)
                return s_pci.TryGetValue(PciKey(s_pciAddress), out space) ? BitConverter.ToUInt32(space, (int)(s_pciAddress & 0xFC)) : 0xFFFFFFFFu;
            uint value = 0;
            for (int i = 0; i < 4; i++) value |= (uint)InByte((ushort)(port + i)) << (8 * i);
            return value;
        }

        public static bool ReadMsr(uint index, out ulong value)
        {
            object _ = Root;
            return s_msrs.TryGetValue(index, out value);
        }

        public static bool WriteMsr(uint index, ulong value)
        {
            object _ = Root;
            if (index == 0x150 && (value >> 63) != 0)
                value = AnswerMailbox(value);
            s_msrs[index] = value;
            return true;
        }

        /// <summary>
        /// The overclocking mailbox (MSR 0x150) answers a command at once. Per domain (bits 40-47)
        /// it keeps the ratio, voltage target, target mode and offset (bits 0-31): command 0x10
        /// (bits 32-39) reads them, 0x11 stores them. The reply has the run bit (63) clear and
        /// completion code 0.
        /// </summary>
        static ulong AnswerMailbox(ulong request)
        {
            ulong domain = (request >> 40) & 0xFF, data = request & 0xFFFFFFFF;
            ulong command = (request >> 32) & 0xFF;
            if (command == 0x10)
                s_mailboxDomains.TryGetValue(domain, out data);
            else if (command == 0x11)
                s_mailboxDomains[domain] = data;
            return data | (domain << 40);
        }
        #endregion
    }
}
