/*
 * Wraps an EasyTableComWrapper and exposes its file path, file existence, file update and
 * language-pack check. The constructor that takes a wrapper uses the one supplied, or creates a
 * new one when null is passed.
 */
using System;
using ezflib;

namespace bralezo
{
    public class EasyTableControl
    {
        private ezflib.EasyTableComWrapper m_easyTableMgr;

        public EasyTableControl()
        {
            m_easyTableMgr = new EasyTableComWrapper();
        }

        /// <summary>
        /// Passing null behaves like the parameterless constructor, so m_easyTableMgr is never null
        /// after construction.
        /// </summary>
        public EasyTableControl(ezflib.EasyTableComWrapper oEasyTableComWrapper)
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
        
        public string FilePath
        {
            get
            {
                return m_easyTableMgr.FilePath;
            }
        }
        public bool FileExists
        {
            get
            {
                return m_easyTableMgr.FileExists;
            }
        }

        public void UpdateSmiDataFile()
        {
            try
            {
                // Exceptions from the wrapper's update reach the caller unchanged.
                m_easyTableMgr.UpdateFile();
            }
            catch (Exception)
            {
                throw;
            }
        }
        public bool IsLanguagePackSupported()
        {
            return m_easyTableMgr.IsLanguagePackSupported();
        }
    }
}
