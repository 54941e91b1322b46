// Stand-in for System.ServiceProcess (the Windows service manager), which Mono leaves
// unimplemented: the services are the Service entries of the simulated machine file (name, status,
// canPause); a service that is not there is not installed. State lives for the process.
using System.Linq;
using System.Xml.Linq;
using Interop.gbtlib;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4,
        Paused = 7,
    }

    public class ServiceController
    {
        private readonly string m_serviceName;

        public ServiceController(string name)
        {
            m_serviceName = name;
        }

        private XElement Service
        {
            get
            {
                XElement service = Machine.Root.Elements("Service").FirstOrDefault(e => (string)e.Attribute("name") == m_serviceName);
                if (service == null)
                    throw new InvalidOperationException(string.Format("Service {0} was not found on computer '.'.", m_serviceName));
                return service;
            }
        }

        public ServiceControllerStatus Status
        {
            get { return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), (string)Service.Attribute("status")); }
        }

        public bool CanPauseAndContinue
        {
            get { return (string)Service.Attribute("canPause") == "true"; }
        }

        public void Refresh() { }

        public void Start() { Change(ServiceControllerStatus.Running, ServiceControllerStatus.Stopped); }
        public void Stop() { Change(ServiceControllerStatus.Stopped, ServiceControllerStatus.Running, ServiceControllerStatus.Paused); }
        public void Pause() { Change(ServiceControllerStatus.Paused, ServiceControllerStatus.Running); }
        public void Continue() { Change(ServiceControllerStatus.Running, ServiceControllerStatus.Paused); }

        /// <summary>
        /// This checks the status once and throws at once, where the real class polls until the
        /// timeout ends.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            if (Status != desiredStatus)
                throw new TimeoutException();
        }

        private void Change(ServiceControllerStatus newStatus, params ServiceControllerStatus[] from)
        {
            if (!from.Contains(Status))
                throw new InvalidOperationException(string.Format("Cannot change service {0} from {1}.", m_serviceName, Status));
            // The change is immediate, with no pending state between.
            Service.SetAttributeValue("status", newStatus.ToString());
        }
    }
}
