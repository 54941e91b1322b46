using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Norrano.Xml;

namespace Norrano.EnvironemntControl.HwMonitor.SystemAlert
{
    /// <summary>
    /// Reads and writes the alert settings file: a SystemAlertDataConfig root element with a
    /// CycleDetection attribute, and one serialized SystemAlertDataConfig child element per sensor.
    /// Read sorts the children into lists by their Type, so the order of elements in the file does
    /// not affect reading.
    /// </summary>
    public class SystemAlertDataConfigFile: XmlBaseFile
    {
        /// <summary>
        /// Member of Constant value of the element name for XML format
        /// </summary>
        private const string STR_XML_ROOT_ELEMENT_NAME  = "SystemAlertDataConfig";

        /// <summary>
        /// Member of Constant value of the atrribyte name for XML format
        /// </summary>
        private const string STR_XML_ATRRIBYTE_SCANTIME = "CycleDetection";

        #region [ Constructor(s) ]

        /// <summary>
        /// Class constructor
        /// </summary>
        public SystemAlertDataConfigFile()
        {
            // While the path stays empty, every Read and Write overload throws
            // FileNotFoundException.
            this.FilePath = string.Empty;
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="filePath">file path of the configuration for sensors alert</param>
        public SystemAlertDataConfigFile(string filePath)
        {
            this.FilePath = filePath;
        }

        #endregion [ Constructor(s) ]


        #region [ Read methods ]

        /// <summary>
        /// Retieve scan time from loaded XML file
        /// </summary>
        /// <param name="cycleDetection">scan time of sensors alert specified by the loadd XML file</param>
        public void Read(ref int cycleDetection)
        {
            // This is a ref parameter, so the caller's variable is zeroed at once. It stays 0 if
            // the file is missing or parsing fails.
            cycleDetection = 0;

            // An empty path is reported the same way as a missing file. A null FilePath throws
            // NullReferenceException here instead.
            if (this.FilePath.Length == 0)
            {
                throw (new FileNotFoundException());
            }
            else
            {
                if (!File.Exists(this.FilePath))
                {
                    throw (new FileNotFoundException());
                }
            }

            try
            {
                XDocument xdoc = XDocument.Load(this.FilePath);

                // If the root has no CycleDetection attribute, Attribute returns null and reading
                // Value throws NullReferenceException. Non-numeric text makes int.Parse throw
                // FormatException.
                string sValue = xdoc.Root.Attribute(STR_XML_ATRRIBYTE_SCANTIME).Value;
                cycleDetection = int.Parse(sValue);
            }
            catch
            {
                // A bare throw keeps the original exception and stack trace, so callers see the
                // failure unchanged.
                throw;
            }
        }

        /// <summary>
        /// Retieve scan time and inforamtion of sensors for FAN and temperature alert from loaded XML file
        /// </summary>
        /// <param name="cycleDetection">scan time of sensors alert specified by the loadd XML file</param>
        /// <param name="pFanAlertConfigs">list of configuration for FAN alert</param>
        /// <param name="pTemperatureAlertConfigs">list of configuration for temperature alert</param>
        public void Read(ref int cycleDetection, ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            cycleDetection = 0;

            if (this.FilePath.Length == 0)
            {
                throw (new FileNotFoundException());
            }
            else
            {
                if (!File.Exists(this.FilePath))
                {
                    throw (new FileNotFoundException());
                }
            }

            // The caller's lists are emptied before parsing. If a later element fails, they stay
            // empty or hold only the entries read before that element.
            if (pFanAlertConfigs.Count > 0) pFanAlertConfigs.Clear();
            if (pTemperatureAlertConfigs.Count > 0) pTemperatureAlertConfigs.Clear();

            try
            {
                XDocument xdoc = XDocument.Load(this.FilePath);

                string sValue = xdoc.Root.Attribute(STR_XML_ATRRIBYTE_SCANTIME).Value;
                cycleDetection = int.Parse(sValue);

                // Every direct child of the root is deserialized. An element that does not map to
                // SystemAlertDataConfig makes XmlSerializer throw InvalidOperationException and
                // ends the whole read.
                XElement xRoot = XElement.Load(this.FilePath);

                SystemAlertDataConfig oSysAlerDataConfig;
                foreach (XElement xChildElement in xRoot.Elements())
                {
                    oSysAlerDataConfig = DeSerializer(xChildElement);
                    // This overload keeps only fan and temperature entries. Frequency, voltage,
                    // power and any other type are dropped.
                    if (oSysAlerDataConfig.Type == SensorTypes.Frequency || oSysAlerDataConfig.Type == SensorTypes.Voltage)
                        continue;

                    if (oSysAlerDataConfig.Type == SensorTypes.Fan)
                    {
                        pFanAlertConfigs.Add(oSysAlerDataConfig);
                    }

                    if (oSysAlerDataConfig.Type == SensorTypes.Temperature)
                    {
                        pTemperatureAlertConfigs.Add(oSysAlerDataConfig);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Retieve scan time and inforamtion of sensors for frequency, voltage, FAN and temperature alert from loaded XML file
        /// </summary>
        /// <param name="cycleDetection">scan time of sensors alert specified by the loadd XML file</param>
        /// <param name="pFrequencyAlertConfigs">list of configuration for frequency alert</param>
        /// <param name="pVoltageAlertConfigs">list of configuration for voltage alert</param>
        /// <param name="pFanAlertConfigs">list of configuration for FAN alert</param>
        /// <param name="pTemperatureAlertConfigs">list of configuration for temperature alert</param>
        public void Read(ref int cycleDetection, ref List<SystemAlertDataConfig> pFrequencyAlertConfigs, ref List<SystemAlertDataConfig> pVoltageAlertConfigs, ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            cycleDetection = 0;

            if (this.FilePath.Length == 0)
            {
                throw (new FileNotFoundException());
            }
            else
            {
                if (!File.Exists(this.FilePath))
                {
                    throw (new FileNotFoundException());
                }
            }

            if (pFrequencyAlertConfigs.Count > 0) pFrequencyAlertConfigs.Clear();
            if (pVoltageAlertConfigs.Count > 0) pVoltageAlertConfigs.Clear();
            if (pFanAlertConfigs.Count > 0) pFanAlertConfigs.Clear();
            if (pTemperatureAlertConfigs.Count > 0) pTemperatureAlertConfigs.Clear();

            try
            {
                XDocument xdoc = XDocument.Load(this.FilePath);

                string sValue = xdoc.Root.Attribute(STR_XML_ATRRIBYTE_SCANTIME).Value;
                cycleDetection = int.Parse(sValue);

                XElement xRoot = XElement.Load(this.FilePath);

                SystemAlertDataConfig oSysAlerDataConfig;
                foreach (XElement xChildElement in xRoot.Elements())
                {
                    oSysAlerDataConfig = DeSerializer(xChildElement);

                    // Each entry lands in at most one list, chosen by Type. Power entries are not
                    // collected by this overload.
                    if (oSysAlerDataConfig.Type == SensorTypes.Frequency)
                    {
                        pFrequencyAlertConfigs.Add(oSysAlerDataConfig);
                    }

                    if (oSysAlerDataConfig.Type == SensorTypes.Voltage)
                    {
                        pVoltageAlertConfigs.Add(oSysAlerDataConfig);
                    }

                    if (oSysAlerDataConfig.Type == SensorTypes.Fan)
                    {
                        pFanAlertConfigs.Add(oSysAlerDataConfig);
                    }

                    if (oSysAlerDataConfig.Type == SensorTypes.Temperature)
                    {
                        pTemperatureAlertConfigs.Add(oSysAlerDataConfig);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Retieve scan time and inforamtion of sensors for Power, Frequency, voltage, FAN and temperature alert from loaded XML file
        /// </summary>
        /// <param name="cycleDetection">scan time of sensors alert specified by the loadd XML file</param>
        /// <param name="pFrequencyAlertConfigs">list of configuration for frequency alert</param>
        /// <param name="pVoltageAlertConfigs">list of configuration for voltage alert</param>
        /// <param name="pFanAlertConfigs">list of configuration for FAN alert</param>
        /// <param name="pTemperatureAlertConfigs">list of configuration for temperature alert</param>
        /// <param name="pPowerAlertConfigs">list of configuration for AMD CPU power alert</param>
        public void Read(ref int cycleDetection, ref List<SystemAlertDataConfig> pFrequencyAlertConfigs, ref List<SystemAlertDataConfig> pVoltageAlertConfigs, ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs, ref List<SystemAlertDataConfig> pPowerAlertConfigs)
        {
            cycleDetection = 0;

            if (this.FilePath.Length == 0)
            {
                throw (new FileNotFoundException());
            }
            else
            {
                if (!File.Exists(this.FilePath))
                {
                    throw (new FileNotFoundException());
                }
            }

            if (pFrequencyAlertConfigs.Count > 0) pFrequencyAlertConfigs.Clear();
            if (pVoltageAlertConfigs.Count > 0) pVoltageAlertConfigs.Clear();
            if (pFanAlertConfigs.Count > 0) pFanAlertConfigs.Clear();
            if (pTemperatureAlertConfigs.Count > 0) pTemperatureAlertConfigs.Clear();
            if (pPowerAlertConfigs.Count > 0) pPowerAlertConfigs.Clear();

            try
            {
                XDocument xdoc = XDocument.Load(this.FilePath);

                string sValue = xdoc.Root.Attribute(STR_XML_ATRRIBYTE_SCANTIME).Value;
                cycleDetection = int.Parse(sValue);

                XElement xRoot = XElement.Load(this.FilePath);

                SystemAlertDataConfig oSysAlerDataConfig;
                foreach (XElement xChildElement in xRoot.Elements())
                {
                    oSysAlerDataConfig = DeSerializer(xChildElement);

                    if (oSysAlerDataConfig.Type == SensorTypes.Frequency)
                    {
                        pFrequencyAlertConfigs.Add(oSysAlerDataConfig);
                    }

                    if (oSysAlerDataConfig.Type == SensorTypes.Voltage)
                    {
                        pVoltageAlertConfigs.Add(oSysAlerDataConfig);
                    }

                    if (oSysAlerDataConfig.Type == SensorTypes.Fan)
                    {
                        pFanAlertConfigs.Add(oSysAlerDataConfig);
                    }

                    if (oSysAlerDataConfig.Type == SensorTypes.Temperature)
                    {
                        pTemperatureAlertConfigs.Add(oSysAlerDataConfig);
                    }

                    // Power entries come back only through this overload. The other Read overloads
                    // discard them.
                    if (oSysAlerDataConfig.Type == SensorTypes.Power)
                    {
                        pPowerAlertConfigs.Add(oSysAlerDataConfig);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion [ Read methods ]


        #region [ Write methods ]

        /// <summary>
        /// Write configuration information of sensors for FAN and temperature alert to XML file
        /// </summary>
        /// <param name="cycleDetection">scan time value to save to XML file</param>
        /// <param name="pFanAlertConfigs">list of configuration for FAN alert</param>
        /// <param name="pTemperatureAlertConfigs">list of configuration for temperature alert</param>
        public void Write(int cycleDetection, ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            // Write does not require the file to exist, because it creates it. It only rejects an
            // empty path.
            if (this.FilePath.Length == 0)
            {
                throw (new FileNotFoundException());
            }

            // The list checks run before the existing file is deleted. A rejected call therefore
            // leaves the old file in place.
            if (pFanAlertConfigs.Count == 0)
            {
                throw (new ArgumentException());
            }

            if (pTemperatureAlertConfigs.Count == 0)
            {
                throw (new ArgumentException());
            }

            try
            {
                // The scan time is stored as the root attribute that every Read overload parses
                // back with int.Parse.
                XElement xRoot = new XElement(STR_XML_ROOT_ELEMENT_NAME, 
                                                    new XAttribute(STR_XML_ATRRIBYTE_SCANTIME, 
                                                                   cycleDetection));

                XElement xElementFanAlert;
                foreach (SystemAlertDataConfig config in pFanAlertConfigs)
                {
                    xElementFanAlert = XmlGenerater.ToXElement<SystemAlertDataConfig>(config);
                    xRoot.Add(xElementFanAlert);
                }

                XElement xElementTemAlert;
                foreach (SystemAlertDataConfig config in pTemperatureAlertConfigs)
                {
                    xElementTemAlert = XmlGenerater.ToXElement<SystemAlertDataConfig>(config);
                    xRoot.Add(xElementTemAlert);
                }

                string tempPath = this.FilePath + ".tmp";
                xRoot.Save(tempPath);
                if (File.Exists(this.FilePath)) File.Delete(this.FilePath);
                File.Move(tempPath, this.FilePath);

                // The Hidden flag is added on top of the attributes the file already has, so the
                // others are kept.
                FileAttributes attrs = File.GetAttributes(this.FilePath);
                if ((attrs & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    File.SetAttributes(this.FilePath, File.GetAttributes(this.FilePath) | FileAttributes.Hidden);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Write configuration information of sensors for frequency, voltage, FAN and temperature alert to XML file
        /// </summary>
        /// <param name="cycleDetection">scan time value to save to XML file</param>
        /// <param name="pFrequencyAlertConfigs">list of configuration for frequency alert</param>
        /// <param name="pVoltageAlertConfigs">list of configuration for voltage alert</param>
        /// <param name="pFanAlertConfigs">list of configuration for FAN alert</param>
        /// <param name="pTemperatureAlertConfigs">list of configuration for temperature alert</param>
        public void Write(int cycleDetection, ref List<SystemAlertDataConfig> pFrequencyAlertConfigs, ref List<SystemAlertDataConfig> pVoltageAlertConfigs, ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs)
        {
            if (this.FilePath.Length == 0)
            {
                throw (new FileNotFoundException());
            }

            // All four lists must hold at least one entry, or ArgumentException is thrown and
            // nothing is touched.
            if (pFrequencyAlertConfigs.Count == 0 || pVoltageAlertConfigs.Count == 0 || pFanAlertConfigs.Count == 0 || pTemperatureAlertConfigs.Count == 0)
            {
                throw (new ArgumentException());
            }

            try
            {
                XElement xRoot = new XElement(STR_XML_ROOT_ELEMENT_NAME,
                                                    new XAttribute(STR_XML_ATRRIBYTE_SCANTIME,
                                                                   cycleDetection));

                XElement xElementConfig;
                foreach (SystemAlertDataConfig config in pFrequencyAlertConfigs)
                {
                    xElementConfig = XmlGenerater.ToXElement<SystemAlertDataConfig>(config);
                    xRoot.Add(xElementConfig);
                }

                foreach (SystemAlertDataConfig config in pVoltageAlertConfigs)
                {
                    xElementConfig = XmlGenerater.ToXElement<SystemAlertDataConfig>(config);
                    xRoot.Add(xElementConfig);
                }

                foreach (SystemAlertDataConfig config in pFanAlertConfigs)
                {
                    xElementConfig = XmlGenerater.ToXElement<SystemAlertDataConfig>(config);
                    xRoot.Add(xElementConfig);
                }

                foreach (SystemAlertDataConfig config in pTemperatureAlertConfigs)
                {
                    xElementConfig = XmlGenerater.ToXElement<SystemAlertDataConfig>(config);
                    xRoot.Add(xElementConfig);
                }

                string tempPath = this.FilePath + ".tmp";
                xRoot.Save(tempPath);
                if (File.Exists(this.FilePath)) File.Delete(this.FilePath);
                File.Move(tempPath, this.FilePath);

                FileAttributes attrs = File.GetAttributes(this.FilePath);
                if ((attrs & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    File.SetAttributes(this.FilePath, File.GetAttributes(this.FilePath) | FileAttributes.Hidden);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Write configuration information of sensors for Power, Frequency, voltage, FAN and temperature alert to XML file
        /// </summary>
        /// <param name="cycleDetection">scan time value to save to XML file</param>
        /// <param name="pFrequencyAlertConfigs">list of configuration for frequency alert</param>
        /// <param name="pVoltageAlertConfigs">list of configuration for voltage alert</param>
        /// <param name="pFanAlertConfigs">list of configuration for FAN alert</param>
        /// <param name="pTemperatureAlertConfigs">list of configuration for temperature alert</param>
        /// <param name="pPowerAlertConfigs">list of configuration for AMD CPU power alert</param>
        public void Write(int cycleDetection, ref List<SystemAlertDataConfig> pFrequencyAlertConfigs, ref List<SystemAlertDataConfig> pVoltageAlertConfigs, ref List<SystemAlertDataConfig> pFanAlertConfigs, ref List<SystemAlertDataConfig> pTemperatureAlertConfigs, ref List<SystemAlertDataConfig> pPowerAlertConfigs)
        {
            if (this.FilePath.Length == 0)
            {
                throw (new FileNotFoundException());
            }

            // The power list is not part of this check. An empty power list is accepted and simply
            // writes no power elements.
            if (pFrequencyAlertConfigs.Count == 0 || pVoltageAlertConfigs.Count == 0 || pFanAlertConfigs.Count == 0 || pTemperatureAlertConfigs.Count == 0)
            {
                throw (new ArgumentException());
            }

            try
            {
                XElement xRoot = new XElement(STR_XML_ROOT_ELEMENT_NAME,
                                                    new XAttribute(STR_XML_ATRRIBYTE_SCANTIME,
                                                                   cycleDetection));

                XElement xElementConfig;
                foreach (SystemAlertDataConfig config in pFrequencyAlertConfigs)
                {
                    xElementConfig = XmlGenerater.ToXElement<SystemAlertDataConfig>(config);
                    xRoot.Add(xElementConfig);
                }

                foreach (SystemAlertDataConfig config in pVoltageAlertConfigs)
                {
                    xElementConfig = XmlGenerater.ToXElement<SystemAlertDataConfig>(config);
                    xRoot.Add(xElementConfig);
                }

                foreach (SystemAlertDataConfig config in pFanAlertConfigs)
                {
                    xElementConfig = XmlGenerater.ToXElement<SystemAlertDataConfig>(config);
                    xRoot.Add(xElementConfig);
                }

                foreach (SystemAlertDataConfig config in pTemperatureAlertConfigs)
                {
                    xElementConfig = XmlGenerater.ToXElement<SystemAlertDataConfig>(config);
                    xRoot.Add(xElementConfig);
                }

                foreach (SystemAlertDataConfig config in pPowerAlertConfigs)
                {
                    xElementConfig = XmlGenerater.ToXElement<SystemAlertDataConfig>(config);
                    xRoot.Add(xElementConfig);
                }


                string tempPath = this.FilePath + ".tmp";
                xRoot.Save(tempPath);
                if (File.Exists(this.FilePath)) File.Delete(this.FilePath);
                File.Move(tempPath, this.FilePath);

                FileAttributes attrs = File.GetAttributes(this.FilePath);
                if ((attrs & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    File.SetAttributes(this.FilePath, File.GetAttributes(this.FilePath) | FileAttributes.Hidden);
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion [ Write methods ]


        #region [ Serializer methods ]

        /// <summary>
        /// A new XmlSerializer is built for each element. The element must use the element name and
        /// layout that SystemAlertDataConfig serializes to.
        /// </summary>
        private SystemAlertDataConfig DeSerializer(XElement element)
        {
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(SystemAlertDataConfig));

            return (SystemAlertDataConfig)xmlSerializer.Deserialize(element.CreateReader());   
        }

        #endregion [ Serializer methods ]
    }
}
