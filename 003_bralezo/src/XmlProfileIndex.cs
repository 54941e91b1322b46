/*
 * Defines one index record whose three properties serialize as child elements named Title,
 * ProfileIndex and ProfileFileName.
 */
using System;
using System.Xml.Serialization;

namespace bralezo
{
    public class XmlProfileIndex
    {
        [XmlElement("Title")]
        public string Title { set; get; }

        [XmlElement("ProfileIndex")]
        public Int32 ProfileIndex { set; get; }

        [XmlElement("ProfileFileName")]
        public string ProfileFileName { set; get; }
    }
}
