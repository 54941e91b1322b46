/*
 * Stores a single fan curve configuration as an XML file, using XmlSerializer for both reading and
 * writing so both directions share one mapping of the config type. Read replaces the caller's
 * reference with a newly deserialized object. Write serializes to a temporary file, swaps it into
 * place and marks the result hidden.
 */
using bralezo.DataStructure;
using System;
using System.IO;
using System.Xml.Serialization;
using Norrano.EnvironemntControl.Sensor;
using Norrano.Xml;

namespace bralezo.Sensor
{
    class SmartGuardianFanConfigFileEx : XmlBaseFile
    {
        public SmartGuardianFanConfigFileEx()
        {
            this.m_filePath = String.Empty;
        }

        public SmartGuardianFanConfigFileEx(string filePath)
        {
            this.m_filePath = filePath;
        }

        /// <summary>
        /// Read the smart guardian fan config from xml file.
        /// </summary>
        public void Read(ref SmartGuardianFanConfig pSmartGuardianFanConfig)
        {
            // Both checks run before the file is opened; on either failure the caller's reference
            // is left unchanged.
            if (this.FilePath.Length == 0)
            {
                throw (new FileNotFoundException());
            }
            if (!File.Exists(FilePath))
            {
                throw (new FileNotFoundException());
            }

            try
            {
                // step1: Load the file...
                XmlSerializer reader = new XmlSerializer(typeof(SmartGuardianFanConfig));
                // FileMode.Open requires the file to exist, which the check above makes the normal
                // case.
                Stream stream = new FileStream(FilePath, FileMode.Open);

                // step2: Deserialize it....
                pSmartGuardianFanConfig = (SmartGuardianFanConfig)reader.Deserialize(stream);
                stream.Close();
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Write the smart guardian fan config to xml file.
        /// </summary>
        public void Write(ref SmartGuardianFanConfig pSmartGuardianFanConfig)
        {
            // Unlike the collection version, the object's content is not checked; whatever is
            // passed goes straight to the serializer.
            if (this.FilePath.Length == 0)
            {
                throw new FileNotFoundException();
            }

            try
            {
                // step1: Create XmlSerializer...
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(SmartGuardianFanConfig));
                // The temp file is fully written and closed before the old file is deleted, so the
                // original survives a failed serialization.
                string tempPath = FilePath + ".tmp";
                TextWriter textWriter = new StreamWriter(tempPath);
                xmlSerializer.Serialize(textWriter, pSmartGuardianFanConfig);
                textWriter.Close();
                if (File.Exists(FilePath)) File.Delete(FilePath);
                File.Move(tempPath, FilePath);
                // The final file is marked hidden after every write, even when the previous one
                // already was.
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
    }
}
