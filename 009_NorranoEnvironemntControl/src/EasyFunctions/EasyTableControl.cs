using ezflib;

namespace Norrano.EnvironemntControl.EasyFunctions
{
    /// <summary>
    /// Easy table setting (File in format as .tb) access for access information, Actually it is Easy Setup Table
    /// </summary>
    public class EasyTableControl
    {
        /// <summary>
        /// Easy table com wrapper object for access member method of dll call
        /// </summary>
        private EasyTableComWrapper m_easyTableMgr;

        /// <summary>
        /// The parameterless constructor passes null, which makes the class create its own wrapper.
        /// </summary>
        public EasyTableControl() : this(null) { }
        /// <summary>
        /// Passing an existing wrapper lets several controls share one table instance.
        /// </summary>
        public EasyTableControl(EasyTableComWrapper oEasyTableComWrapper)
        {
            if (oEasyTableComWrapper != null)
            {
                m_easyTableMgr = oEasyTableComWrapper;
            }
            else
            {
                m_easyTableMgr = new EasyTableComWrapper();
            }
        }

        /// <summary>
        /// Property of file path of easy table
        /// </summary>
        public string FilePath
        {
            // These properties are read from the wrapper on every access and are not cached here.
            get { return m_easyTableMgr.FilePath; }
        }

        /// <summary>
        /// Property of status of file existence for easy table
        /// </summary>
        public bool FileExists
        {
            get { return m_easyTableMgr.FileExists; }
        }

        /// <summary>
        /// Update easy table setting to file
        /// </summary>
        public void UpdateSmiDataFile()
        {
            try
            {
                // Any failure from the wrapper reaches the caller unchanged.
                m_easyTableMgr.UpdateFile();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Determines if language pack is supported for current system
        /// </summary>
        /// <returns>If language pack is supported, returns true, otherwise false</returns>
        public bool IsLanguagePackSupported()
        {
            return m_easyTableMgr.IsLanguagePackSupported();
        }
    }
}
