/*
 * Wraps reading, writing and deleting named values under a subkey of HKEY_LOCAL_MACHINE in the
 * 32-bit registry view. Every method opens the key with CreateSubKey, so even a lookup creates the
 * subkey when it is missing. Value names are matched ignoring case. An empty subkey or value name
 * makes each method return at once and leaves any out parameter at its default.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace bralezo
{
	public class RegisterKeyHandle
	{
		public bool IsValueNameExist(string subKey, string valueName)
		{
			bool isExist = false;
			
			if (subKey.Length == 0) return isExist;
			if (valueName.Length == 0) return isExist;
			
			try
			{
				RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
				// CreateSubKey opens the key for writing and creates it if it is absent, so
				// checking for a value can leave a new, empty subkey behind.
				RegistryKey currentUserKey = baseKey.CreateSubKey(subKey);
				
				string[] valueNames = currentUserKey.GetValueNames();
				if (valueNames.Count() > 0)
				{
					foreach (string name in valueNames)
					{
						// The third argument makes the comparison case-insensitive, so "Level"
						// matches a stored "LEVEL".
						if (string.Compare(name, valueName, true) == 0)
						{
							isExist = true;
							break;
						}
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
			
			return isExist;
		}
		
		public void DeleteValue(string subKey, string valueName)
		{
			if (subKey.Length == 0) return;
			if (valueName.Length == 0) return;
			
			try
			{
				RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
				RegistryKey currentUserKey = baseKey.CreateSubKey(subKey);
				
				// DeleteValue called with only a name throws ArgumentException when no such value
				// exists, and that exception reaches the caller.
				currentUserKey.DeleteValue(valueName);
			}
			catch (Exception)
			{
				throw;
			}
		}
		
		public void ReadStringValue(string subKey, string valueName, out string pValueText)
		{
			pValueText = string.Empty;
			
			if (subKey.Length == 0) return;
			if (valueName.Length == 0) return;
			
			try
			{
				RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
				RegistryKey currentUserKey = baseKey.CreateSubKey(subKey);
				
				bool isExist = false;
				string[] valueNames = currentUserKey.GetValueNames();
				if (valueNames.Count() > 0)
				{
					foreach (string name in valueNames)
					{
						if (string.Compare(name, valueName, true) == 0)
						{
							isExist = true;
							break;
						}
					}
				}
				
				if (!isExist) return;
				
				// If the name exists but holds a non-string kind, such as a DWORD, this cast
				// throws InvalidCastException.
				pValueText = (string)currentUserKey.GetValue(valueName);
			}
			catch (Exception)
			{
				throw;
			}
		}
		
		public void WriteStringValue(string subKey, string valueName, string valueText)
		{
			if (subKey.Length == 0) return;
			if (valueName.Length == 0) return;
			
			try
			{
				RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
				RegistryKey currentUserKey = baseKey.CreateSubKey(subKey);
				
				currentUserKey.SetValue(valueName, valueText, RegistryValueKind.String);
			}
			catch (Exception)
			{
				throw;
			}
		}
		
		public void ReadDwordValue(string subKey, string valueName, out uint pDwordValue)
		{
			pDwordValue = 0;
			
			if (subKey.Length == 0) return;
			if (valueName.Length == 0) return;
			
			try
			{
				RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
				RegistryKey currentUserKey = baseKey.CreateSubKey(subKey);
				
				bool isExist = false;
				string[] valueNames = currentUserKey.GetValueNames();
				if (valueNames.Count() > 0)
				{
					foreach (string name in valueNames)
					{
						if (string.Compare(name, valueName, true) == 0)
						{
							isExist = true;
							break;
						}
					}
				}
				
				// A missing value is created as a DWORD of 0. The first read therefore returns 0
				// and also leaves the value in the registry for later reads.
				if (!isExist)
				{
					currentUserKey.SetValue(valueName, 0, RegistryValueKind.DWord);
					return;
				}
				
				// GetValue returns a DWORD as an int, so it is turned into text and parsed as a
				// uint. A stored value above int.MaxValue comes back negative, and UInt32.Parse
				// throws OverflowException.
				pDwordValue = UInt32.Parse(currentUserKey.GetValue(valueName, 0).ToString());
			}
			catch (Exception)
			{
				throw;
			}
		}
		
		public void WriteDwordValue(string subKey, string valueName, uint dwordValue)
		{
			if (subKey.Length == 0) return;
			if (valueName.Length == 0) return;
			
			try
			{
				RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
				RegistryKey currentUserKey = baseKey.CreateSubKey(subKey);
				
				currentUserKey.SetValue(valueName, dwordValue, RegistryValueKind.DWord);
			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}
