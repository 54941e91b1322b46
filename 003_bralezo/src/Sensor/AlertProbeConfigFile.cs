/*
 * Reads and writes an XML file of alert probe settings: a root element with a CycleDetection
 * attribute, and child elements that are each deserialized as an AlertProbeConfig. Reading splits
 * the children into a fan collection and a temperature collection, and writing rebuilds the whole
 * file from both collections through a temporary file, then marks it hidden. The constructor
 * stores the path in the inherited m_filePath, and every method checks the path through FilePath
 * before it does anything else. AlertProbeConfigCollection adds a way to raise a Reset change
 * notice.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using Norrano.Xml;

namespace bralezo.Sensor
{
	internal class AlertProbeConfigFile : XmlBaseFile
	{
		public AlertProbeConfigFile()
		{
			// With an empty path, every Read or Write on this instance stops at the path check
			// with FileNotFoundException.
			m_filePath = string.Empty;
		}
		
		public AlertProbeConfigFile(string filePath)
		{
			m_filePath = filePath;
		}
		
		public void Read(ref int cycleDetection)
		{
			// The count is zeroed first, so a caller still sees 0 when the checks or the parsing
			// throw.
			cycleDetection = 0;
			
			if (FilePath.Length == 0) throw new FileNotFoundException();
			if (!File.Exists(FilePath)) throw new FileNotFoundException();
			
			try
			{
				XDocument xml = XDocument.Load(FilePath);
				// A missing CycleDetection attribute makes Attribute return null, so Value throws
				// NullReferenceException; a value that is not an integer makes Int32.Parse throw
				// FormatException, and the catch rethrows either one unchanged.
				String value = xml.Root.Attribute("CycleDetection").Value;
				cycleDetection = Int32.Parse(value);
			}
			catch (Exception)
			{
				throw;
			}
		}
		
		public void Read(ref int cycleDetection, ref AlertProbeConfigCollection pFanAlertConfigs,
		                 ref AlertProbeConfigCollection pTemperatureAlertConfigs)
		{
			cycleDetection = 0;
			
			if (FilePath.Length == 0) throw new FileNotFoundException();
			if (!File.Exists(FilePath)) throw new FileNotFoundException();
			
			// Both collections are emptied before loading, so afterwards they hold only what the
			// file lists.
			if (pFanAlertConfigs.Count > 0) pFanAlertConfigs.Clear();
			if (pTemperatureAlertConfigs.Count > 0) pTemperatureAlertConfigs.Clear();
			
			try
			{
				XDocument xml = XDocument.Load(FilePath);
				String value = xml.Root.Attribute("CycleDetection").Value;
				cycleDetection = Int32.Parse(value);
				
				// The file is loaded a second time as an XElement, whose direct children are the
				// probe entries.
				XElement root = XElement.Load(FilePath);
				
				foreach (XElement e in root.Elements())
				{
					// Each child must be XML that XmlSerializer accepts as an AlertProbeConfig, or
					// Deserialize throws InvalidOperationException and the whole read fails.
					var config = DeSerializer(e);
					
					// Voltage entries are skipped, and any other type that is neither fan nor
					// temperature is also dropped, because no branch takes it.
					if (config.Type == SENSOR_TYPE.Voltage) continue;
					else if (config.Type == SENSOR_TYPE.Fan)
					{
						pFanAlertConfigs.Add(config);
					}
					else if (config.Type == SENSOR_TYPE.Temperature)
					{
						pTemperatureAlertConfigs.Add(config);
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}
		
		public void Write(int cycleDetection, ref AlertProbeConfigCollection pFanAlertConfigs,
		                  ref AlertProbeConfigCollection pTemperatureAlertConfigs)
		{
			if (FilePath.Length == 0) throw new FileNotFoundException();
			// An empty fan or temperature collection is refused, so no file is ever written with
			// either group missing; the file itself need not exist yet.
			if (pFanAlertConfigs.Count == 0) throw new ArgumentException();
			if (pTemperatureAlertConfigs.Count == 0) throw new ArgumentException();
			
			try
			{
				// The output is the root with CycleDetection, then all fan entries, then all
				// temperature entries, in collection order; the child element names must stay in
				// step with what DeSerializer reads back.
				XElement root = new XElement("AlertProbeConfigs",
				                            new XAttribute("CycleDetection", cycleDetection));
				
				foreach (AlertProbeConfig pAlertProbeConfig in pFanAlertConfigs)
				{
					XElement fanAlertProbeConfig =
						new XElement("AlertProbeConfig",
						             new XElement("Title", pAlertProbeConfig.Title),
						             new XElement("Type", pAlertProbeConfig.Type),
						             new XElement("EnableAudio", pAlertProbeConfig.EnableAudio),
						             new XElement("CurrentValue", pAlertProbeConfig.CurrentValue),
						             new XElement("Unit", pAlertProbeConfig.Unit),
						             new XElement("LimitValue", pAlertProbeConfig.LimitValue),
						             new XElement("LimitMaximum", pAlertProbeConfig.LimitMaximum),
						             new XElement("LimitMimimum", pAlertProbeConfig.LimitMimimum),
						             new XElement("UpperLimit", pAlertProbeConfig.UpperLimit),
						             new XElement("Step", pAlertProbeConfig.Step)
						            );
					
					root.Add(fanAlertProbeConfig);
					
					// A changed entry takes its SelectedIndex as ActiveIndex while it is written,
					// which is before the file is saved.
					if (pAlertProbeConfig.IsChanged)
						pAlertProbeConfig.ActiveIndex = pAlertProbeConfig.SelectedIndex;
				}
				
				foreach (AlertProbeConfig pAlertProbeConfig in pTemperatureAlertConfigs)
				{
					XElement tempAlertProbeConfig =
						new XElement("AlertProbeConfig",
						             new XElement("Title", pAlertProbeConfig.Title),
						             new XElement("Type", pAlertProbeConfig.Type),
						             new XElement("EnableAudio", pAlertProbeConfig.EnableAudio),
						             new XElement("CurrentValue", pAlertProbeConfig.CurrentValue),
						             new XElement("Unit", pAlertProbeConfig.Unit),
						             new XElement("LimitValue", pAlertProbeConfig.LimitValue),
						             new XElement("LimitMaximum", pAlertProbeConfig.LimitMaximum),
						             new XElement("LimitMimimum", pAlertProbeConfig.LimitMimimum),
						             new XElement("UpperLimit", pAlertProbeConfig.UpperLimit),
						             new XElement("Step", pAlertProbeConfig.Step)
						            );
					
					root.Add(tempAlertProbeConfig);
					
					if (pAlertProbeConfig.IsChanged)
						pAlertProbeConfig.ActiveIndex = pAlertProbeConfig.SelectedIndex;
				}
				
				// The file is saved to a .tmp file first, so an exception during Save leaves the
				// old file in place; only after that is the old file deleted and the new one moved
				// onto its name.
				string tempPath = FilePath + ".tmp";
				root.Save(tempPath);
				if (File.Exists(FilePath)) File.Delete(FilePath);
				File.Move(tempPath, FilePath);
				
				// OR-ing in Hidden keeps the file's other attributes.
				FileAttributes attributes = File.GetAttributes(FilePath);
				if ((attributes  & FileAttributes.Hidden) != FileAttributes.Hidden)
				{
					File.SetAttributes(FilePath, File.GetAttributes(FilePath) | FileAttributes.Hidden);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}
		
		/// <summary>
		/// Each call builds a new XmlSerializer, and CreateReader gives it the one element alone as
		/// its document.
		/// </summary>
		AlertProbeConfig DeSerializer(XElement element)
		{
			XmlSerializer deserializer = new XmlSerializer(typeof(AlertProbeConfig));
			return (AlertProbeConfig)deserializer.Deserialize(element.CreateReader());
		}
	}
	
	public class AlertProbeConfigCollection : ObservableCollection<AlertProbeConfig>
	{
		/// <summary>
		/// Reset tells bound views to re-read every item, for example after items changed in place
		/// with none added or removed.
		/// </summary>
		public void UpdateCollection()
		{
			OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
		}
	}
}
