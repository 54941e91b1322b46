/*
 * Wraps the native call NativeBtSocket.GBFunc, chosen by a BtFunction code, to detect a local
 * Bluetooth dongle, count remote devices, read each device's name, address and authentication
 * state, and request authentication. Init must run first. It sets DongleExist and DeviceCount, and
 * device enumeration and IsDeviceExist return nothing until those show a dongle and at least one
 * device. GetDeviceInfos then marks the entry that matches the device stored through
 * AutoGreenConfig. Every public method rethrows any exception unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Norrano.AutoGreen.NativeAPI;

namespace Norrano.AutoGreen
{
    public class BluetoothControl
    {
        #region Member Variable

        /// <summary>
        /// Initial capacity of every StringBuilder handed to the native call as an output buffer.
        /// </summary>
        private const int VAL_MAX_BUFFER_SIZE              = 256;
        /// <summary>
        /// Used whenever a timeout multiplier of zero is given, so the count query never receives
        /// 0.
        /// </summary>
        private const int VAL_DEFAULT_TIMEOUT_MULTIPIER    = 2;

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Starts with no dongle and zero devices, so enumeration yields an empty list until Init
        /// runs.
        /// </summary>
        public BluetoothControl()
        {
            this.DongleExist        = false;
            this.DeviceCount        = 0;
            this.TimeoutMultiplier  = VAL_DEFAULT_TIMEOUT_MULTIPIER;
        }

        #endregion

        #region Property

        public bool     DongleExist         { get; private set; }
        public uint     DeviceCount         { get; private set; }
        /// <summary>
        /// Passed as the second argument of the remote-device-count call; both Init overloads
        /// replace 0 with 2.
        /// </summary>
        public uint     TimeoutMultiplier   { get; set; }

        #endregion

        #region Interface Function
        public void Init()
        {
            // Normalising here keeps the property nonzero even before the overload stores it
            // again.
            if (this.TimeoutMultiplier == 0)
            {
                this.TimeoutMultiplier = VAL_DEFAULT_TIMEOUT_MULTIPIER;
            }

            try
            {
                this.Init(this.TimeoutMultiplier);
            }
            catch (System.Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Stores the multiplier (0 becomes 2), then refreshes DongleExist and DeviceCount from the
        /// native layer.
        /// </summary>
        public void Init(uint btTimeoutMultiplier)
        {

            int             lResult         = 0;
            StringBuilder   sbBuf           = new StringBuilder(BluetoothControl.VAL_MAX_BUFFER_SIZE);
            StringBuilder   sbDevName       = new StringBuilder(BluetoothControl.VAL_MAX_BUFFER_SIZE);           // no use

            if (btTimeoutMultiplier == 0)
            {
                btTimeoutMultiplier = VAL_DEFAULT_TIMEOUT_MULTIPIER;
            }
            this.TimeoutMultiplier = btTimeoutMultiplier;

            try
            {
                /// Check BT Dongle exist or not
                lResult = NativeBtSocket.GBFunc((int)BtFunction.BTS_GIGA_CORE_EXIST, 0, sbBuf, sbDevName);
                // Only a return of exactly 1 means a dongle is present. Any other value resets
                // both properties, so a count from an earlier Init does not survive a failed
                // check.
                if (lResult != 1)
                {
                    this.DeviceCount    = 0;
                    this.DongleExist    = false;

                    return;
                }

                // Set before the count query, so if that call throws, DongleExist is true while
                // DeviceCount still holds its previous value.
                this.DongleExist    = true;

                /// Query Remote Device Count
                lResult = NativeBtSocket.GBFunc((int)BtFunction.BTS_REMOTE_DEVICE_COUNTS, (int)this.TimeoutMultiplier, sbBuf, sbDevName);
                // A negative native return value is treated as no remote devices.
                this.DeviceCount    = (lResult > 0) ? (uint)lResult : 0;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rescans by rerunning Init with the current multiplier, replacing DongleExist and
        /// DeviceCount.
        /// </summary>
        public void SearchRemoteDevice()
        {
            try
            {
                Init();
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The list must not be null. RetrieveDeviceInfos clears and refills it, then the
        /// configured device, if any, is flagged in place.
        /// </summary>
        public void GetDeviceInfos(ref List<BluetoothDeviceInfo> pBluetoothDeviceInfos)
        {

            string          btDevName           = string.Empty;
            string          btDevMacAddress     = string.Empty;

            try
            {
                RetrieveDeviceInfos(ref pBluetoothDeviceInfos);

                AutoGreenConfig autogreenConfig = new AutoGreenConfig();

                autogreenConfig.ReadBluetoothDeviceInfo(ref btDevName, ref btDevMacAddress);

                // With no stored device, or either stored string empty, the list comes back with
                // nothing selected.
                if (btDevName.Length == 0 || btDevMacAddress.Length == 0)
                {
                    return;
                }

                foreach (BluetoothDeviceInfo deviceInfo in pBluetoothDeviceInfos)
                {
                    // Name and address must both match exactly, case-sensitive. Only the first
                    // match is flagged, and IsActive mirrors its Authenticated state.
                    if (deviceInfo.Name == btDevName && deviceInfo.Address == btDevMacAddress)
                    {
                        deviceInfo.IsSelected   = true;
                        deviceInfo.IsActive     = (deviceInfo.Authenticated) ? true : false;

                        break;
                    }
                }


            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public void AuthenticateDevice(BluetoothDeviceInfo btDeviceInfo)
        {
            try
            {
                this.AuthenticateDevice(btDeviceInfo.Index, btDeviceInfo.Address);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public void AuthenticateDevice(int btDeviceIndex, string btDeviceMacAddress)
        {
            int             lResult         = 0;
            StringBuilder   sbReportedName  = new StringBuilder(BluetoothControl.VAL_MAX_BUFFER_SIZE);      // no use
            StringBuilder   sbCombineName   = new StringBuilder(BluetoothControl.VAL_MAX_BUFFER_SIZE);      // no use

            try
            {
                // The native call takes the enumeration index, so the index must come from an
                // enumeration run against the same device count.
                lResult = NativeBtSocket.GBFunc((int)BtFunction.BTS_GIGA_AUTH_DEVICE, btDeviceIndex, sbReportedName, sbCombineName);

                // Any result other than the success code raises InvalidOperationException with no
                // message.
                if (lResult != (int)BtAuthenticationResult.BTS_AUTHENTICATE_SUCCESS)
                {
                    throw new InvalidOperationException();
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public bool IsDeviceExist(BluetoothDeviceInfo btDeviceInfo)
        {
            return this.IsDeviceExist(btDeviceInfo.Address);
        }

        /// <summary>
        /// Returns true only when a dongle is present, devices were counted, the address is
        /// non-empty, and the enumerated device with that exact address is authenticated; a device
        /// that is found but unauthenticated gives false.
        /// </summary>
        public bool IsDeviceExist(string btDeviceMacAddress)
        {

            bool                lResult     = false;
            List<BluetoothDeviceInfo>   devInfos;

            if (this.DongleExist == false)
            {
                return lResult;
            }
            if (this.DeviceCount == 0)
            {
                return lResult;
            }
            if (btDeviceMacAddress.Length == 0)
            {
                return lResult;
            }

            // A fresh list each call, so this check leaves no enumeration results on the object.
            devInfos    = new List<BluetoothDeviceInfo>();

            try
            {
                RetrieveDeviceInfos(ref devInfos);

                foreach (BluetoothDeviceInfo deviceInfo in devInfos)
                {
                    if (deviceInfo.Address == btDeviceMacAddress)
                    {
                        lResult = (deviceInfo.Authenticated) ? true : false;
                        break;
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return lResult;

        }

        /// <summary>
        /// Queries the native layer directly without updating DongleExist, so the two can differ
        /// until Init runs again.
        /// </summary>
        public bool IsDongleExist()
        {

            bool            lResult     = false;
            int             lApiRet     = 0;
            StringBuilder   sbBuf       = new StringBuilder(BluetoothControl.VAL_MAX_BUFFER_SIZE);      // no use
            StringBuilder   sbDevName   = new StringBuilder(BluetoothControl.VAL_MAX_BUFFER_SIZE);      // no use

            try
            {
                lApiRet = NativeBtSocket.GBFunc((int)BtFunction.BTS_GIGA_CORE_EXIST, 0, sbBuf, sbDevName);
                // Same rule as Init: only a return of 1 counts as present.
                lResult = (lApiRet == 1) ? true : false;
            }
            catch (System.Exception)
            {
                throw;
            }

            return lResult;
        }
        #endregion

        #region Inner Function
        /// <summary>
        /// Walks indices 0 to DeviceCount-1, making the name, address and state calls for each. An
        /// index whose name or address call returns -1 is dropped, so Index values can have gaps:
        /// with DeviceCount 3 and index 1 failing, the list holds Index 0 and 2.
        /// </summary>
        private void RetrieveDeviceInfos(ref List<BluetoothDeviceInfo> pBluetoothDeviceInfos)
        {

            int             lResult         = 0;
            StringBuilder   sbBuf           = new StringBuilder(BluetoothControl.VAL_MAX_BUFFER_SIZE);
            StringBuilder   sbDevName       = new StringBuilder(BluetoothControl.VAL_MAX_BUFFER_SIZE);           // no use

            if (pBluetoothDeviceInfos == null)
            {
                throw new ArgumentNullException();
            }

            // Cleared before the early returns, so the caller never keeps entries from an earlier
            // call.
            if (pBluetoothDeviceInfos.Count > 0)
            {
                pBluetoothDeviceInfos.Clear();
            }

            if (this.DongleExist == false)
            {
                return;
            }
            if (this.DeviceCount == 0)
            {
                return;
            }

            for (int i = 0; i < this.DeviceCount; ++i)
            {
                lResult = NativeBtSocket.GBFunc((int)BtFunction.BTS_GET_DEVICE_NAME, i, sbBuf, sbDevName);

                // A -1 from the name call drops this index without building an entry.
                if (lResult == -1)
                {
                    continue;
                }

                // check was success or not
                BluetoothDeviceInfo btDeviceInfo    = new BluetoothDeviceInfo();

                btDeviceInfo.Name   = sbBuf.ToString();
                btDeviceInfo.Index  = i;

                // Emptied so the address call writes into a clean buffer rather than after the
                // name text.
                sbBuf.Clear();
                sbDevName.Clear();

                lResult = NativeBtSocket.GBFunc((int)BtFunction.BTS_GET_DEVICE_ADDRESS, i, sbBuf, sbDevName);

                if (lResult == -1)
                {
                    continue;
                }

                // check was success or not
                btDeviceInfo.Address    = sbBuf.ToString();

                sbBuf.Clear();
                sbDevName.Clear();

                // A device whose name equals the fixed name here, ignoring case, is left out even
                // though its name and address were read.
                if (string.Compare(btDeviceInfo.Name, "Norrano RemoteWakeup Support Device", true) == 0)
                {
                    continue;
                }

                lResult = NativeBtSocket.GBFunc((int)BtFunction.BTS_GET_DEVICE_STATE, i, sbBuf, sbDevName);
                // Authenticated only when the state call returns the same success code that
                // AuthenticateDevice checks.
                btDeviceInfo.Authenticated  = (lResult == (int)BtAuthenticationResult.BTS_AUTHENTICATE_SUCCESS) ? true : false;

                pBluetoothDeviceInfos.Add(btDeviceInfo);
            }
        }
        #endregion
    }
}
