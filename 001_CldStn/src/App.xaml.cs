/*
 * Holds process-wide state for the WPF app: a single-instance guard, the install folder, the skin
 * palette and index, and the path of the language XML file. OnStartup must run before any text
 * lookup, because it sets CurrentPath and points multiLangXml at the English file.
 * GetMultiLangXmlFile swaps the language code inside that path. GetMultiLangStr then reads text by
 * numeric id from whichever file is current.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using System.IO;
using System.Threading;
using System.ComponentModel;

using System.Drawing;

using System.Reflection;
using System.Windows.Documents;

namespace CldStn
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : Application, INotifyPropertyChanged
    {
        string _color = "0";
        string _lang = "eng";
        public static string DefLangId = "";
        public static string CurLangId = "";

        //===============================================
        public static string CurrentPath = "";
        public static string eng_LangXml = "";
        public static string multiLangXml = "";

        /// <summary>
        /// Skin colors in ARGB order, indexed by skin_color; MessageWnd turns an entry into a hex
        /// brush string.
        /// </summary>
        public static uint[] iColor = new uint[] { 0xFF00A5FF, 0xFFFF6400, 0xFF7DFF00, 0xFFFF0000 };

        public event PropertyChangedEventHandler PropertyChanged;
        //----------   

        // 1: AFC-2000/3000, 2: DAS-3000
        public static int Service = 0;

        public static int skin_color = 0;

        public static LogFile logfile = new LogFile();

        public static ACTPage actPage = ACTPage.P_HC;
        public static List<APStatus> lstAPS = new List<APStatus>();

        //--------------------------------------------------

        public string Color
        {
            get
            {
                return _color;
            }

            set
            {
                // Only a real change raises PropertyChanged, so bindings are not refreshed for
                // repeated values.
                if (_color != value)
                {
                    _color = value;
                    OnPropertyChanged("Color");
                }
            }
        }

        public string Lang
        {
            get
            {
                return _lang;
            }

            set
            {
                if (_lang != value)
                {
                    _lang = value;
                    OnPropertyChanged("Lang");
                }
            }
        }
        //----------------------------

        Mutex mutex;
        
        protected override void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            // The named mutex is created already owned, so a second launch sees createdNew false
            // and exits at once. Storing it in a field keeps it referenced for the life of the
            // app.
            mutex = new Mutex(true, "mutex_CldStn", out createdNew);
            if (!createdNew)
            { 
                Environment.Exit(0);
            }

            //---------------------------
            Assembly assemblyInfo = Assembly.GetExecutingAssembly();
            CurrentPath = assemblyInfo.Location;
            // Cuts off the file name but keeps the trailing backslash, e.g. C:\Apps\CldStn.exe
            // gives C:\Apps\, so later paths can append folder names directly.
            int n = CurrentPath.LastIndexOf('\\');
            CurrentPath = CurrentPath.Substring(0, n+1);         

            // English is the starting language, and eng_LangXml remembers this path as the
            // fallback used by GetMultiLangXmlFile.
            multiLangXml = CurrentPath + "Lang\\" + "eng" + "\\data.xml";
            eng_LangXml = multiLangXml;            
        }        
        
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        //-----------------

        public static string GetMultiLangStr(int id, string defStr)
        {
            // Reads the file from the start on every call and returns the first txt element whose
            // id matches, or defStr when none matches.
            XmlTextReader textReader = new XmlTextReader(multiLangXml);
            textReader.XmlResolver = null;
            string str = null;

            try
            {
                while (textReader.Read())
                {
                    XmlNodeType nType = textReader.NodeType;
                    if (nType == XmlNodeType.Element && textReader.Name.ToLower() == "txt")
                    {
                        string attrID = textReader.GetAttribute("id");
                        // Ids are compared as text, so an attribute written as 07 never matches id
                        // 7; a match that lacks desp ends in the catch and returns defStr.
                        if (attrID == id.ToString())
                        {
                            str = textReader.GetAttribute("desp");
                            // Turns the two literal characters \n stored in the XML into real line
                            // breaks.
                            str = str.Replace("\\n", Environment.NewLine);
                        }
                    }

                    if (str != null) break;
                }
            }
            catch (Exception)
            {
                str = defStr; 
            }
            finally
            {
                if (textReader != null) textReader.Close();               
            }

            return str ?? defStr;
        }

        public static void GetMultiLangXmlFile(string lang)
        {            
            int n = -1;
            string str="";
            // Find Language Code !!!
            n = multiLangXml.IndexOf("Lang");
            if (n == -1) return;

            // Lang Code is 3 byte : Ex) eng, kor....ect
            str = multiLangXml.Substring(n + 5 , 3);

            if (str != lang)
            {
                multiLangXml = multiLangXml.Substring(0, n + 5) + lang + multiLangXml.Substring(n + 8);
            }

            // If the chosen language has no file, lookups fall back to the English file.
            if (File.Exists(multiLangXml) == false)
            {
                multiLangXml = eng_LangXml;
            }
        }
    }

    //-------------------------------------
    [System.Xml.Serialization.XmlRoot(ElementName = "Global_SModulType")]
    public enum ACTPage { P_HC, P_AC, P_HV, P_REMOTE };
}
