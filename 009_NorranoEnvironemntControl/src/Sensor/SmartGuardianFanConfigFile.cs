/*
 * Stores a list of SmartGuardianFanConfig entries in one hidden XML file. Write builds a
 * SmartGuardianFanConfigs root with one SmartGuardianFanConfig child per entry, in list order, and
 * saves it through a temporary file. Read loads that root and turns each child back into an object
 * with XmlSerializer, appending in document order.
 */
using System;
using Norrano.Xml;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Norrano.EnvironemntControl.Sensor
{
    class SmartGuardianFanConfigFile : XmlBaseFile
    {
        #region constructors

        public SmartGuardianFanConfigFile()
        {
            base.FilePath = string.Empty;
        }

        public SmartGuardianFanConfigFile(string filePath)
        {
            base.FilePath = filePath;
        }

        #endregion

        public void Read(ref SmartGuardianFanConfigCollection pSmartGuardianFanConfigs)
        {
            // The checks come before the clear, so a missing file leaves the caller's list as it
            // was. A parse failure after the clear leaves the list empty or partly filled, and a
            // null list throws NullReferenceException.
            if (base.FilePath.Length == 0) throw new FileNotFoundException();
            if (File.Exists(base.FilePath) == false) throw new FileNotFoundException();
            if (pSmartGuardianFanConfigs.Count > 0) pSmartGuardianFanConfigs.Clear();

            try
            {
                XElement iXmlElement = XElement.Load(base.FilePath);
                // Every direct child must be named SmartGuardianFanConfig, since XmlSerializer
                // rejects a root element with another name. A root with no children yields an
                // empty list.
                foreach (XElement item in iXmlElement.Elements())
                {
                    SmartGuardianFanConfig iConfig = this.DeSerializer(item);
                    pSmartGuardianFanConfigs.Add(iConfig);
                }
            }
            catch
            {
                throw;
            }            
        }

        public void Write(ref SmartGuardianFanConfigCollection pSmartGuardianFanConfigs)
        {
            if (base.FilePath.Length == 0) throw new FileNotFoundException();
            // An empty list throws ArgumentException, so this path never writes a file with no
            // entries.
            if (pSmartGuardianFanConfigs.Count == 0) throw new ArgumentException();

            try
            {
                XElement iRootElement = new XElement("SmartGuardianFanConfigs");
                foreach (SmartGuardianFanConfig item in pSmartGuardianFanConfigs)
                {
                    // Child names match the property names so DeSerializer can map them back.
                    // FanSpeed is not written, and Slope, a float, is written in XML's invariant
                    // number format.
                    XElement iFanElement = new
                           XElement("SmartGuardianFanConfig",
                               new XElement("TemperatureLimitValueOfFanOff", item.TemperatureLimitValueOfFanOff),
                               new XElement("TemperatureLimitValueOfFanStart", item.TemperatureLimitValueOfFanStart),
                               new XElement("TemperatureLimitValueOfFanFullSpeed", item.TemperatureLimitValueOfFanFullSpeed),
                               new XElement("StartPWM", item.StartPWM),
                               new XElement("Slope", item.Slope),
                               new XElement("DeltaTemperature", item.DeltaTemperature),
                               new XElement("TargetZoneBoundary", item.TargetZoneBoundary));
                    iRootElement.Add(iFanElement);
                }
                string tempPath = base.FilePath + ".tmp";
                iRootElement.Save(tempPath);
                // File.Move fails if the destination exists, hence the delete first; a failure
                // between the two leaves only the .tmp file.
                if (File.Exists(base.FilePath)) File.Delete(base.FilePath);
                File.Move(tempPath, base.FilePath);

                FileAttributes iAttr = File.GetAttributes(base.FilePath);
                if ((iAttr & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    File.SetAttributes(base.FilePath, File.GetAttributes(base.FilePath) | FileAttributes.Hidden);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a serializer per element and reads that element alone as a document; properties
        /// absent from it keep constructor defaults.
        /// </summary>
        private SmartGuardianFanConfig DeSerializer(XElement element)
        {
            XmlSerializer iXmlSerializer = new XmlSerializer(typeof(SmartGuardianFanConfig));
            return (SmartGuardianFanConfig)iXmlSerializer.Deserialize(element.CreateReader());
        }
    }
}
