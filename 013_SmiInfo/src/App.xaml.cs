using System.Windows;

namespace SmiInfo
{
    /// <summary>
    /// The main window's constructor does the whole task and closes it; the program then ends.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow();
            Shutdown();
        }
    }
}
