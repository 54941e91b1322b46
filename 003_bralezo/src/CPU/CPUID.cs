namespace bralezo.CPU
{
    /// <summary>
    /// Processor makers.
    /// </summary>
    public enum Vendor
    {
        Intel,
        AMD
    }

    /// <summary>
    /// One CPUID leaf of the first processor, read when constructed (Opcode must be open); leaf 0
    /// names the maker.
    /// </summary>
    public class CPUID
    {
        private const ulong VAL_FIRST_PROCESSOR = 0x01;

        public CPUID(int leaf)
        {
            uint eax, ebx, ecx, edx;
            Opcode.CpuidTx((uint)leaf, 0, out eax, out ebx, out ecx, out edx, VAL_FIRST_PROCESSOR);
            // "AuthenticAMD": EBX "Auth", EDX "enti", ECX "cAMD".
            Vendor = (ebx == 0x68747541 && edx == 0x69746E65 && ecx == 0x444D4163) ? Vendor.AMD : Vendor.Intel;
        }

        public Vendor Vendor { get; private set; }
    }
}
