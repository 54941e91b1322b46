namespace Norrano.EnvironemntControl.Processor
{
    /// <summary>
    /// Who made the processor and which model it is (its CPUID signature).
    /// </summary>
    public static class ProcessorInterpretor
    {
        public static void GetManuature(out ProcessorVendors pVendor, out uint pModel)
        {
            GenericCPU processor = new GenericCPU();
            pVendor = processor.Vendor;
            pModel = processor.ProcessorSignature;
        }
    }
}
