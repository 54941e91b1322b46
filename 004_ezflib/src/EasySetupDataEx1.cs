/*
 * Used for format version 2.1; inherits all EasySetupData behavior unchanged.
 */
namespace ezflib
{
    internal class EasySetupDataEx1 : EasySetupData
    {

        public EasySetupDataEx1()
        {

        }
   
    }
}
