/*
 * Keeps a file path and offers an existence check and a delete that does nothing when the path is
 * empty or the file is missing.
 */
using System.IO;

namespace Norrano.Xml
{
	public class XmlBaseFile
	{
		protected string m_filePath = string.Empty;
		
		public string FilePath
		{
			set { m_filePath = value; }
			get { return m_filePath; }
		}
		
		public bool Exists
		{
			get
			{
				if (FilePath.Length == 0) return false;
				
				return (File.Exists(FilePath));
			}
		}
		
		public void Delete()
		{
			if (FilePath.Length == 0) return;
			
			if (!File.Exists(FilePath))return;
			
			File.Delete(FilePath);
		}
	}
}
