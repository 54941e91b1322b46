/*
 * Processor vendors; Intel is 0, so it is the default value.
 */
namespace Norrano.EnvironemntControl.Processor
{
    public enum ProcessorVendors
    {
        Intel,
        AMD
    }
}
