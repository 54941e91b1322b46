using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace SensorDetector
{
    /// <summary>
    /// One copy runs at a time: a second one exits at once.
    /// </summary>
    public partial class App : Application, Microsoft.Shell.ISingleInstanceApp
    {
        private Mutex m_singleInstance;

        protected override void OnStartup(StartupEventArgs e)
        {
            bool bCreatedNew;
            m_singleInstance = new Mutex(true, "Norrano.SensorDetector", out bCreatedNew);
            if (!bCreatedNew)
            {
                // Shutdown would still let WPF open the StartupUri window.
                Environment.Exit(0);
            }
            base.OnStartup(e);
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            return true;
        }
    }
}
