
/*
 * Declares hardware kinds with fixed integer values, so numeric codes stay stable.
 */
namespace bralezo
{
    public enum HardwareType : int
    {
        Mainboard = 0,
        SuperIO = 1,
        CPU = 2,
        GpuNvidia = 3,
        GpuAti = 4,
        TBalancer = 5,
        Heatmaster = 6,
        HDD = 7,
    }
}
