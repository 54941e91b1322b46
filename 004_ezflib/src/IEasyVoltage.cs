/*
 * Defines the voltage contract, with single and batch reads, single and batch writes, and title
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ezflib
{
    internal interface IEasyVoltage
    {
        bool Supported { get; }
        bool LanguagePackSupported { get; }
        uint DeviceCount { get; }

        void GetCurrentValue( ulong ulDeviceIndex, ref EasyVoltageDeviceDescription pVal );
        void GetCurrentValue( ref List<EasyVoltageDeviceDescription> pEasyVoltageDeviceDescriptions );
        void SetCurrentValue( ulong ulDeviceIndex, UInt64 newVal );
        void SetCurrentValue( List<EasyCurrentValue> oEasyCurrentValues );
        /// <summary>
        /// The token ID here is 64 bits wide, while IEasySetup takes a UInt16.
        /// </summary>
        void GetTitle( UInt64 stringTokenId, out string pVal );
    }
}
