/*
 * Holds shared types: a window handle paired with its title, static string-to-id dictionaries for
 * platforms and CPU families, a status enum for receiving an image over the network, and an
 * operating-system enum.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ubssrv
{
	/*窗口结构*/
	[Serializable()]
	public struct WndInfo
	{
		public IntPtr hWnd;
		public String WndTitle;
		public WndInfo(IntPtr _hWnd, String _Title)
		{
			hWnd = _hWnd;
			WndTitle = _Title;
		}
	};

}

internal class PlatformTables
{
	/*hashtable*/
	internal static Dictionary<string, int> PlatformIds;
	/*hashtable*/
	internal static Dictionary<string, int> CpuFamilyIds;
}

namespace ubssrv
{
	internal enum NetReceiveImageStatus
	{
		NRI_INIT = 0,
		NRI_BEGIN_RECEIVING = 1,
		NRI_RECEIVING = 2,
		NRI_COMPLETE = 3,
		NRI_ERROR = 4,
		NRI_MAX_FIELD = 5
	};

	public enum OSTYPE
	{
		UNKNOW,	//WIN2000 Later...
		WIN2K,	//WIN2000
		WINXP,	//WINXP
		WINXP64,	//WINXP64
		VISTA32,	//vista 32
		VISTA64,	//vista 64
		WIN7,		//WIN7
		WIN7_64,	//WIN7_64
		WIN8,			//WIN8
		WIN8_64		//WIN8_64
	};
}
