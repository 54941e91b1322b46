/*
 * Reads and writes a set of performance tunes as one XML file in which a root element holds one
 * child element per tune. Reading empties four caller-supplied collections and sorts each
 * deserialized tune into one of them by its Type. Writing serializes the four collections back in
 * a fixed order under a root that carries a ProfileIndex attribute. The path must be set, through
 * the constructor or FilePath, before Read, Write or DeleteFile is called.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Linq;
using Norrano.Xml;

namespace bralezo
{
	internal class PerformanceTuneFile
	{
		/// <summary>
		/// Starts as an empty string so that the Length checks in Exists, Read and Write work
		/// without a null check. Assigning null through FilePath or the constructor would make
		/// those checks throw NullReferenceException.
		/// </summary>
		private string m_filePath = string.Empty;
		
		public PerformanceTuneFile()
		{
			m_filePath = string.Empty;
		}
		
		public PerformanceTuneFile(string filePath)
		{
			m_filePath = filePath;
		}
		
		public string FilePath
		{
			set { m_filePath = value; }
			get { return m_filePath; }
		}
		
		public bool Exists
		{
			get
			{
				// An empty path counts as missing without touching the file system.
				if (FilePath.Length == 0) return false;
				
				return (File.Exists(FilePath));
			}
		}
		
		public void Read(int profileIndex, 
		                 ref PerformanceTuneCollection coresPerformanceTunes,
		                 ref PerformanceTuneCollection frequencyPerformanceTunes,
		                 ref PerformanceTuneCollection graphicPerformanceTunes,
		                 ref PerformanceTuneCollection voltagePerformanceTunes)
		{
			// Both an empty path and an absent file raise FileNotFoundException before any
			// collection is touched, so the caller's tunes stay as they were.
			if (FilePath.Length == 0) throw new FileNotFoundException();
			if (!File.Exists(FilePath)) throw new FileNotFoundException();
			
			// The collections are emptied in place before parsing starts. If a later element fails
			// to deserialize, the exception propagates and the collections keep only the tunes
			// read up to that point.
			if (coresPerformanceTunes.Count > 0) coresPerformanceTunes.Clear();
			if (frequencyPerformanceTunes.Count > 0) frequencyPerformanceTunes.Clear();
			if (graphicPerformanceTunes.Count > 0) graphicPerformanceTunes.Clear();
			if (voltagePerformanceTunes.Count > 0) voltagePerformanceTunes.Clear();
			
			try
			{
				XDocument xml = XDocument.Load(FilePath);
				
				XElement root = XElement.Load(FilePath);
				
				// Each direct child of the root is one serialized tune. For example, three
				// children typed Cores, Cores and Voltage end up as two entries in
				// coresPerformanceTunes and one in voltagePerformanceTunes.
				foreach (XElement e in root.Elements())
				{
					var p = XmlGenerater.FromXElement<PerformanceTune>(e);
					
					// A tune whose Type matches none of the four branches is dropped without
					// error.
					if (p.Type == OVERCLOCK_CONTROL_TYPE.Cores)
					{
						coresPerformanceTunes.Add(p);
					}
					else if (p.Type == OVERCLOCK_CONTROL_TYPE.Frequency)
					{
						frequencyPerformanceTunes.Add(p);
					}
					else if (p.Type == OVERCLOCK_CONTROL_TYPE.Graphic)
					{
						graphicPerformanceTunes.Add(p);
					}
					else if (p.Type == OVERCLOCK_CONTROL_TYPE.Voltage)
					{
						voltagePerformanceTunes.Add(p);
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}
		
		/// <summary>
		/// Works exactly like the overload that takes a profile index: the same checks, the same
		/// clearing and the same routing by Type.
		/// </summary>
		public void Read(ref PerformanceTuneCollection coresPerformanceTunes,
		                 ref PerformanceTuneCollection frequencyPerformanceTunes,
		                 ref PerformanceTuneCollection graphicPerformanceTunes,
		                 ref PerformanceTuneCollection voltagePerformanceTunes)
		{
			if (FilePath.Length == 0) throw new FileNotFoundException();
			if (!File.Exists(FilePath)) throw new FileNotFoundException();
			
			if (coresPerformanceTunes.Count > 0) coresPerformanceTunes.Clear();
			if (frequencyPerformanceTunes.Count > 0) frequencyPerformanceTunes.Clear();
			if (graphicPerformanceTunes.Count > 0) graphicPerformanceTunes.Clear();
			if (voltagePerformanceTunes.Count > 0) voltagePerformanceTunes.Clear();
			
			try
			{
				XDocument xml = XDocument.Load(FilePath);
				
				XElement root = XElement.Load(FilePath);
				
				foreach (XElement e in root.Elements())
				{
					var p = XmlGenerater.FromXElement<PerformanceTune>(e);
					
					if (p.Type == OVERCLOCK_CONTROL_TYPE.Cores)
					{
						coresPerformanceTunes.Add(p);
					}
					else if (p.Type == OVERCLOCK_CONTROL_TYPE.Frequency)
					{
						frequencyPerformanceTunes.Add(p);
					}
					else if (p.Type == OVERCLOCK_CONTROL_TYPE.Graphic)
					{
						graphicPerformanceTunes.Add(p);
					}
					else if (p.Type == OVERCLOCK_CONTROL_TYPE.Voltage)
					{
						voltagePerformanceTunes.Add(p);
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}
		
		public void Write(int profileIndex, 
		                  ref PerformanceTuneCollection coresPerformanceTunes,
		                  ref PerformanceTuneCollection frequencyPerformanceTunes,
		                  ref PerformanceTuneCollection graphicPerformanceTunes,
		                  ref PerformanceTuneCollection voltagePerformanceTunes)
		{
			if (FilePath.Length == 0) throw new FileNotFoundException();
			// Each of the four collections must hold at least one tune. Otherwise
			// ArgumentException is thrown before anything is written, and the file keeps its
			// previous content.
			if (coresPerformanceTunes.Count == 0) throw new ArgumentException();
			if (frequencyPerformanceTunes.Count == 0) throw new ArgumentException();
			if (graphicPerformanceTunes.Count == 0) throw new ArgumentException();
			if (voltagePerformanceTunes.Count == 0) throw new ArgumentException();
			
			// The new tree is saved beside the old file first, so a failure inside the try
			// leaves the old file in place.
			
			try
			{
				// Tunes are appended in the order cores, frequency, graphic, voltage, and this
				// becomes the element order in the saved file.
				XElement root = new XElement("PerformanceTunes",
				                             new XAttribute("ProfileIndex", profileIndex));
				
				foreach (var tune in coresPerformanceTunes)
				{
					XElement performanceTune = XmlGenerater.ToXElement<PerformanceTune>(tune);
					root.Add(performanceTune);
				}
				
				foreach (var tune in frequencyPerformanceTunes)
				{
					XElement performanceTune = XmlGenerater.ToXElement<PerformanceTune>(tune);
					root.Add(performanceTune);
				}
				
				foreach (var tune in graphicPerformanceTunes)
				{
					XElement performanceTune = XmlGenerater.ToXElement<PerformanceTune>(tune);
					root.Add(performanceTune);
				}
				
				foreach (var tune in voltagePerformanceTunes)
				{
					XElement performanceTune = XmlGenerater.ToXElement<PerformanceTune>(tune);
					root.Add(performanceTune);
				}
				
				// The temporary file sits beside the target, so a path ending in tunes.xml first
				// writes tunes.xml.tmp.
				string tempPath = FilePath + ".tmp";
				root.Save(tempPath);
				// File.Move throws IOException when the destination already exists, so the old
				// file is removed only after the temporary file has been saved.
				if (File.Exists(FilePath)) File.Delete(FilePath);
				File.Move(tempPath, FilePath);
			}
			catch (Exception)
			{
				throw;
			}
		}
		
		public void DeleteFile()
		{
			// Does nothing when the path is empty or the file is absent.
			if (!Exists)return;
			
			File.Delete(FilePath);
		}
		
		/// <summary>
		/// Builds an XmlSerializer for PerformanceTune and reads the tune directly from the
		/// element's reader.
		/// </summary>
		PerformanceTune DeSerializer(XElement element)
		{
			XmlSerializer deserializer = new XmlSerializer(typeof(PerformanceTune));
			return (PerformanceTune)deserializer.Deserialize(element.CreateReader());
		}
	}
}
