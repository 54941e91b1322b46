/*
 * Stores one SmartFanConfig as a hidden XML file at the base FilePath. Read checks that a path is
 * set and the file exists, then replaces the caller's reference with the deserialized object.
 * Write saves to a temporary file and swaps it in.
 */
using Norrano.Xml;
using System.IO;

namespace Norrano.EnvironemntControl.Sensor
{
    class SmartFanConfigFile : XmlBaseFile
    {
        #region Constructors

        public SmartFanConfigFile()
        {
            base.FilePath = string.Empty;
        }

        public SmartFanConfigFile(string filePath)
        {
            base.FilePath = filePath;
        }

        #endregion

        public void Read(ref SmartFanConfig pFanConfig)
        {
            // An empty path and a missing file both throw FileNotFoundException; a null path from
            // the constructor throws NullReferenceException here.
            if (base.FilePath.Length == 0) throw new FileNotFoundException();
            if (File.Exists(base.FilePath) == false) throw new FileNotFoundException();

            try
            {
                pFanConfig = XmlGenerater.SerializeObjectFromXML<SmartFanConfig>(base.FilePath);
            }
            catch
            {
                throw;
            }
        }

        public void Write(ref SmartFanConfig pFanConfig)
        {
            if (base.FilePath.Length == 0) throw new FileNotFoundException();

            try
            {
                // Writing beside the target first means a failed serialization leaves the existing
                // file untouched. The delete is needed because File.Move fails when the
                // destination exists.
                string tempPath = base.FilePath + ".tmp";
                XmlGenerater.SerializeObjectToXML<SmartFanConfig>(pFanConfig, tempPath);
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
    }
}
