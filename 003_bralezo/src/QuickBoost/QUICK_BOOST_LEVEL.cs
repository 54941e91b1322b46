namespace bralezo.QuickBoost
{
    /// <summary>
    /// Quick boost level, as the DWORD QBCurrentLevel of the registry keeps it.
    /// </summary>
    public enum QUICK_BOOST_LEVEL
    {
        Unknow = 0,
        One,
        Two,
        Three
    }
}
