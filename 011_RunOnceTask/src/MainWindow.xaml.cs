/*
 * Finds the folder that holds the running assembly, makes it the current directory, and starts
 * AutoGreenBG.exe from there before the window closes itself. The constructor drives the steps in
 * order: RetrieveWorkDirectory, then ChangeWorkDirectory, then ExecuteAutoGreenBgApp, which calls
 * ExecuteApp. Each of the later steps returns early on an empty path. Exceptions are written to
 * the console at each level and rethrown up to the constructor, which swallows them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

using Norrano.SystemManagement;
using System.Threading;
using System.IO;
using System.Reflection;

namespace RunOnceTask
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// When waiting for exit, the process is checked every 2000 ms up to 10 times, so the wait
        /// is capped at about 20 seconds.
        /// </summary>
        private const int VAL_MAX_WAIT_TIME     = 2000;
        private const int VAL_MAX_CHECK_COUNT   = 10;
        private const string STR_AUTOGREENBG_EXE    = "AutoGreenBG.exe";
        private const string STR_AUTOGREENBG_NAME   = "AutoGreenBG";
        public MainWindow()
        {
            InitializeComponent();

            // Catching here lets a failed launch still reach Close below instead of escaping the
            // constructor.
            try
            {
                string strWorkDirectory = string.Empty;
                // The value stays empty if no directory can be resolved, and every later step then
                // returns without acting.
                RetrieveWorkDirectory( ref strWorkDirectory );
                ChangeWorkDirectory( strWorkDirectory );
                ExecuteAutoGreenBgApp( strWorkDirectory );
            }
            catch ( Exception excep )
            {
                System.Console.WriteLine( excep.Message );
            }

            this.Close();
        }

        private void ChangeWorkDirectory( string newWorkDirectory )
        {
            if ( newWorkDirectory.Length == 0 )
                return;
            
            string strWorkDirectoryCurrent = Directory.GetCurrentDirectory();
            // Paths that differ only in letter case count as equal, so the directory is not set
            // again.
            if( string.Compare( strWorkDirectoryCurrent, newWorkDirectory, true ) == 0 )
                return;
            Directory.SetCurrentDirectory( newWorkDirectory );
        }

        private void RetrieveWorkDirectory( ref string pWorkDirectory )
        {
            string strWorkDirectory = string.Empty;

            string exeFilePath = string.Empty;
            string curWorkDirectory = Directory.GetCurrentDirectory();
            exeFilePath = Assembly.GetExecutingAssembly().Location;
            // For example, a Location of C:\Apps\RunOnceTask.exe gives C:\Apps.
            strWorkDirectory = System.IO.Path.GetDirectoryName( exeFilePath );

            // The ref argument is only overwritten when a directory was found, so the caller's
            // value is kept otherwise.
            if ( strWorkDirectory.Length > 0 )
                pWorkDirectory = strWorkDirectory;
        }

        private void ExecuteAutoGreenBgApp( string workDirectory )
        {
            if ( workDirectory.Length == 0 )
                return;

            try
            {
                string strFullPathName = System.IO.Path.Combine( workDirectory, STR_AUTOGREENBG_EXE );
                // Passing false starts the program and returns at once without polling.
                ExecuteApp( strFullPathName, false );
            }
            catch ( Exception excep )
            {
                System.Console.WriteLine( excep.Message );
                // Rethrowing with throw keeps the stack trace, so one failure can print its
                // message at up to three levels.
                throw;
            }
        }

        private void ExecuteApp( string exeFilePath, bool bWaitExit )
        {
            if ( exeFilePath.Length == 0 )
                return;

            try
            {
                // Execute Application
                AppProcess appProcess = new AppProcess();
                appProcess.Initialize( exeFilePath );
                appProcess.Start();
                if ( bWaitExit == false )
                    return;

                // checking process information whether process exists
                // if process exists, check again after waiting timeout
                // process checking count is restricted to 10
                for ( int index = 0; index < VAL_MAX_CHECK_COUNT; ++index )
                {
                    Thread.Sleep( VAL_MAX_WAIT_TIME ); // Wait for a while
                    // Polling stops as soon as the process is gone; after ten checks the method
                    // returns even if it still runs.
                    if ( appProcess.IsProcessExist() == false )
                        break;
                }
            }
            catch ( Exception excep )
            {
                System.Console.WriteLine( excep.Message );
                throw;
            }
        }
    }
}
