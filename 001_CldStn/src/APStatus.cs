namespace CldStn
{
    /// <summary>
    /// The status of one program of the cloud station; App keeps the list.
    /// </summary>
    public class APStatus
    {
    }
}
