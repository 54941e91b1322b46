/*
 * Loads and saves a SmartFanConfig as an XML file through XmlGenerater. Writing goes to
 * "<path>.tmp", which is renamed over the target and then marked hidden.
 */
using System;
using System.IO;
using bralezo.DataStructure;
using Norrano.Xml;

namespace bralezo.Sensor
{
    class SmartFanConfigFile : XmlBaseFile
    {
        public SmartFanConfigFile()
        {
            m_filePath = string.Empty;
        }

        public SmartFanConfigFile(string filePath)
        {
            m_filePath = filePath;
        }

        /// <summary>
        /// Read the Config
        /// </summary>
        public void Read(ref SmartFanConfig pFanConfig)
        {
            if (FilePath.Length == 0)
            {
                throw new FileNotFoundException();
            }

            if (!File.Exists(FilePath))
            {
                throw new FileNotFoundException();
            }

            try
            {
                // The caller's reference is replaced with a newly built object rather than updated
                // in place.
                pFanConfig = XmlGenerater.SerializeObjectFromXML<SmartFanConfig>(FilePath);

            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Write(ref SmartFanConfig pFanConfig)
        {
            if (FilePath.Length == 0)
            {
                throw new FileNotFoundException();
            }

            try
            {
                string tempPath = FilePath + ".tmp";
                // If serialisation throws, the delete and move are skipped and the existing file
                // stays as it was.
                XmlGenerater.SerializeObjectToXML<SmartFanConfig>(pFanConfig, tempPath);
                if (File.Exists(FilePath)) File.Delete(FilePath);
                File.Move(tempPath, FilePath);
                // The file created by the move lacks the old file's attributes, so Hidden is
                // applied again after every write.
                FileAttributes attributes = File.GetAttributes(FilePath);
                if ((attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    File.SetAttributes(FilePath, File.GetAttributes(FilePath) | FileAttributes.Hidden);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
