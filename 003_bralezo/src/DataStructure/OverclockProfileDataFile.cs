/*
 * Reads and writes an overclocking profile as an XML file whose root element holds one child per
 * profile entry. Read parses every child into an entry and sorts it into one of four lists by its
 * Type, dropping entries of any other type. Write serializes the four lists in a fixed order under
 * a root carrying the profile index, saves to a temporary file beside the target and then replaces
 * the target. Both throw FileNotFoundException when FilePath is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Norrano.Xml;

namespace bralezo.DataStructure
{
    public class OverclockProfileDataFile
    {
        /// <summary>
        /// Starts with an empty path so the Length checks below see "no path" rather than a null.
        /// </summary>
        public OverclockProfileDataFile()
        {
            this.FilePath = string.Empty;
        }

        public OverclockProfileDataFile(string filePath)
        {
            this.FilePath = filePath;
        }

        public string FilePath
        {
            get;
            set;
        }

        public bool Exists
        {
            get
            {
                // An empty path is reported as missing without touching the file system.
                if (this.FilePath.Length == 0)
                {
                    return false;
                }
                return File.Exists(this.FilePath);
            }
        }

        public void Read(ref List<OverclockProfileData> pCoresDatas, ref List<OverclockProfileData> pFrequencyDatas, ref List<OverclockProfileData> pGraphicDatas, ref List<OverclockProfileData> pVoltageDatas)
        {
            //check
            if (this.FilePath.Length == 0)
            {
                throw new FileNotFoundException();
            }
            if (!File.Exists(this.FilePath))
            {
                throw new FileNotFoundException();
            }
            // The lists are cleared before parsing, so if loading or parsing throws they are left
            // empty or partly filled.
            if (pCoresDatas.Count > 0)
            {
                pCoresDatas.Clear();
            }
            if (pFrequencyDatas.Count > 0)
            {
                pFrequencyDatas.Clear();
            }
            if (pGraphicDatas.Count > 0)
            {
                pGraphicDatas.Clear();
            }
            if (pVoltageDatas.Count > 0)
            {
                pVoltageDatas.Clear();
            }
            //read
            try
            {
                XDocument.Load(this.FilePath);
                XElement root = XElement.Load(this.FilePath);
                // Each direct child of the root is one entry; the ProfileIndex attribute that
                // Write puts on the root is not read back here.
                foreach (XElement element in root.Elements())
                {
                    var obj = XmlGenerater.FromXElement<OverclockProfileData>(element);
                    if (obj.Type == TunningConfigDataType.OC_Cores)
                    {
                        pCoresDatas.Add(obj);
                    }
                    else if (obj.Type == TunningConfigDataType.OC_Frequency)
                    {
                        pFrequencyDatas.Add(obj);
                    }
                    else if (obj.Type == TunningConfigDataType.OC_Graphic)
                    {
                        pGraphicDatas.Add(obj);
                    }
                    else if (obj.Type == TunningConfigDataType.OC_Voltage)
                    {
                        pVoltageDatas.Add(obj);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Write(int profileIndex, ref List<OverclockProfileData> coresDatas, ref List<OverclockProfileData> frequencyDatas, ref List<OverclockProfileData> graphicDatas, ref List<OverclockProfileData> voltageDatas)
        {
            //check
            if (this.FilePath.Length == 0)
            {
                throw new FileNotFoundException();
            }
            // All four lists must be non-empty; otherwise nothing is written and any existing file
            // stays as it was.
            if ((coresDatas.Count == 0) || (frequencyDatas.Count == 0) || (graphicDatas.Count == 0) || (voltageDatas.Count == 0))
            {
                throw new ArgumentException();
            }
            //write
            try
            {
                var root = new XElement("OverclockProfileDatas", new XAttribute("ProfileIndex", profileIndex));
                foreach (var item in coresDatas)
                {
                    var el = XmlGenerater.ToXElement<OverclockProfileData>(item);
                    root.Add(el);
                }
                foreach (var item in frequencyDatas)
                {
                    var el = XmlGenerater.ToXElement<OverclockProfileData>(item);
                    root.Add(el);
                }
                foreach (var item in graphicDatas)
                {
                    var el = XmlGenerater.ToXElement<OverclockProfileData>(item);
                    root.Add(el);
                }
                foreach (var item in voltageDatas)
                {
                    var el = XmlGenerater.ToXElement<OverclockProfileData>(item);
                    root.Add(el);
                }
                // A temporary file left from an earlier run is overwritten by Save.
                string tempPath = this.FilePath + ".tmp";
                root.Save(tempPath);
                //delete old profile
                if (File.Exists(this.FilePath))
                {
                    // The old file is deleted only after the new content has been saved aside.
                    File.Delete(this.FilePath);
                }
                // File.Move fails when the destination exists, which is why the old profile has to
                // be deleted first.
                File.Move(tempPath, this.FilePath);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Does nothing when the path is empty or the file is absent.
        /// </summary>
        public void DeleteFile()
        {
            if (!this.Exists)
            {
                return;
            }
            File.Delete(this.FilePath);
        }
    }
}
