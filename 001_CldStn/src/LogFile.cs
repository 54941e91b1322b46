namespace CldStn
{
    /// <summary>
    /// The cloud station's log: App keeps one, and nothing in this part writes to it yet.
    /// </summary>
    public class LogFile
    {
    }
}
