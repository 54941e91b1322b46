namespace Norrano.Utilities
{
	/// <summary>
	/// Single-bit tests and changes of a 32-bit value; bit 0 is the lowest.
	/// </summary>
	public static class BitWiseHelper
	{
		public static bool IsBitSet(uint value, int bit)
		{
			return (value & (1u << bit)) != 0;
		}

		public static uint BitSet(uint value, int bit)
		{
			return value | (1u << bit);
		}

		public static uint ZeroBit(uint value, int bit)
		{
			return value & ~(1u << bit);
		}
	}

	/// <summary>
	/// A field of bits: count bits from the first bit on, shifted down.
	/// </summary>
	public static class BitHelper
	{
		public static long GetBits(long value, int firstBit, int count)
		{
			return (long)GetBits((ulong)value, firstBit, count);
		}

		public static ulong GetBits(ulong value, int firstBit, int count)
		{
			ulong mask = (count >= 64) ? ulong.MaxValue : ((1UL << count) - 1);
			return (value >> firstBit) & mask;
		}
	}
}

namespace Norrano.EnvironemntControl.BusProtocol
{
	/// <summary>
	/// The configuration-address and -data ports of the PCI bus.
	/// </summary>
	public static class ACPI_Port
	{
		public const ushort PCI_Conf_Addr_Reg = 0x0CF8;
		public const ushort PCI_Conf_Data_Reg = 0x0CFC;
	}

	/// <summary>
	/// The value written to the configuration-address port for a register of a PCI function.
	/// </summary>
	public static class PciFunctionAddress
	{
		public static uint ToAddress(uint bus, uint device, uint function, uint register)
		{
			return 0x80000000u | (bus << 16) | (device << 11) | (function << 8) | (register & 0xFC);
		}
	}
}
