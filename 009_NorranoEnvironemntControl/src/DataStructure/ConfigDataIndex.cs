/*
 * Extracts the number from a fan configuration file name of the form FanConfig<number>.xml,
 * returning -1 whenever the name does not fit that form or the number cannot be parsed.
 */
using System;

namespace Norrano.EnvironemntControl.DataStructure
{
    /// <summary>
    /// 檢查檔案名稱中的關鍵數值，例如：FanConfig0.xml, FanConfig1.xml ... AlertConifg0.xml
    /// </summary>
    public static class ConfigDataIndex
    {
        private const string STR_PREFIX_FAN = "FanConfig"; 
        private const string STR_POSTFIX_EXTENSION = ".xml";

        /// <summary>
        /// Gets the index of the fan.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public static int GetFanFileIndex(string fileName)
        {
            int nResult = -1;
            int nIndex = 0;
            int nStringLength = 0;            
            string strIndex = string.Empty;

            // An empty name returns -1; a full path is also accepted because only FileInfo.Name is
            // examined below.
            if (fileName.Length == 0)
                return nResult;

            System.IO.FileInfo fileObject = new System.IO.FileInfo(fileName);

            // The extension check ignores case, but the prefix search below is case-sensitive and
            // must match at position 0.
            if (string.Compare(fileObject.Extension, STR_POSTFIX_EXTENSION, true) != 0)
                return nResult;

            nIndex = fileObject.Name.IndexOf(STR_PREFIX_FAN);

            if (nIndex != 0)
                return nResult;

            // For "FanConfig12.xml" the length is 15 - 9 - 4 = 2, so the substring is "12" and the
            // result is 12.
            nStringLength = fileObject.Name.Length - STR_PREFIX_FAN.Length - STR_POSTFIX_EXTENSION.Length;

            // A name of exactly "FanConfig.xml" leaves no digits and returns -1.
            if (nStringLength == 0)
                return nResult;

            //擷取字串列“0” <= 必須傳回來
            try
            {
                // A non-numeric middle such as "FanConfigA.xml" makes Convert.ToInt32 throw; the
                // exception is caught and the result stays -1.
                strIndex = fileObject.Name.Substring(STR_PREFIX_FAN.Length, nStringLength);
                nResult = Convert.ToInt32(strIndex);
            }
            catch (Exception ef)
            {
                Console.WriteLine("Error: {0}", ef.Message);
            }

            return nResult;
        }
    }
}
