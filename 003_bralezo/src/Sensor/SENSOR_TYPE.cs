namespace bralezo.Sensor
{
    /// <summary>
    /// Kind of a sensor reading.
    /// </summary>
    public enum SENSOR_TYPE
    {
        None,
        Fan,
        Temperature,
        Voltage
    }

    /// <summary>
    /// Steps of one request to the sensor service.
    /// </summary>
    public enum PROCEDURE_STATE
    {
        Disscount,
        Connect,
        SendCommand,
        DataReceived,
        DataValidation
    }
}
