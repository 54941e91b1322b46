/*
 * Defines the smart fan contract, which reads and writes a whole device description by index.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ezflib
{
    internal interface IEasySmartFan
    {
        bool Supported { get; }
        uint DeviceCount { get; }

        void GetCurrentValue( ulong ulDeviceIndex, ref EasySmartDeviceDescription pVal );
        void SetCurrentValue( ulong ulDeviceIndex, ref EasySmartDeviceDescription pVal );
        /// <summary>
        /// pVal is passed by ref, not out, so the caller must assign it before the call.
        /// </summary>
        void GetTitle( UInt16 applicationID, ref string pVal );
    }
}
