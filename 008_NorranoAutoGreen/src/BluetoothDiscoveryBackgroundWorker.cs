/*
 * Runs the BluetoothControl enumeration on a BackgroundWorker thread and raises DiscoveryCompleted
 * when it finishes. Discovery starts a run only when none is pending, clearing the stored list
 * first. The worker calls Init with the scan time as the timeout multiplier, copies DongleExist
 * and DeviceCount, and fills the shared list. OnOperationCompleted drops the worker reference,
 * which is what allows the next Discovery, then forwards the completion args. Results are read
 * with GetRemoteDeviceInfos after completion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Norrano.AutoGreen
{
    public class BluetoothDiscoveryBackgroundWorker
    {
        #region Member Variable

        BackgroundWorker            mBackgroundWorker;
        /// <summary>
        /// Filled by the worker thread and cleared at the start of each accepted Discovery call.
        /// </summary>
        List<BluetoothDeviceInfo>   mBluetoothDeviceInfos;

        #endregion

        #region Event Handler

        public event OnBluetoothDiscoveryCompletedEventHandler DiscoveryCompleted;

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// The scan time is read from AutoGreenConfig once, at construction.
        /// </summary>
        public BluetoothDiscoveryBackgroundWorker()
        {
            AutoGreenConfig autoGreenConfig = new AutoGreenConfig();

            this.DeviceScanTime = autoGreenConfig.DeviceScanTime;

            this.mBluetoothDeviceInfos  = new List<BluetoothDeviceInfo>();
        }

        #endregion

        #region Property

        public bool     DongleExist         { get; private set; }
        public uint     DeviceCount         { get; private set; }
        public uint     DeviceScanTime      { get; set; }
        /// <summary>
        /// False whenever no run is pending, because the worker reference is null then.
        /// </summary>
        public bool     IsBusy              
        { 
            get
            {
                bool            isBusy      = false;

                if (this.mBackgroundWorker == null)
                {
                    return isBusy;
                }

                isBusy  = this.mBackgroundWorker.IsBusy;
                return isBusy;
            }
        }

        #endregion

        #region Interface Function

        public void Discovery()
        {
            if (this.mBackgroundWorker != null)
            {
                return;
            }

            this.Discovery(this.DeviceScanTime);
        }

        /// <summary>
        /// A call made while a run is pending is ignored, including its scan time. An accepted time
        /// stays in DeviceScanTime for later parameterless calls.
        /// </summary>
        public void Discovery(uint btScanTime)
        {
            if (this.mBackgroundWorker != null)
            {
                return;
            }

            if (this.mBluetoothDeviceInfos.Count > 0)
            {
                this.mBluetoothDeviceInfos.Clear();
            }

            this.DeviceScanTime = btScanTime;
            this.StartWork();
        }

        /// <summary>
        /// Hands back a copy of the internal list, so the caller's list does not change if a later
        /// discovery clears it.
        /// </summary>
        public void GetRemoteDeviceInfos(ref List<BluetoothDeviceInfo> pbtDeviceInfos)
        {
            // The argument must be non-null; the caller's list is always cleared. If results
            // exist, the ref is pointed at a new list holding the same BluetoothDeviceInfo
            // objects, so the caller's original list object stays empty.
            if (pbtDeviceInfos.Count > 0)
            {
                pbtDeviceInfos.Clear();
            }

            if (this.mBluetoothDeviceInfos.Count == 0)
            {
                return;
            }

            pbtDeviceInfos  = new List<BluetoothDeviceInfo>(this.mBluetoothDeviceInfos);
        }

        #endregion

        #region Inner Function

        private void StartWork()
        {
            this.mBackgroundWorker                          = new BackgroundWorker();
            this.mBackgroundWorker.WorkerSupportsCancellation   = false;
            this.mBackgroundWorker.WorkerReportsProgress        = false;

            this.mBackgroundWorker.DoWork                   += new DoWorkEventHandler(PerformLongRunningOperation);
            this.mBackgroundWorker.RunWorkerCompleted       += new RunWorkerCompletedEventHandler(OnOperationCompleted);

            this.mBackgroundWorker.RunWorkerAsync();
        }

        private void CancelWork()
        {
            if (mBackgroundWorker == null)
            {
                return;
            }

            mBackgroundWorker.CancelAsync();
        }

        /// <summary>
        /// Nulling the reference first lets a DiscoveryCompleted handler call Discovery again
        /// immediately.
        /// </summary>
        private void OnOperationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.mBackgroundWorker  = null;
            if (this.DiscoveryCompleted == null)
            {
                return;
            }

            this.DiscoveryCompleted(sender, e);
        }

        private void ReportOperationProgress(object sender, ProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// Returns with an empty list when there is no dongle or no device. Exceptions are
        /// swallowed, leaving whatever properties and entries were set before the failure.
        /// </summary>
        private void PerformLongRunningOperation(object sender, DoWorkEventArgs e)
        {

            BluetoothControl        btLoader        = new BluetoothControl();

            try
            {
                btLoader.Init(this.DeviceScanTime);

                this.DongleExist    = btLoader.DongleExist;
                this.DeviceCount    = btLoader.DeviceCount;

                if (btLoader.DongleExist == false)
                {
                    return;
                }

                if (btLoader.DeviceCount == 0)
                {
                    return;
                }

                // Passes the field by ref; RetrieveDeviceInfos clears and refills that same list
                // object.
                btLoader.GetDeviceInfos(ref this.mBluetoothDeviceInfos);
            }
            catch (System.Exception)
            {
            }

        }
        #endregion

    }
}
