using System;
using System.ComponentModel;
using Norrano.AutoGreen;

namespace Norrano.AutoGreen
{
    /// <summary>
    /// This class means to execute Bluetooth authenticate procedure by BackgroundWorker
    /// </summary>
    public class BluetoothAuthenticateBackgroundWorker
    {
        /// <summary>
        /// Runs one Bluetooth pairing on a BackgroundWorker thread and reports through
        /// AuthenticateCompleted. The BluetoothControl given to the constructor is used from the
        /// worker thread.
        /// </summary>
        private const int VAL_MAX_BUFFER_SIZE = 256;

        private BackgroundWorker m_backgroundWorker = null;
        private BluetoothControl m_bluetoothMgr = null;

        #region Property
        /// <summary>
        /// property of device index of working device
        /// </summary>
        public int DeviceIndex { get; private set; }

        /// <summary>
        /// property of working device mac address
        /// </summary>
        public string DeviceMacAddress { get; private set; }

        /// <summary>
        /// property of authenticate result
        /// </summary>
        public bool Result { get; private set; }

        /// <summary>
        /// whether the background authenticate work is running
        /// </summary>
        public bool IsBusy
        {
            // With no worker, for example before the first call or after completion, this reports
            // not busy.
            get
            {
                bool isBsy = false;

                if (m_backgroundWorker == null)
                {
                    return isBsy;
                }
                isBsy = m_backgroundWorker.IsBusy;
                return isBsy;
            }
        }
        #endregion Property

        /// <summary>
        /// public constructor
        /// </summary>
        /// <param name="bluetoothMgr"></param>
        public BluetoothAuthenticateBackgroundWorker(BluetoothControl bluetoothMgr)
        {
            if (bluetoothMgr == null) throw new ArgumentNullException();

            // -1 and an empty address mean no device has been requested yet.
            DeviceIndex = -1;
            DeviceMacAddress = String.Empty;
            Result = false;
            m_bluetoothMgr = bluetoothMgr;
        }

        /// <summary>
        /// Perform bluetooth device authenticate pairing
        /// </summary>
        /// <param name="btDeviceInfo">bluetooth device information</param>
        public void AuthenticateDevice(BluetoothDeviceInfo btDeviceInfo)
        {
            try
            {
                // A null btDeviceInfo throws NullReferenceException before any work starts.
                AuthenticateDevice(btDeviceInfo.Index, btDeviceInfo.Address);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Perform bluetooth device authenticate pairing
        /// </summary>
        /// <param name="btDeviceIndex">bluetooth device index</param>
        /// <param name="btDeviceMacAddress">bluetooth device mac address</param>
        public void AuthenticateDevice(int btDeviceIndex, string btDeviceMacAddress)
        {
            try
            {
                // Target and Result are set before the worker starts, because the worker thread
                // reads DeviceIndex and DeviceMacAddress.
                DeviceIndex = btDeviceIndex;
                DeviceMacAddress = btDeviceMacAddress;
                Result = false;
                StartWork();
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region Private Method
        /// <summary>
        /// Each call builds a fresh worker; the previous reference is replaced, not reused.
        /// </summary>
        private void StartWork()
        {
            //assign a new thread to perform bluetooth communication
            m_backgroundWorker = new BackgroundWorker();

            m_backgroundWorker.WorkerSupportsCancellation = false;
            m_backgroundWorker.WorkerReportsProgress = false;
            m_backgroundWorker.DoWork += new DoWorkEventHandler(PerformLongRunningOperation);
            m_backgroundWorker.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(OnOperationCompleted);

            // Returns at once; the outcome arrives through AuthenticateCompleted.
            m_backgroundWorker.RunWorkerAsync();
        }

        private void CancelWork()
        {
            if (m_backgroundWorker == null) return;

            m_backgroundWorker.CancelAsync();
        }

        private void OnOperationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared before the event is raised, so IsBusy is already false inside the handler
            // and the handler may start another pairing.
            m_backgroundWorker = null;
            if (AuthenticateCompleted != null)
            {
                // sender is the finished BackgroundWorker, not this object. Any exception from the
                // pairing arrives in e.Error, as BackgroundWorker passes it.
                AuthenticateCompleted(sender, e);
            }
        }

        // Handling progress reports from the asynchronous operation
        void ReportOperationProgress(object sender, ProgressChangedEventArgs e)
        {
        }

        // Starting the long-running operation on a separate thread
        void PerformLongRunningOperation(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Result becomes true only if AuthenticateDevice returns without throwing. A throw
                // leaves it false and ends the work with the exception.
                Result = false;
                m_bluetoothMgr.AuthenticateDevice(DeviceIndex, DeviceMacAddress);
                Result = true;

            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion Private Method

        #region definitions
        /// <summary>
        /// This event handler can be registered so that object can respond to this event.
        /// </summary>
        public event OnBluetoothAuthenticateCompletedEventHandler AuthenticateCompleted;
        #endregion definitions
    }
}
