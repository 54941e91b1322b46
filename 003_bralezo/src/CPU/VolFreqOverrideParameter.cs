using System;

namespace bralezo.CPU
{
    #region Enumerations
    /// <summary>
    /// Result codes returned in the mailbox. The names follow the mailbox's own terms.
    /// </summary>
    internal enum OC_MAILBOX_COMPLETION_CODE
    {
         OC_MAILBOX_COMPLETION_CODE_PASS                 = 0x00,   // comand passed
         OC_MAILBOX_COMPLETION_CODE_X1FC                 = 0x01,   // MAILBOX_COMPLETION_CODE_X1FC
         OC_MAILBOX_COMPLETION_CODE_BIOS_LOCK            = 0x04,   // MAILBOX_COMPLETION_CODE_LOCKED
         OC_MAILBOX_COMPLETION_CODE_POWER_MIN            = 0x05,   // Attempt to set value lower Min Limit
         OC_MAILBOX_COMPLETION_CODE_POWER_MAX            = 0x06,   // Attempt to set value gighher Max Limit
         OC_MAILBOX_COMPLETION_CODE_X1F7                 = 0x07,   // MAILBOX_COMPLETION_CODE_X1F7
         OC_MAILBOX_COMPLETION_CODE_NO_CAP               = 0x08,   // OverClocking is off.
         OC_MAILBOX_COMPLETION_CODE_X1F9                 = 0x09,   // MAILBOX_COMPLETION_CODE_X1F9
         OC_MAILBOX_COMPLETION_CODE_INVALID_RATIO        = 0x10,   // Attempt to set value for non-existing ratio
         OC_MAILBOX_COMPLETION_CODE_X1FE                 = 0x11,   // MAILBOX_COMPLETION_CODE_X1FE
         OC_MAILBOX_COMPLETION_CODE_INVALID_DOMAIN       = 0x12,   // Command sent to not existing Domain
         OC_MAILBOX_COMPLETION_CODE_X1F8                 = 0x13,   // MAILBOX_COMPLETION_CODE_X1F8
         OC_MAILBOX_COMPLETION_CODE_WP_LOCK              = 0x14,   // MAILBOX_COMPLETION_CODE_WRITE_LOCKED
         OC_MAILBOX_COMPLETION_CODE_PID_CEILING          = 0x15,   // MAILBOX_COMPLETION_CODE_CEILING_LOCKED
         OC_MAILBOX_COMPLETION_CODE_XTAL_VCO_MIN         = 0x16,   // MAILBOX_COMPLETION_CODE_VCO_LIMIT
         OC_MAILBOX_COMPLETION_CODE_OC_LOCK              = 0x17,   // MAILBOX_COMPLETION_CODE_OC_LOCK
         OC_MAILBOX_COMPLETION_CODE_INVALID_COMMAND      = 0x80,   // The command is not recognized at this interface
         OC_MAILBOX_COMPLETION_CODE_IMON_SVID_ERR        = 0x81,   // The will PCode/VR to Share device error occured
         OC_MAILBOX_COMPLETION_CODE_IMON_SHARE_OUT_OF_RANGE = 0x82,   // The output current sense is out of range
         OC_MAILBOX_COMPLETION_CODE_IMON_GAIN_OUT_OF_RANGE = 0x83,   // The gain calculations are wrong.
    }

    // Mailbox field definitions for the command parameter
    enum OC_MAILBOX_COMMAND
    {
        OC_MAILBOX_COMMAND_READ_OC_RATIO_MAX        = 0x00,
        OC_MAILBOX_COMMAND_WRITE_OC_RATIO_MAX       = 0x01,
        OC_MAILBOX_COMMAND_READ_OC_VID_MODE         = 0x02,
        OC_MAILBOX_COMMAND_WRITE_OC_VID_MODE        = 0x03,
        OC_MAILBOX_COMMAND_READ_CALCULATED_VF_POINT = 0x04,
        OC_MAILBOX_COMMAND_READ_VR_TOPOLOGY         = 0x05,
        OC_MAILBOX_COMMAND_READ_VR_CURRENT_CONFIG   = 0x06,
        OC_MAILBOX_COMMAND_WRITE_VR_CURRENT_CONFIG  = 0x07,
        OC_MAILBOX_COMMAND_READ_VR_TEMP             = 0x08,
        OC_MAILBOX_COMMAND_READ_RATIO_BOUNDARIES    = 0x09,
        OC_MAILBOX_COMMAND_READ_VR_TDC_INFO         = 0x0A,
        OC_MAILBOX_COMMAND_WRITE_VR_TDC_INFO        = 0x0B,
        OC_MAILBOX_COMMAND_READ_EXTENDED_VF_POINT   = 0x0C,
        OC_MAILBOX_COMMAND_IMON_CURRENT             = 0x0D,
        OC_MAILBOX_COMMAND_READ_VOLTAGE_OFFSET      = 0x0E,
        OC_MAILBOX_COMMAND_WRITE_VOLTAGE_OFFSET     = 0x0F,
        OC_MAILBOX_COMMAND_READ_VOLTAGE             = 0x10,
        OC_MAILBOX_COMMAND_WRITE_VOLTAGE            = 0x11,
        OC_MAILBOX_COMMAND_READ_SVID_SETTINGS       = 0x12,
        OC_MAILBOX_COMMAND_WRITE_SVID_SETTINGS      = 0x13,
        OC_VOLTAGE_FREQUENCY_OVERRIDE_DEFINITION_READ  = OC_MAILBOX_COMMAND_READ_VOLTAGE,
        OC_VOLTAGE_FREQUENCY_OVERRIDE_DEFINITION_WRITE = OC_MAILBOX_COMMAND_WRITE_VOLTAGE,
    }
    #endregion

    /// <summary>
    /// Holds the fields of one mailbox exchange: the command sent, the completion code returned,
    /// and the domain, ratio and voltage values involved.
    /// </summary>
    class VolFreqOverrideParameter
    {
        public OC_MAILBOX_COMMAND Command { get; set; }
        public OC_MAILBOX_COMPLETION_CODE CompletionCode { get; set; }

        public UInt32 DomainId { get; set; }
        public UInt32 MaxOcRatio { get; set; }
        public UInt32 VoltageTarget { get; set; }
        public UInt32 VoltageTargetMode { get; set; }
        public UInt32 VoltageOffset { get; set; }
    }
}
