/*
 * Internal Intel socket kinds, with Unknown as 0 and the default.
 */
namespace Norrano.EnvironemntControl.Processor.Intel
{
    enum IntelSocketType
    {
        Unknown = 0,
        LGA2011,
        LGA2011_3,
        LGA1155,
        LGA1150,
        LGA1151        
    }
}
