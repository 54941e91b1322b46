/*
 * Holds sensor readings as plain objects, an observable collection of them for binding, and a file
 * class that moves a collection to and from XML. Each reading becomes one child element under a
 * single root through the ToXElement and FromXElement extensions. Read loads every child back into
 * the caller's collection, and Write stores the text in a hidden file.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Norrano.Xml;

namespace Norrano.EnvironemntControl.HwMonitor
{
    /// <summary>
    /// One sensor reading.
    /// </summary>
    public class HardwareMonitoredData
    {
        /// <summary>
        /// Text properties start empty rather than null; the others keep their defaults.
        /// </summary>
        public HardwareMonitoredData()
        {
            Title = string.Empty;
            Unit = string.Empty;
        }

        public SensorTypes Type { get; set; }
        public ushort DeviceUUID { get; set; }
        public string Title { get; set; }
        public float Value { get; set; }
        public string Unit { get; set; }
        public bool DisplayItem { get; set; }
        public DateTime DetectionTime { get; set; }
    }

    /// <summary>
    /// Readings for binding.
    /// </summary>
    public class HardwareMonitoredDataCollection : ObservableCollection<HardwareMonitoredData>
    {
    }

    /// <summary>
    /// Readings as XML: a HardwareMonitoredDatas root with one serialized reading a child, in a
    /// hidden file or in a string.
    /// </summary>
    internal class HardwareMonitoredDataFile : XmlBaseFile
    {
        private const string STR_XML_ROOT_ELEMENT_NAME = "HardwareMonitoredDatas";

        /// <summary>
        /// With an empty path Write throws FileNotFoundException, but ConvertToXmlFormat still
        /// works.
        /// </summary>
        public HardwareMonitoredDataFile() : this(string.Empty) { }

        public HardwareMonitoredDataFile(string filePath)
        {
            m_filePath = filePath;
        }

        public void Read(ref HardwareMonitoredDataCollection pHwMonitoredDatas)
        {
            if (!Exists)
                throw new FileNotFoundException();

            // The caller's collection must exist. It is emptied only after the file is known to
            // exist, so a missing file leaves it as it was.
            pHwMonitoredDatas.Clear();
            // Every child element is taken as a reading, whatever its name.
            foreach (XElement item in XElement.Load(FilePath).Elements())
                pHwMonitoredDatas.Add(item.FromXElement<HardwareMonitoredData>());
        }

        /// <summary>
        /// An empty list throws before the existing file is touched.
        /// </summary>
        public void Write(ref HardwareMonitoredDataCollection pHwMonitoredDatas)
        {
            if (FilePath.Length == 0)
                throw new FileNotFoundException();

            string xmlText;
            ConvertToXmlFormat(ref pHwMonitoredDatas, out xmlText);
            Delete();
            File.WriteAllText(FilePath, xmlText);
            // The hidden flag is added after writing, and other attributes are kept.
            File.SetAttributes(FilePath, File.GetAttributes(FilePath) | FileAttributes.Hidden);
        }

        public void ConvertToXmlFormat(ref HardwareMonitoredDataCollection sourceCollection, out string xmlDataBuffer)
        {
            xmlDataBuffer = string.Empty;
            if (sourceCollection.Count == 0)
                throw new ArgumentException();

            // One child per reading, in collection order, under the root element.
            xmlDataBuffer = new XElement(STR_XML_ROOT_ELEMENT_NAME,
                sourceCollection.Select(item => item.ToXElement<HardwareMonitoredData>())).ToString();
        }
    }
}
