/*
 * Internal AMD socket kinds; Unknown is 0 and the default value.
 */
namespace Norrano.EnvironemntControl.Processor.Amd
{
    enum AmdSocketType
    {
        Unknown = 0,
        AM3Plus,
        FM2,
        FM2Plus
    }
}
