/*
 * Drives an external GTuner.exe command-line tool, one process per call. Each method passes a
 * command word, plus a value for Set_FSB, waits for the tool to finish and returns its exit code
 * as the result. No output is read, so every reading, such as Get_FSB, comes back only through the
 * exit code. The class keeps no state between calls, and each call blocks its thread until the
 * tool exits.
 */
using System.Diagnostics;

namespace HW_OBJ
{
    public class Tune
    {
        /// <summary>
        /// The value becomes the second argument, e.g. 200 gives the arguments "SetFF 200".
        /// </summary>
        public int Set_FSB(int FSB_Value)
        {
            Process Myprocess = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            int Rtn;
            startInfo.FileName = "GTuner.exe";
            startInfo.Arguments = "SetFF " + FSB_Value.ToString();
            // Starting without the shell is what lets CreateNoWindow suppress a console window.
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            Myprocess.StartInfo = startInfo;
            // Start throws if the tool cannot be found or launched; nothing here catches it, so
            // the exception reaches the caller.
            Myprocess.Start();
            // Waits in one-second steps with no overall limit, so the call blocks for as long as
            // the tool runs; Refresh only updates cached process data and does not affect the
            // wait.
            do
            {
                if (!Myprocess.HasExited)
                {
                    Myprocess.Refresh();
                }
            }
            while (!Myprocess.WaitForExit(1000));
            // ExitCode must be read before Close, because Close releases the process handle and
            // the code can no longer be read after that.
            Rtn = Myprocess.ExitCode;
            Myprocess.Close();
            return Rtn;

        }
        /// <summary>
        /// Same launch-and-wait sequence with the GetETV command.
        /// </summary>
        public int Check_EVT()
        {
            Process Myprocess = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            int Rtn;
            startInfo.FileName = "GTuner.exe";
            startInfo.Arguments = "GetETV";
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            Myprocess.StartInfo = startInfo;
            Myprocess.Start();
            do
            {
                if (!Myprocess.HasExited)
                {
                    Myprocess.Refresh();
                }
            }
            while (!Myprocess.WaitForExit(1000));
            Rtn = Myprocess.ExitCode;
            Myprocess.Close();
            return Rtn;

        }
        /// <summary>
        /// Sends the fixed arguments "GetF 1"; the reading comes back only as the exit code.
        /// </summary>
        public int Get_FSB()
        {
            Process Myprocess = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            int Rtn;
            startInfo.FileName = "GTuner.exe";
            startInfo.Arguments = "GetF 1";
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            Myprocess.StartInfo = startInfo;
            Myprocess.Start();
              
            do
            {
                if (!Myprocess.HasExited)
                {
                    Myprocess.Refresh();
                }
            }
            while (!Myprocess.WaitForExit(1000));
            Rtn = Myprocess.ExitCode;
            Myprocess.Close();
            return Rtn;

        }
        /// <summary>
        /// Sends GetEV, and the exit code is the reading.
        /// </summary>
        public int Get_Tuner_Vol()
        {
            Process Myprocess = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            int Rtn;
            startInfo.FileName = "GTuner.exe";
            startInfo.Arguments = "GetEV";
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            Myprocess.StartInfo = startInfo;
            Myprocess.Start();
            do
            {
                if (!Myprocess.HasExited)
                {
                    Myprocess.Refresh();
                }
            }
            while (!Myprocess.WaitForExit(1000));
            Rtn = Myprocess.ExitCode;
            Myprocess.Close();
            return Rtn;

        }

        /// <summary>
        /// Sends SupEV and returns the exit code unchanged.
        /// </summary>
        public int Get_Tuner_SUP()
        {
            Process Myprocess = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            int Rtn;
            startInfo.FileName = "GTuner.exe";
            startInfo.Arguments = "SupEV";
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            Myprocess.StartInfo = startInfo;
            Myprocess.Start();
            do
            {
                if (!Myprocess.HasExited)
                {
                    Myprocess.Refresh();
                }
            }
            while (!Myprocess.WaitForExit(1000));
            Rtn = Myprocess.ExitCode;
            Myprocess.Close();
            return Rtn;
                  	 
        }
        /// <summary>
        /// Passes no value, so whatever SetEV applies is decided by the tool itself.
        /// </summary>
        public int Set_Tuner_Vol()
        {
            Process Myprocess = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            int Rtn;
            startInfo.FileName = "GTuner.exe";
            startInfo.Arguments = "SetEV";
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            Myprocess.StartInfo = startInfo;
            Myprocess.Start();
            do
            {
                if (!Myprocess.HasExited)
                {
                    Myprocess.Refresh();
                }
            }
            while (!Myprocess.WaitForExit(1000));
            Rtn = Myprocess.ExitCode;
            Myprocess.Close();
            return Rtn;

        }

    }
}
