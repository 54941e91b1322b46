/*
 * Application identifiers for OCPanel controls. Values are sparse: 1 to 5, then 0xF1 to 0xF4 and
 * 0xFF, with Unknown as 0.
 */
namespace Norrano.EnvironemntControl.OCPanel
{
    public enum OCPanelApplicationID
    {
        Unknown = 0,
        CpuVcore = 1,
        VppChannelABCtrl = 2,
        VppChannelCDCtrl = 3,
        DdrChanelABCtrl = 4,
        DdrChanelCDCtrl = 5,
        CpuRatio = 0xF1,
        CpuBclk = 0xF2,
        CpuFrequency4HardwareMonitor = 0xF3,
        CpuRatio4HardwareMonitor = 0xF4,        
        Port80 = 0xFF,
    }
}
