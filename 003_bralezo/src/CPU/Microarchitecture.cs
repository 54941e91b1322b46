/*
 * Lists the CPU generations the code can tell apart, with Unknown as the default zero value.
 */
namespace bralezo.CPU
{
	public enum Microarchitecture
	{
		Unknown,
		SandyBridge,
		IvyBridge,
		Haswell
	};
}
