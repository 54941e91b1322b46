/*
 * Controls one Windows service through a ServiceController created once in the constructor, by
 * default for the service named HwmRecordService. Status refreshes before each read. Start and
 * Stop check the current state first, act only when a change is needed, wait at most three seconds
 * for the new state and swallow any failure. Continue and Pause poll once a second with no timeout
 * and let exceptions through. IsInstall treats a readable status as proof that the service exists.
 */
using System;
using System.ServiceProcess;
//----------------------------------------------------------------------------------------
namespace Norrano.EnvironemntControl.HwMonitor.Log
{
    /// <summary>
    /// Wraps the Windows service HwmRecordService; every operation quietly does nothing when the
    /// controller is missing, and Start and Stop also when the service is not installed.
    /// </summary>
    public class HardwareMonitorRecordServiceControl
    {
        private const string STR_NAME_SERVICE           = "HwmRecordService";
        /// <summary>
        /// Seconds that Start and Stop wait for the target state; a timeout throws inside their try
        /// blocks and is ignored, so they may return while the service is still changing state.
        /// </summary>
        private const int    VAL_TIMEOUT_WAIT_FOR_STATUS= 3;
        //-------------------------------------------------------------------------------------
        private ServiceController m_serviceMgr;
        //-------------------------------------------------------------------------------------
        public HardwareMonitorRecordServiceControl()
        {
            this.ServiceName = STR_NAME_SERVICE;
            InitObjects(this.ServiceName);
        }
        /// <summary>
        /// The same control over another service.
        /// </summary>
        protected HardwareMonitorRecordServiceControl(string serviceName)
        {
            this.ServiceName = serviceName;
            InitObjects(this.ServiceName);
        }
        //-------------------------------------------------------------------------------------
        public string ServiceName
        {
            // Fixed for the controller at construction; setting it later changes only the name
            // printed by Start and Stop, not the service being controlled.
            get;
            protected set;
        }
        //-------------------------------------------------------------------------------------
        public ServiceControllerStatus Status
        {
            get
            {
                // Without a controller the service is reported as Stopped. Refresh drops the
                // cached status so each read queries the service again; the read is not guarded,
                // so a missing service surfaces here as an exception.
                if (m_serviceMgr == null)
                    return ServiceControllerStatus.Stopped;
                m_serviceMgr.Refresh();
                return m_serviceMgr.Status;
            }
        }
        //-------------------------------------------------------------------------------------
        public void Start()
        {
            if (m_serviceMgr == null)
                return;
            //---------------------------------------------------
            try
            {
                // Reading the status throws when the service is not installed, which is ignored
                // below like any other failure.
                m_serviceMgr.Refresh();
                // Only a fully stopped service is started; one that is running, paused or still
                // changing state is left alone.
                if (m_serviceMgr.Status != ServiceControllerStatus.Stopped)
                    return;
                m_serviceMgr.Start();
                m_serviceMgr.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(VAL_TIMEOUT_WAIT_FOR_STATUS));
                Console.WriteLine("The {0} service status is now set to {1}.", this.ServiceName, m_serviceMgr.Status.ToString());
            }
            catch 
            {   // leave it blank.
            }
        }
        public void Stop()
        {
            if (m_serviceMgr == null)
                return;
            //---------------------------------------------------
            try
            {
                m_serviceMgr.Refresh();
                // Any state other than Stopped, including Paused or a pending state, gets a stop
                // request.
                if (m_serviceMgr.Status == ServiceControllerStatus.Stopped)
                    return;
                m_serviceMgr.Stop();
                m_serviceMgr.Refresh();
                m_serviceMgr.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(VAL_TIMEOUT_WAIT_FOR_STATUS));
                Console.WriteLine("The {0} service status is now set to {1}.", this.ServiceName, m_serviceMgr.Status.ToString());
            }
            catch
            {   // leave it blank.
            }
        }
        //
        public void Continue()
        {
            if (m_serviceMgr == null)
                return;
            // Services that do not accept pause and continue are skipped; there is no try block
            // here, so errors from the request reach the caller.
            if (m_serviceMgr.CanPauseAndContinue == false)
                return;
            m_serviceMgr.Continue();
            // Polls once a second until the status is no longer Paused, with no upper bound on the
            // wait.
            while (m_serviceMgr.Status == ServiceControllerStatus.Paused)
            {
                System.Threading.Thread.Sleep(1000);
                m_serviceMgr.Refresh();
            }
            Console.WriteLine("Status = " + m_serviceMgr.Status);
        }
        public void Pause()
        {
            if (m_serviceMgr == null)
                return;
            if (m_serviceMgr.CanPauseAndContinue == false)
                return;
            m_serviceMgr.Pause();
            // Polls once a second with no timeout until the service is paused, or has stopped
            // instead.
            while (m_serviceMgr.Status != ServiceControllerStatus.Paused
                && m_serviceMgr.Status != ServiceControllerStatus.Stopped)
            {
                System.Threading.Thread.Sleep(1000);
                m_serviceMgr.Refresh();
            }
            Console.WriteLine("Status = " + m_serviceMgr.Status);
        }
        //-------------------------------------------------------------------------------------
        public bool IsInstall()
        {
            bool bResult = false;
            if (m_serviceMgr == null)
                return bResult;
            try
            {
                // Reading the status of a service that is not installed throws, and the catch
                // turns that into false.
                ServiceControllerStatus status = m_serviceMgr.Status;
                bResult = true;
            }
            catch
            {
                bResult = false;
            }
            return bResult;
        }
        //-------------------------------------------------------------------------------------
        private void InitObjects(string serviceName)
        {
            // The controller is built only once, and the service name it uses is fixed from then
            // on.
            if (m_serviceMgr == null)
                m_serviceMgr = new ServiceController(serviceName);
        }
        //-------------------------------------------------------------------------------------
    }
}
