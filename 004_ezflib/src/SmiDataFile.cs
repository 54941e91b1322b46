namespace ezflib
{
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// What the firmware answered for one table: its signature, support, SW SMI port and address.
    /// </summary>
    public class SmiData
    {
        public string Signature { get; set; }
        public bool Supported { get; set; }
        public int Port { get; set; }
        public uint BufferPhysicalAddress { get; set; }
    }

    public class SmiDataCollection : List<SmiData>
    {
    }

    /// <summary>
    /// The SMI data file (SmiData.tb in the working directory): the answers of every table, kept so
    /// that later headers need not ask the firmware again.
    /// </summary>
    internal class SmiDataFile
    {
        private const string STR_FILE_NAME = "SmiData.tb";

        public string FilePath
        {
            get { return Path.Combine(Directory.GetCurrentDirectory(), STR_FILE_NAME); }
        }

        public bool FileExists
        {
            get { return File.Exists(FilePath); }
        }

        public void Read(ref SmiDataCollection pSmiDatas)
        {
            using (FileStream stream = File.OpenRead(FilePath))
            {
                pSmiDatas = (SmiDataCollection)new XmlSerializer(typeof(SmiDataCollection)).Deserialize(stream);
            }
        }

        public void Write(SmiDataCollection smiDatas)
        {
            using (FileStream stream = File.Create(FilePath))
            {
                new XmlSerializer(typeof(SmiDataCollection)).Serialize(stream, smiDatas);
            }
        }
    }
}
