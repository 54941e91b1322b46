using System;
using System.Management;

namespace Norrano.AutoGreen
{
    /// <summary>
    /// The account the process runs as, and the user logged on to the computer (WMI
    /// Win32_ComputerSystem.UserName, without its domain).
    /// </summary>
    public class UserAccount
    {
        public string UserName
        {
            get { return Environment.UserName; }
        }

        public void GetUserName(out string pUserName)
        {
            pUserName = string.Empty;
            foreach (ManagementObject computer in new ManagementClass("Win32_ComputerSystem").GetInstances())
            {
                string userName = computer["UserName"] as string ?? string.Empty;
                pUserName = userName.Substring(userName.LastIndexOf('\\') + 1);
                break;
            }
        }
    }
}
