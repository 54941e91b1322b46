using System;
using System.ServiceProcess;

namespace bralezo
{
    /// <summary>
    /// The EasyTune Windows service: whether it is installed, its state, and starting it.
    /// </summary>
    public class EasyTuneService
    {
        private const string STR_NAME_SERVICE = "EasyTuneService";
        private const int VAL_TIMEOUT_WAIT_FOR_STATUS = 3;

        private readonly ServiceController m_serviceMgr = new ServiceController(STR_NAME_SERVICE);

        public ServiceControllerStatus Status
        {
            get
            {
                m_serviceMgr.Refresh();
                return m_serviceMgr.Status;
            }
        }

        /// <summary>
        /// Installed when the service manager knows its state.
        /// </summary>
        public bool IsInstall()
        {
            try
            {
                ServiceControllerStatus status = m_serviceMgr.Status;
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        public void Start()
        {
            m_serviceMgr.Start();
            m_serviceMgr.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(VAL_TIMEOUT_WAIT_FOR_STATUS));
        }
    }
}
