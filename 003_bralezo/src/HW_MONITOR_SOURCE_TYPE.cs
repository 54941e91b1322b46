
/*
 * Declares an enum naming the sources of hardware monitor data.
 */
namespace bralezo
{
    public enum HW_MONITOR_SOURCE_TYPE
    {
        Service,
        SMI,
        XmlFile
    } 
}
