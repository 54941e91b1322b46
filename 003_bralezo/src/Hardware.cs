/*
 * Empty base class for AtiGPU; it declares no members.
 */
namespace bralezo
{
    class Hardware
    {
    }
}
