/*
 * Keeps a small hidden XML index file, index.xml in the current working directory, that records
 * which profile is selected for overclocking and for smart fan control. Each record carries a
 * title, an index and a file name. Getters scan the root's children for the first record with a
 * matching title; setters read every record, change the matching ones and rewrite the whole file.
 * The constructor creates the file with a single overclock record when it is missing, so a smart
 * fan record appears only after the first smart fan set call.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.IO;
using Norrano.Xml;

namespace bralezo
{
    internal class XmlProfileIndexFile
    {

        /// <summary>
        /// The index file name, joined to the working directory in the constructor.
        /// </summary>
        private const string XML_CONFIG_FILE_NAME = "index.xml";
        /// <summary>
        /// Fixed at construction; every method reads and writes this one path.
        /// </summary>
        private string m_xmlFilePath;

        #region Overclock section
        private const string STR_OC_TITLE = "Overclock";
        /// <summary>
        /// Index stored in the overclock record of a newly created file.
        /// </summary>
        private const int VAL_OC_IDX_START = 1;

        #endregion

        #region SmartFan section
        private const string STR_FAN_TITLE = "SmartFan";
        private const int VAL_FAN_IDX_START = 1;

        #endregion


        /// <summary>
        /// The path is bound to the working directory at construction, so later directory changes
        /// do not move it.
        /// </summary>
        public XmlProfileIndexFile()
        {

            // First: Generate the path-file_name.
            string basePath = Directory.GetCurrentDirectory();
            string fileName = XML_CONFIG_FILE_NAME;
            string fullPath = Path.Combine(basePath, fileName);
            m_xmlFilePath = fullPath;

            if (!File.Exists(m_xmlFilePath))
            {
                CreateNewIndexFile(m_xmlFilePath);
            }
        }

        /// <summary>
        /// Checked at the start of every get and set, since the file can be removed after
        /// construction.
        /// </summary>
        public bool FileExist
        {
            get
            {
                return File.Exists(m_xmlFilePath);
            }
        }

        public string FilePath
        {
            get
            {
                return m_xmlFilePath;
            }
        }

        #region Overclock section

        /// <summary>
        /// If no record carries the overclock title, the outputs stay 0 and empty without an error.
        /// </summary>
        public void GetProfileIndexForOverclock(out int profileIndex, out String profileFileName)
        {
            profileIndex = 0;
            profileFileName = String.Empty;

            if (!FileExist)
            {
                throw new FileNotFoundException();
            }

            try
            {
                XElement xmlSource = XElement.Load(FilePath);
                XmlProfileIndex newXmlProfileIndex;
                // Only the first matching record is used; later records with the same title are
                // ignored.
                foreach (XElement xElement in xmlSource.Elements())
                {
                    newXmlProfileIndex = xElement.FromXElement<XmlProfileIndex>();
                    if (newXmlProfileIndex.Title == STR_OC_TITLE)
                    {
                        profileIndex = newXmlProfileIndex.ProfileIndex;
                        profileFileName = newXmlProfileIndex.ProfileFileName;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }

        }

        /// <summary>
        /// Every record titled Overclock is updated, not just the first; unlike the smart fan
        /// setter, a missing overclock record is not added, so the file is then rewritten with its
        /// records unchanged.
        /// </summary>
        public void SetProfileIndexForOverclock(int newProfileIndex, String newProfileFileName)
        {
            List<XmlProfileIndex> newXmlProfileIndexs = new List<XmlProfileIndex>();

            if (!FileExist)
            {
                throw new FileNotFoundException();
            }

            try
            {
                // All records are loaded and kept, so records of other titles survive the rewrite
                // in their original order.
                XElement xmlSource = XElement.Load(FilePath);
                XmlProfileIndex tmpXmlProfileIndex;
                foreach (XElement xElement in xmlSource.Elements())
                {
                    tmpXmlProfileIndex = xElement.FromXElement<XmlProfileIndex>();
                    if (tmpXmlProfileIndex.Title == STR_OC_TITLE)
                    {
                        tmpXmlProfileIndex.ProfileIndex = newProfileIndex;
                        tmpXmlProfileIndex.ProfileFileName = newProfileFileName;
                    }

                    newXmlProfileIndexs.Add(tmpXmlProfileIndex);
                }

                // Step2
                UpdateIndexFile(FilePath, ref newXmlProfileIndexs);
            }
            catch (Exception ex)
            {
                throw;
            }
           
        }

        #endregion

        #region SmartFan section

        /// <summary>
        /// A file created by the constructor has no smart fan record until the first smart fan set
        /// call, so until then this returns 0 and an empty name.
        /// </summary>
        public void GetProfileIndexForSmartFan(out int profileIndex, out String profileFileName)
        {
            profileIndex = 0;
            profileFileName = String.Empty;

            if (!FileExist)
            {
                throw new FileNotFoundException();
            }

            try
            {
                XElement xmlSource = XElement.Load(FilePath);
                XmlProfileIndex newXmlProfileIndex;
                foreach (XElement xElement in xmlSource.Elements())
                {
                    newXmlProfileIndex = xElement.FromXElement<XmlProfileIndex>();
                    if (newXmlProfileIndex.Title == STR_FAN_TITLE)
                    {
                        profileIndex = newXmlProfileIndex.ProfileIndex;
                        profileFileName = newXmlProfileIndex.ProfileFileName;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }

        }

        /// <summary>
        /// The existed flag decides whether a smart fan record must be appended after the scan.
        /// </summary>
        public void SetProfileIndexForSmartFan(int newProfileIndex, String newProfileFileName)
        {
            bool existed = false;
            List<XmlProfileIndex> newXmlProfileIndexs = new List<XmlProfileIndex>();

            if (!FileExist)
            {
                throw new FileNotFoundException();
            }

            try
            {
                XElement xmlSource = XElement.Load(FilePath);
                XmlProfileIndex tmpXmlProfileIndex;
                foreach (XElement xElement in xmlSource.Elements())
                {
                    tmpXmlProfileIndex = xElement.FromXElement<XmlProfileIndex>();
                    if (tmpXmlProfileIndex.Title == STR_FAN_TITLE)
                    {
                        tmpXmlProfileIndex.ProfileIndex = newProfileIndex;
                        tmpXmlProfileIndex.ProfileFileName = newProfileFileName;
                        existed = true;
                    }

                    newXmlProfileIndexs.Add(tmpXmlProfileIndex);
                }

                // If there are no smart fan index =>  create it...
                if (!existed)
                {
                    // Appending at the end keeps the existing records in their order.
                    XmlProfileIndex newXmlProfileIndex = new XmlProfileIndex();
                    newXmlProfileIndex.ProfileIndex = newProfileIndex;
                    newXmlProfileIndex.ProfileFileName = newProfileFileName;
                    newXmlProfileIndex.Title = STR_FAN_TITLE;
                    newXmlProfileIndexs.Add(newXmlProfileIndex);
                }

                // Step2
                UpdateIndexFile(FilePath, ref newXmlProfileIndexs);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        #endregion 
 

        #region Private methods
        /// <summary>
        /// Writes a root holding one overclock record with index 1 and an empty file name.
        /// </summary>
        private void CreateNewIndexFile(string filePath)
        {
            XElement configElements = new XElement("XmlProfileIndexs");

            XmlProfileIndex newXmlProfileIndex = new XmlProfileIndex();
            newXmlProfileIndex.Title = STR_OC_TITLE;
            newXmlProfileIndex.ProfileIndex = VAL_OC_IDX_START;
            newXmlProfileIndex.ProfileFileName = String.Empty;

            XElement configElement = newXmlProfileIndex.ToXElement<XmlProfileIndex>();

            configElements.Add(configElement);
            configElements.Save(filePath);
                
            // file attribute => Hidden...
            FileAttributes fileatt = File.GetAttributes(FilePath);
            // Attributes are read through FilePath, which equals filePath here because the
            // constructor sets m_xmlFilePath before calling this.
            if ((fileatt & FileAttributes.Hidden) != FileAttributes.Hidden)
            {
                File.SetAttributes(FilePath, File.GetAttributes(FilePath) | FileAttributes.Hidden);
            }
        }

        // Re-write the whole index file.
        private void UpdateIndexFile(string filePath, ref List<XmlProfileIndex> newXmlProfileIndexs)
        {
            // The whole file is rebuilt from the list, so any record not in the list is dropped.
            XElement configElements = new XElement("XmlProfileIndexs");

            XElement configElement;
            foreach (XmlProfileIndex xmlProfileIndex in newXmlProfileIndexs)
            {
                configElement = xmlProfileIndex.ToXElement<XmlProfileIndex>();
                configElements.Add(configElement);
            }

            // Deleting first means the saved file starts with fresh attributes, so the Hidden flag
            // is applied again below.
            if (File.Exists(filePath))
            {
                // If file is existed, delete it...
                File.Delete(filePath);
            }

            configElements.Save(filePath);
            FileAttributes fileatt = File.GetAttributes(FilePath);
            if ((fileatt & FileAttributes.Hidden) != FileAttributes.Hidden)
            {
                // Unlike CreateNewIndexFile, this replaces the attribute set rather than adding
                // Hidden to the existing flags.
                File.SetAttributes(FilePath, System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Normal);
            }
        }

        #endregion


    }
}
