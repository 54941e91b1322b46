using Microsoft.Win32;

namespace Norrano.WinRegistry
{
	/// <summary>
	/// Reads and writes values of a registry hive through its 32-bit view. Absent keys are created
	/// on write; an absent value reads as 0 or an empty string. Doubled separators in a subkey name
	/// stand for one, as the framework's registry reads them.
	/// </summary>
	public class RegistryKeyHandle
	{
		public bool IsSubkeyExist(RegistryHive hive, string subKey)
		{
			using (RegistryKey key = OpenBaseKey(hive).OpenSubKey(Normalize(subKey)))
			{
				return key != null;
			}
		}

		public void CreateSubKey(RegistryHive hive, string subKey)
		{
			OpenBaseKey(hive).CreateSubKey(Normalize(subKey)).Close();
		}

		public bool IsValueNameExist(RegistryHive hive, string subKey, string valueName)
		{
			return ReadValue(hive, subKey, valueName) != null;
		}

		public void DeleteValue(RegistryHive hive, string subKey, string valueName)
		{
			using (RegistryKey key = OpenBaseKey(hive).OpenSubKey(Normalize(subKey), true))
			{
				if (key != null)
				{
					key.DeleteValue(valueName, false);
				}
			}
		}

		public void ReadDwordValue(RegistryHive hive, string subKey, string valueName, out uint pDwordValue)
		{
			object value = ReadValue(hive, subKey, valueName);
			pDwordValue = (value == null) ? 0 : unchecked((uint)(int)value);
		}

		public void WriteDwordValue(RegistryHive hive, string subKey, string valueName, uint dwordValue)
		{
			WriteValue(hive, subKey, valueName, unchecked((int)dwordValue), RegistryValueKind.DWord);
		}

		public void ReadStringValue(RegistryHive hive, string subKey, string valueName, out string pValueText)
		{
			pValueText = ReadValue(hive, subKey, valueName) as string ?? string.Empty;
		}

		public void WriteStringValue(RegistryHive hive, string subKey, string valueName, string valueText)
		{
			WriteValue(hive, subKey, valueName, valueText, RegistryValueKind.String);
		}

		private static RegistryKey OpenBaseKey(RegistryHive hive)
		{
			return RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
		}

		private static string Normalize(string subKey)
		{
			return System.Text.RegularExpressions.Regex.Replace(subKey, @"\\+", @"\");
		}

		private static object ReadValue(RegistryHive hive, string subKey, string valueName)
		{
			using (RegistryKey key = OpenBaseKey(hive).OpenSubKey(Normalize(subKey)))
			{
				return (key == null) ? null : key.GetValue(valueName);
			}
		}

		private static void WriteValue(RegistryHive hive, string subKey, string valueName, object value, RegistryValueKind kind)
		{
			using (RegistryKey key = OpenBaseKey(hive).CreateSubKey(Normalize(subKey)))
			{
				key.SetValue(valueName, value, kind);
			}
		}
	}

	/// <summary>
	/// The company's root subkey under a hive.
	/// </summary>
	public static class RegistryNorranoKeyPath
	{
		public static void Get(out string pSubkey)
		{
			pSubkey = @"SOFTWARE\NORRANO";
		}
	}
}
