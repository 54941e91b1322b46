/*
 * Chipset series with Unknow as 0 and the rest numbered implicitly in declaration order, Intel
 * first and AMD last, so inserting a member shifts every later value.
 */
namespace Norrano.EnvironemntControl.Mainboard
{
    public enum SeriesChipsets
    {
        Unknow = 0,

        Intel_Z97Series,
        Intel_H97Series,
        Intel_Z87Series,
        Intel_Z85Series,
        Intel_H81Series,
        Intel_H86Series,
        Intel_H87Series,

        Intel_Q85Series,        
        Intel_Q87Series,

        Intel_B85Series,
        Intel_X99Series,
        AMD_A85X,
        AMD_A75,
        AMD_A55,        
        AMD_A88X
    }
}
