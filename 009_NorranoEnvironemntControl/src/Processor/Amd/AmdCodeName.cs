/*
 * Internal AMD core names; Unknown is 0 and the rest follow in order.
 */
namespace Norrano.EnvironemntControl.Processor.Amd
{
    enum AmdCodeName
    {
        Unknown = 0,

        Zambezi,

        // AMD FM2
        Trinity,
        Richland
    }
}
