/*
 * Defines the read-only contract for health readings. Callers query support and device count, then
 * read one device by index or all devices into a list, and look up a title by application ID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ezflib
{
    internal interface IEasyHealth
    {
        bool Supported { get; }
        bool LanguagePackSupported { get; }
        /// <summary>
        /// Get the device count.
        /// </summary>
        uint DeviceCount { get; }

        void GetCurrentValue( UInt64 ulDeviceIndex, ref EasyHealthDeviceDescription pEasyHealthDeviceDescription );
        /// <summary>
        /// This is the batch form of the single-index read. It fills the list passed by reference.
        /// </summary>
        void GetCurrentValue( ref List<EasyHealthDeviceDescription> pEasyHealthDeviceDescriptions );
        void GetTitle( UInt16 applicationID, out string pVal );
    }
}
