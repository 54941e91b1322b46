/*
 * Defines the contract for setup devices. It adds writes to the same read pattern used for health:
 * values can be set for one device by index or for several at once through a list of
 * EasyCurrentValue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ezflib
{
    internal interface IEasySetup
    {
        bool Supported { get; }
        bool LanguagePackSupported { get; }
        /// <summary>
        /// Get the device count.
        /// </summary>
        uint DeviceCount { get; }

        void GetCurrentValue( UInt64 ulDeviceIndex, ref EasySetupDeviceDescription pEasySetupDeviceDescription );
        void GetCurrentValue( ref List<EasySetupDeviceDescription> pEasySetupDeviceDescriptions );
        void SetCurrentValue( UInt64 ulDeviceIndex, UInt64 newValue );
        void SetCurrentValue( List<EasyCurrentValue> oEasyCurrentValues );
        /// <summary>
        /// Unlike IEasyHealth, titles here are looked up by string token ID rather than by
        /// application ID.
        /// </summary>
        void GetTitle( UInt16 stringTokenId, out string pVal );
    }
}
