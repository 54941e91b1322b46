/*
 * Three unit kinds: Time 0, Energy 1 and Power 2.
 */
namespace Norrano.EnvironemntControl.Processor.Intel
{
    enum IntelPackagePowerSkuUnits
    {
        Time,
        Energy,
        Power
    }
}
