using System.Windows;

namespace RunOnceTask
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The main window's constructor starts the program and closes the window; the
        /// application then ends.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow();
            Shutdown();
        }
    }
}
