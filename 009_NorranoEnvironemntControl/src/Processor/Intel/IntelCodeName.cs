namespace Norrano.EnvironemntControl.Processor.Intel
{
    /// <summary>
    /// Intel families, grouped by socket in the comments; Unknown is 0 and the others follow in
    /// order.
    /// </summary>
    public enum IntelCodeName
    {
        Unknown = 0,

        // Intel ATOM
        Silvermont,

        // Intel LGA1155
        SandyBridge,
        IvyBridge,

        // Intel LGA2011
        SandyBridgeE,
        IvyBridgeE,

        // Intel LGA1150
        Haswell,

        // Intel LGA2011-3
        HaswellE,

        // Intel LGA1151
        Skylake
    }
}
