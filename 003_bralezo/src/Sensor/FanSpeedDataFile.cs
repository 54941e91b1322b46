/*
 * Stores a list of fan-speed samples (RPM at a PWM percentage) as an XML file whose root holds one
 * child element per sample. Read replaces the caller's collection with the file's contents and
 * converts each child element through XmlGenerater. Write builds the whole document in memory,
 * saves it next to the target as "<path>.tmp", then deletes the old file and renames the temporary
 * one over it. The path is the only state, set at construction or later through FilePath.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Norrano.EnvironemntControl.CoolingDevice.Fan;
using Norrano.Xml;

namespace bralezo.Sensor
{
    class FanSpeedDataFile
    {
        private string m_filePath = string.Empty;
        public FanSpeedDataFile()
        {
            m_filePath = string.Empty;
        }

        public FanSpeedDataFile(string filePath)
        {
            m_filePath = filePath;
        }

        public string FilePath
        {
            get { return m_filePath; }
            set { m_filePath = value; }
        }

        /// <summary>
        /// An empty path gives false without touching the disk, so File.Exists is only asked about
        /// a non-empty path.
        /// </summary>
        public bool FileExist
        {
            get
            {
                if (FilePath.Length == 0)
                {
                    return (false);
                }

                return (File.Exists(FilePath));
            }
        }

        public void Read(ref FanSpeedDataCollection pFanSpeedDatas)
        {
            if (!FileExist)
            {
                throw new FileNotFoundException();
            }

            // The collection is emptied before loading, so if parsing fails the caller keeps an
            // empty or partly filled list.
            if (pFanSpeedDatas.Count > 0)
            {
                pFanSpeedDatas.Clear();
            }

            try
            {
                XElement root = XElement.Load(FilePath);
                FanSpeedData temp;
                foreach (XElement item in root.Elements())
                {
                    temp = XmlGenerater.FromXElement<FanSpeedData>(item);
                    pFanSpeedDatas.Add(temp);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Write(ref FanSpeedDataCollection pFanSpeedDatas)
        {
            // Unlike Read, a missing file is allowed here, and an empty collection still writes a
            // file with an empty root element.
            if (FilePath.Length == 0)
            {
                throw new FileNotFoundException();
            }

            try
            {
                XElement root = new XElement("FanSpeedDatas");
                XElement elem;
                foreach (var item in pFanSpeedDatas)
                {
                    elem = XmlGenerater.ToXElement<FanSpeedData>(item);
                    root.Add(elem);
                }

                string tempPath = FilePath + ".tmp";
                root.Save(tempPath);
                if (File.Exists(FilePath)) File.Delete(FilePath);
                File.Move(tempPath, FilePath);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Does nothing when the path is empty or the file is absent, so repeated calls are
        /// harmless.
        /// </summary>
        public void Delete()
        {
            if (FilePath.Length == 0)
            {
                return;
            }

            if (!File.Exists(FilePath))
            {
                return;
            }

            File.Delete(FilePath);
        }
    }   
}
