namespace Norrano.AutoGreen
{
    /// <summary>
    /// Energy saving when the Bluetooth device goes away; kept as a registry DWORD.
    /// </summary>
    public enum EnergySavingMode
    {
        Disable = 0
    }
}
