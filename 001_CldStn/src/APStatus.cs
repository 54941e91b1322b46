namespace CldStn
{
    /// <summary>
    /// The status of one program of the cloud station: App keeps the list, which nothing in this
    /// part fills.
    /// </summary>
    public class APStatus
    {
    }
}
