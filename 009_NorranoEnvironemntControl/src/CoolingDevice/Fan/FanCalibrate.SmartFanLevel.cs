/*
 * Speed levels numbered 1 to 4, with Unknow as the zero default.
 */
namespace Norrano.EnvironemntControl.CoolingDevice.Fan
{
    /// <summary>
    /// 转速级别枚举类
    /// </summary>
    public enum SmartFanLevels
    {
        Unknow = 0,
        Silent,
        Standard,
        Performance,
        Extreme
    }
}
