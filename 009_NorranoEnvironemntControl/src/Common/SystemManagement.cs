using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Norrano.SystemManagement
{
	/// <summary>
	/// The folder of the running program, and the process's working directory set to it.
	/// </summary>
	public class WorkingDirectory
	{
		/// <param name="bChangeNow">True changes the working directory to the program's folder at once.</param>
		public WorkingDirectory(bool bChangeNow)
		{
			if (bChangeNow)
			{
				Change2ExeDirectory();
			}
		}

		public string ExeDirectory
		{
			get { return AppDomain.CurrentDomain.BaseDirectory; }
		}

		public void Change2ExeDirectory()
		{
			Directory.SetCurrentDirectory(ExeDirectory);
		}

		/// <summary>
		/// The program's folder when bExeDirectory is true, otherwise the working directory.
		/// </summary>
		public static string GetCurrentDirectory(bool bExeDirectory)
		{
			return bExeDirectory ? AppDomain.CurrentDomain.BaseDirectory : Directory.GetCurrentDirectory();
		}
	}

	/// <summary>
	/// Entries of HKLM\...\RunOnce: programs Windows starts once at the next logon.
	/// </summary>
	public class AppRunOnce
	{
		private const string REG_SUBKEY_RUNONCE = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";

		public void Write(string valueName, string exeFilePath)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(REG_SUBKEY_RUNONCE))
			{
				key.SetValue(valueName, exeFilePath, RegistryValueKind.String);
			}
		}

		public void Delete(string valueName)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(REG_SUBKEY_RUNONCE))
			{
				key.DeleteValue(valueName, false);
			}
		}
	}

	/// <summary>
	/// Starts a program in its own folder and tells whether it still runs.
	/// </summary>
	public class AppProcess
	{
		private string m_exeFilePath = string.Empty;
		private Process m_process;

		public void Initialize(string exeFilePath)
		{
			m_exeFilePath = exeFilePath;
		}

		public bool Start()
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(m_exeFilePath);
			startInfo.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(m_exeFilePath));
			startInfo.UseShellExecute = false;
			m_process = Process.Start(startInfo);
			return m_process != null;
		}

		public bool IsProcessExist()
		{
			return m_process != null && !m_process.HasExited;
		}
	}
}
