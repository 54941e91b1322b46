namespace bralezo.ECMethods
{
    /// <summary>
    /// Calibration samples: a drop of less than SECOND RPM from one sample to the next counts as settled.
    /// </summary>
    public enum FanSpeedSampleRPMDifference
    {
        SECOND = 100
    }

    /// <summary>
    /// The highest speed a settled calibration sample may have.
    /// </summary>
    public enum FanSpeedTargetRPM
    {
        MIN = 1000
    }

    /// <summary>
    /// Counted from the end of the samples: LAST_2 is the second-to-last.
    /// </summary>
    public enum FanSpeedSampleIndex
    {
        LAST_2 = 2
    }

    /// <summary>
    /// Delta temperature and target zone boundary of each preset curve.
    /// </summary>
    public enum StandardSettingFanRes
    {
        TARGET_ZONE_BOUNDARY = 0,
        TEMPERATURE_TOLERANCE = 3
    }

    public enum SilentSettingFanRes
    {
        TARGET_ZONE_BOUNDARY = 0,
        TEMPERATURE_TOLERANCE = 3
    }

    public enum TurboSettingFanRes
    {
        TARGET_ZONE_BOUNDARY = 0,
        TEMPERATURE_TOLERANCE = 3
    }
}
