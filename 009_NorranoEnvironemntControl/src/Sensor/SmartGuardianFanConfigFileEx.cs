/*
 * Stores a single SmartGuardianFanConfig as a hidden XML file, using XmlSerializer over the whole
 * object in both directions. Every public property, including FanSpeed, therefore round-trips,
 * under a SmartGuardianFanConfig root element.
 */
using Norrano.Xml;
using System.IO;
using System.Xml.Serialization;

namespace Norrano.EnvironemntControl.Sensor
{
    class SmartGuardianFanConfigFileEx : XmlBaseFile
    {
        #region Constructors

        public SmartGuardianFanConfigFileEx()
        {
            base.FilePath = string.Empty;
        }

        public SmartGuardianFanConfigFileEx(string filePath)
        {
            base.FilePath = filePath;
        }

        #endregion

        public void Read(ref SmartGuardianFanConfig pSmartGuardianFanConfig)
        {
            // An empty or missing path throws FileNotFoundException before the file is opened.
            if (base.FilePath.Length == 0) throw new FileNotFoundException();
            if (File.Exists(base.FilePath) == false) throw new FileNotFoundException();

            try
            {
                XmlSerializer iXmlSerializer = new XmlSerializer(typeof(SmartGuardianFanConfig));
                Stream iXmlStream = new FileStream(base.FilePath, FileMode.Open);
                // Replaces the caller's reference with a new object. A file whose root is not
                // SmartGuardianFanConfig makes Deserialize throw InvalidOperationException.
                pSmartGuardianFanConfig = (SmartGuardianFanConfig)iXmlSerializer.Deserialize(iXmlStream);
                iXmlStream.Close();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Serializes beside any existing file, moves it over that file, and then sets the hidden
        /// attribute; an empty path throws FileNotFoundException.
        /// </summary>
        public void Write(ref SmartGuardianFanConfig pSmartGuardianFanConfig)
        {
            if (base.FilePath.Length == 0) throw new FileNotFoundException();

            try
            {
                XmlSerializer iXmlSerializer = new XmlSerializer(typeof(SmartGuardianFanConfig));
                string tempPath = base.FilePath + ".tmp";
                // The writer is closed when this block ends, before the delete and move, so the
                // temporary file is not held open while it is renamed.
                using (TextWriter textWriter = new StreamWriter(tempPath))
                {
                    iXmlSerializer.Serialize(textWriter, pSmartGuardianFanConfig);
                    textWriter.Close();
                }
                if (File.Exists(base.FilePath)) File.Delete(base.FilePath);
                // The delete is needed because File.Move fails when the destination exists; a
                // failure between the two leaves only the .tmp file.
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
    }
}
