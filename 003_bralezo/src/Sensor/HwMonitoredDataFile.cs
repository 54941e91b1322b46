/*
 * Converts sensor readings between HwMonitoredDataCollection and XML, with a root
 * "HwMonitoredDatas" holding one "HwMonitoredData" element per reading. Write and
 * ConvertToXmlFormat build the elements by hand, naming each child after a property. Read and
 * ConvertXmlToCollection turn each element back into an object with XmlSerializer, which matches
 * those names. Write saves through a temporary file and marks the result hidden; the path lives in
 * the XmlBaseFile base class.
 */
using System;
using System.Xml.Linq;
using System.IO;
using System.Xml.Serialization;
using bralezo.DataStructure;
using Norrano.Xml;

namespace bralezo.Sensor
{
    class HwMonitoredDataFile : XmlBaseFile
    {
        public HwMonitoredDataFile()
        {
            m_filePath = string.Empty;
        }

        public HwMonitoredDataFile(string filePath)
        {
            m_filePath = filePath;
        }

        /// <summary>
        /// Read
        /// </summary>
        public void Read(ref HwMonitoredDataCollection pHwMonitoredDatas)
        {
            // An empty path and a missing file both raise FileNotFoundException.
            if (FilePath.Length == 0)
            {
                throw new FileNotFoundException();
            }

            if (!File.Exists(FilePath))
            {
                throw new FileNotFoundException();
            }

            // Cleared before loading, so a failed load leaves the caller with an empty or partial
            // list.
            if (pHwMonitoredDatas.Count > 0)
            {
                pHwMonitoredDatas.Clear();
            }

            try
            {
                XElement root = XElement.Load(FilePath);
                HwMonitoredData temp;
                foreach (XElement item in root.Elements())
                {
                    temp = DeSerializer(item);
                    pHwMonitoredDatas.Add(temp);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Write
        /// </summary>
        public void Write(ref HwMonitoredDataCollection pHwMonitoredDatas)
        {
            if (FilePath.Length == 0)
            {
                throw new FileNotFoundException();
            }

            // An empty collection is refused with ArgumentException, so no file is written.
            if (pHwMonitoredDatas.Count == 0)
            {
                throw new ArgumentException();
            }

            try
            {
                XElement root = new XElement("HwMonitoredDatas");
                XElement element;
                foreach (HwMonitoredData item in pHwMonitoredDatas)
                {
                    element = new XElement("HwMonitoredData",
                    new XElement("Type", item.Type),
                    new XElement("Title", item.Title),
                    new XElement("Value", item.Value),
                    new XElement("Unit", item.Unit),
                    new XElement("DetectionTime", item.DetectionTime));
                    root.Add(element);
                }

                // The full document is saved to "<path>.tmp" first, so the old file is deleted
                // only after the new content is on disk.
                string tempPath = FilePath + ".tmp";
                root.Save(tempPath);
                if (File.Exists(FilePath)) File.Delete(FilePath);
                File.Move(tempPath, FilePath);
                {
                    // The moved file is checked and marked hidden every time, because the
                    // replacement does not keep the attributes of the deleted file.
                    FileAttributes attributes = File.GetAttributes(FilePath);
                    if ((attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                    {
                        File.SetAttributes(FilePath, File.GetAttributes(FilePath) | FileAttributes.Hidden);
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Convert to XML Format
        /// </summary>
        public void ConvertToXmlFormat(ref HwMonitoredDataCollection sourceCollection, out string xmlDataBuffer)
        {
            xmlDataBuffer = string.Empty;
            // Refuses an empty collection, as Write does.
            if (sourceCollection.Count == 0)
            {
                throw new ArgumentException();
            }

            try
            {
                XElement root = new XElement("HwMonitoredDatas");
                xmlDataBuffer = string.Empty;
                XElement element;
                foreach (HwMonitoredData item in sourceCollection)
                {
                    element = new XElement("HwMonitoredData",
                    new XElement("Type", item.Type),
                    new XElement("Title", item.Title),
                    new XElement("Value", item.Value),
                    new XElement("Unit", item.Unit),
                    new XElement("DetectionTime", item.DetectionTime));
                    root.Add(element);
                }

                // XElement.ToString produces indented text.
                xmlDataBuffer = root.ToString();
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Appends to the collection without clearing it, so callers must empty it first. An empty
        /// or malformed string makes XElement.Parse throw an XmlException.
        /// </summary>
        public void ConvertXmlToCollection(string xmlDataBuffer, ref HwMonitoredDataCollection pHwMonitoredDatas)
        {
            XElement root = XElement.Parse(xmlDataBuffer);
            HwMonitoredData temp;
            foreach (XElement item in root.Elements())
            {
                temp = DeSerializer(item);
                pHwMonitoredDatas.Add(temp);
            }
        }

        /// <summary>
        /// UnSerializer:   use Serialization to XElement to Object
        /// </summary>
        private HwMonitoredData DeSerializer(XElement element)
        {
            // XmlSerializer expects the element to be named "HwMonitoredData", its root name for
            // this type, and otherwise throws. It maps child elements by property name and ignores
            // any it does not recognise.
            XmlSerializer temp = new XmlSerializer(typeof(HwMonitoredData));
            return ((HwMonitoredData)temp.Deserialize(element.CreateReader()));
        }

    }
}
