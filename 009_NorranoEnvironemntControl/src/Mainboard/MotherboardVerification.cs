/*
 * Prepares per-project verification state for this machine. It picks an Intel or AMD hardware
 * helper based on the CPU vendor and aligns the helper's project name. It then makes sure the
 * registry path of company key, project name and Verification exists under HKEY_LOCAL_MACHINE. The
 * public methods pass through to that helper and return false or do nothing when it is absent.
 */
using Microsoft.Win32;
using Norrano.EnvironemntControl.Processor;
using Norrano.EnvironemntControl.Diagnostics;
using Norrano.WinRegistry;

namespace Norrano.EnvironemntControl.Mainboard
{
	public class MotherboardVerification
	{
		protected const string REG_SUBKEY_FOLDER			= "Verification";
		protected const string REG_DEFAULT_PROJECT_NAME		= "ThermalConsole";
		private HardwareAssistance m_hardwareHelper;
		private RegistryKeyHandle m_registryMgr;

		public MotherboardVerification()
			: this("ThermalConsole")
		{

		}

		public MotherboardVerification(string projectName)
		{
			// An empty name falls back to ThermalConsole; a null name throws at Length.
			string tempProjectName		= (projectName.Length > 0) ? projectName : REG_DEFAULT_PROJECT_NAME;
			InitObjects(tempProjectName);
		}

		//------Instance Properties/Indexers------//

		public string ProductName
		{
			get;
			protected set;
		}

		public string SubkeyPath
		{
			get;
			protected set;
		}


		//------Instance Methods------//

		public void CreateHardwareRegInfo()
		{
			if (m_hardwareHelper == null)
			{
				return;
			}

			m_hardwareHelper.CreateHardwareRegInfo();
		}

		public bool IsHardwareRegInfoExist()
		{
			if (m_hardwareHelper == null)
			{
				return false;
			}

			return m_hardwareHelper.IsHardwareRegInfoExist();
		}

		public void ReviseModel()
		{
			if (m_hardwareHelper == null)
			{
				return;
			}

			m_hardwareHelper.RenewModelInfo();
		}

		public bool IsModelDifferent()
		{
			if (m_hardwareHelper == null)
			{
				return false;
			}

			return m_hardwareHelper.IsModelDifferent();
		}

		//------Protected Functions------//

		protected void RetrieveSubKey(ref string pSubkey)
		{
			string companySubKey = string.Empty;

			RegistryNorranoKeyPath.Get(out companySubKey);

			// Builds the company key, ProductName and Verification joined by backslashes.
			// ProductName is read here, so this depends on InitObjects having set it.
			pSubkey			= string.Format("{0}\\{1}\\{2}", companySubKey, ProductName, REG_SUBKEY_FOLDER);
		}

		protected void RetrieveSubKey(ref string pCompanySubkey, ref string pRootSubkey, ref string pSubkey)
		{
			string companySubKey	= string.Empty;

			RegistryNorranoKeyPath.Get(out companySubKey);

			pCompanySubkey	= companySubKey;
			// Returns all three nested paths so callers can create each level in turn.
			pRootSubkey		= string.Format("{0}\\{1}", companySubKey, ProductName);

			pSubkey			= string.Format("{0}\\{1}\\{2}", companySubKey, ProductName, REG_SUBKEY_FOLDER);
		}

		//------Private Functions------//

		private void InitObjects(string projectName)
		{
			GenericCPU genericCPU = new GenericCPU();

			if (genericCPU.Vendor == ProcessorVendors.Intel)
			{
				m_hardwareHelper	= new IntelHardwareAid();
			}
			else
			{
				m_hardwareHelper	= new AmdHardwareAid();
			}

			// The compare ignores case, so the helper is renamed only when the names differ in
			// more than letter case.
			if (0 != string.Compare(m_hardwareHelper.ProjectName, projectName, true))
			{
				m_hardwareHelper.ChangeProjectName(projectName);
			}

			if (m_registryMgr == null)
			{
				m_registryMgr = new RegistryKeyHandle();
			}

			// Set before RetrieveSubKey below, whose paths embed ProductName.
			ProductName = projectName;

			string norranoSubkey		= string.Empty;
			string rootSubkey		= string.Empty;
			string subkeyPath		= string.Empty;
			RetrieveSubKey(ref norranoSubkey, ref rootSubkey, ref subkeyPath);

			SubkeyPath	= subkeyPath;
			// Creates missing keys parent first: the company key, then the project root, then
			// Verification.
			if (!m_registryMgr.IsSubkeyExist(Microsoft.Win32.RegistryHive.LocalMachine, norranoSubkey))
			{
				m_registryMgr.CreateSubKey(Microsoft.Win32.RegistryHive.LocalMachine, norranoSubkey);
			}

			if (!m_registryMgr.IsSubkeyExist(Microsoft.Win32.RegistryHive.LocalMachine, rootSubkey))
			{
				m_registryMgr.CreateSubKey(Microsoft.Win32.RegistryHive.LocalMachine, rootSubkey);
			}

			if (!m_registryMgr.IsSubkeyExist(Microsoft.Win32.RegistryHive.LocalMachine, subkeyPath))
			{
				m_registryMgr.CreateSubKey(Microsoft.Win32.RegistryHive.LocalMachine, subkeyPath);
			}
		}
	}
}
