/*
 * Loads and saves a list of fan curve configurations as one XML document at the path held in
 * m_filePath and read back through FilePath. Read checks the path, clears the caller's collection,
 * then deserializes each child of the root into a config and appends it. Write builds one element
 * per config by hand, saves it to a temporary file, swaps that into place and marks the result
 * hidden. Write names each element after a config member, while Read relies on the XmlSerializer
 * mapping of the config type, so the two stay compatible only while that mapping uses the same
 * names.
 */
using bralezo.DataStructure;
using System;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using Norrano.EnvironemntControl.Sensor;
using Norrano.Xml;

namespace bralezo.Sensor
{
    class SmartGuardianFanConfigFile : XmlBaseFile
    {
        /// <summary>
        /// An empty path makes Read and Write throw FileNotFoundException.
        /// </summary>
        public SmartGuardianFanConfigFile()
        {
            this.m_filePath = String.Empty;
        }

        public SmartGuardianFanConfigFile(string filePath)
        {
            this.m_filePath = filePath;
        }

        /// <summary>
        /// Read the smart guardian fan config from xml file.
        /// </summary>
        /// <param name="pSmartGuardianFanConfigs">The collection to fill.</param>
        public void Read(ref SmartGuardianFanConfigCollection pSmartGuardianFanConfigs)
        {
            // An empty path and a missing file both throw before the collection is touched, so on
            // these failures the caller's list keeps its old contents.
            if (this.FilePath.Length == 0)
            {
                throw(new FileNotFoundException());
            }

            if (!File.Exists(FilePath))
            {
                throw(new FileNotFoundException());
            }

            // Existing entries are removed so the result holds only what the file contains; if
            // loading or deserializing fails after this, the collection is left empty or partly
            // filled.
            if (pSmartGuardianFanConfigs.Count > 0)
            {
                pSmartGuardianFanConfigs.Clear();
            }

            try
            {
                XElement xmlSource = XElement.Load(FilePath);
                SmartGuardianFanConfig newConfig;
                // Every direct child of the root is taken as one config whatever its element name;
                // a root with no children yields an empty collection.
                foreach(XElement xElement in xmlSource.Elements())
                {
                    newConfig = DeSerializer(xElement);
                    pSmartGuardianFanConfigs.Add(newConfig);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Write the smart guardian fan config to xml file.
        /// </summary>
        public void Write(ref SmartGuardianFanConfigCollection pSmartGuardianFanConfigs)
        {
            if (this.FilePath.Length == 0)
            {
                throw new FileNotFoundException();
            }
            // An empty collection is refused before anything is written, so the existing file is
            // never replaced by an empty list.
            if (pSmartGuardianFanConfigs.Count == 0)
            {
                throw new ArgumentException();
            }

            try
            {
                XElement configElements = new XElement("SmartGuardianFanConfigs");
                XElement configElement;
                // step1: Loop the SmartGuardianFanConfig collections...
                foreach (SmartGuardianFanConfig config in pSmartGuardianFanConfigs)
                {
                    configElement = new XElement("SmartGuardianFanConfig",
                                                 new XElement("TemperatureLimitValueOfFanOff", config.TemperatureLimitValueOfFanOff),
                                                 new XElement("TemperatureLimitValueOfFanStart", config.TemperatureLimitValueOfFanStart),
                                                 new XElement("TemperatureLimitValueOfFanFullSpeed", config.TemperatureLimitValueOfFanFullSpeed),
                                                 new XElement("StartPWM", config.StartPWM),
                                                 new XElement("Slope", config.Slope),
                                                 new XElement("DeltaTemperature", config.DeltaTemperature),
                                                 new XElement("TargetZoneBoundary", config.TargetZoneBoundary));
                    configElements.Add(configElement);
                }

                // step2: write it to *.xml file
                string tempPath = FilePath + ".tmp";
                // Saving to a sibling .tmp file first leaves the previous file intact if the save
                // fails; the old file is deleted only afterwards because File.Move throws when the
                // target already exists.
                configElements.Save(tempPath);
                if (File.Exists(FilePath)) File.Delete(FilePath);
                File.Move(tempPath, FilePath);
                // The file is marked hidden after every write; the check skips the attribute
                // change when it is already hidden.
                FileAttributes fileatt = File.GetAttributes(FilePath);
                if ((fileatt & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    File.SetAttributes(FilePath, File.GetAttributes(FilePath) | FileAttributes.Hidden);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// XML element de-serializer
        /// </summary>
        private SmartGuardianFanConfig DeSerializer(XElement element)
        {
            // A new serializer is built for each element; an element that does not fit the config
            // type's XML mapping makes Deserialize throw InvalidOperationException, which Read
            // rethrows.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(SmartGuardianFanConfig));
            return (SmartGuardianFanConfig)xmlSerializer.Deserialize(element.CreateReader());
        }
    }
}
