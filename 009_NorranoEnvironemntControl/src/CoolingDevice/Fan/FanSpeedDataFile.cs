using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Xml;
using System.Xml.Serialization;
using Norrano.Xml;

using Norrano.EnvironemntControl.CoolingDevice.Fan.Intel;
using Norrano.EnvironemntControl.CoolingDevice.Fan.Amd;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan
{
    /// <summary>
    /// Stores a FanSpeedDataCollection as one XML root element, FanSpeedDatas, with one serialized
    /// FanSpeedData child per entry.
    /// </summary>
    internal class FanSpeedDataFile
    {
        private string m_filePath = string.Empty;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public FanSpeedDataFile()
        {
            m_filePath = string.Empty;
        }


        /// <summary>
        /// Constructor with file path
        /// </summary>
        public FanSpeedDataFile(string filePath)
        {
            m_filePath = filePath;
        }

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>The file path.</value>
        public string FilePath
        {
            get { return m_filePath; }
            set { m_filePath = value; }
        }

        /// <summary>
        /// Gets a value indicating whether [file exist].
        /// </summary>
        /// <value><c>true</c> if [file exist]; otherwise, <c>false</c>.</value>
        public bool FileExist
        {
            get
            {
                if (FilePath.Length == 0)
                    return false;

                return File.Exists(FilePath);
            }
        }

        /// <summary>
        /// Reads the fan speed datas from the file.
        /// </summary>
        /// <param name="pFanSpeedDatas">The fan speed datas.</param>
        public void Read(ref FanSpeedDataCollection pFanSpeedDatas)
        {
            // An empty path counts as a missing file, so Read throws FileNotFoundException for
            // either case.
            if (!FileExist)
                throw new FileNotFoundException();

            //Clear the FanSpeedDatas first.
            if (pFanSpeedDatas.Count > 0)
                pFanSpeedDatas.Clear();

            try
            {               
                //Load the fan speed data
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTDs are rejected and no resolver is set, so the file cannot pull in external
                // entities or documents.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;

                XElement xe;
                using (XmlReader reader = XmlReader.Create(FilePath, settings))
                {
                    xe = XElement.Load(reader);
                }
                FanSpeedData fsd;
                // Every child of the root element is deserialized as FanSpeedData. The root's name
                // is not checked.
                foreach (XElement elment in xe.Elements())
                {
                    fsd = XmlGenerater.FromXElement<FanSpeedData>(elment);
                    pFanSpeedDatas.Add(fsd);
                }
            }
            catch
            {
                throw;
            }               
        }

        /// <summary>
        /// Writes the fan speed datas into the file.
        /// </summary>
        /// <param name="pFanSpeedDatas">The fan speed datas.</param>
        public void Write(ref FanSpeedDataCollection pFanSpeedDatas)
        {
            if (FilePath.Length == 0)
                throw new FileNotFoundException();

            try
            {                                
                XElement rootElement = new XElement("FanSpeedDatas");
                XElement product;
                foreach (FanSpeedData fsd in pFanSpeedDatas)
                {
                    product = XmlGenerater.ToXElement<FanSpeedData>(fsd);
                    rootElement.Add(product);                                        
                }

                string tempPath = FilePath + ".tmp";
                rootElement.Save(tempPath);
                if (File.Exists(FilePath)) File.Delete(FilePath);
                File.Move(tempPath, FilePath);
            }
            catch
            {
                throw;
            }            
        }

        /// <summary>
        /// Deletes this instance.
        /// </summary>
        public void Delete()
        {
            if (FilePath.Length == 0)
                return;

            if (!File.Exists(FilePath))
                return;

            File.Delete(FilePath);
        }        
    }
}
