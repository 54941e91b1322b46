namespace Norrano.EnvironemntControl.CoolingDevice.Fan
{
    /// <summary>
    /// One calibration sample: the fan speed measured at a PWM duty.
    /// </summary>
    public class FanSpeedData
    {
        public float RPM { get; set; }

        public float PwmPercetage { get; set; }
    }
}
