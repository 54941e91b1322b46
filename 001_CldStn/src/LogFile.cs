namespace CldStn
{
    /// <summary>
    /// The cloud station's log; App keeps one for the whole program.
    /// </summary>
    public class LogFile
    {
    }
}
