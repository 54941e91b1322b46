// Stand-in for System.Management (WMI), which Mono leaves unimplemented: the instances of a WMI
// class are the child elements of the Wmi entry of the simulated machine file that bear the class
// name; their attributes are the properties.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Interop.gbtlib;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementScope
    {
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    public class PropertyDataCollection
    {
        private readonly XElement m_instance;

        internal PropertyDataCollection(XElement instance)
        {
            m_instance = instance;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                XAttribute attribute = m_instance.Attribute(propertyName);
                if (attribute == null)
                    throw new ManagementException("Not found");
                return new PropertyData(attribute.Value);
            }
        }
    }

    public class ManagementObject
    {
        internal ManagementObject(XElement instance)
        {
            Properties = new PropertyDataCollection(instance);
        }

        public PropertyDataCollection Properties { get; private set; }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> m_objects;

        internal ManagementObjectCollection(string className)
        {
            XElement wmi = Machine.Root.Element("Wmi");
            m_objects = (wmi == null) ? new List<ManagementObject>() : wmi.Elements(className).Select(e => new ManagementObject(e)).ToList();
        }

        public int Count
        {
            get { return m_objects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_objects.GetEnumerator();
        }
    }

    public class ManagementClass
    {
        private readonly string m_className;

        public ManagementClass(string path)
        {
            m_className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(m_className);
        }
    }

    /// <summary>
    /// Answers "SELECT … FROM &lt;class&gt; …" with every instance of the class.
    /// </summary>
    public class ManagementObjectSearcher
    {
        private readonly ObjectQuery m_query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            m_query = query;
        }

        public ManagementObjectCollection Get()
        {
            Match match = Regex.Match(m_query.QueryString, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new ManagementException("Invalid query");
            return new ManagementObjectCollection(match.Groups[1].Value);
        }
    }
}
