/*
 * Chooses the language resource dictionary for the UI. The language file name comes from a "Lang"
 * value under a fixed HKLM key in the 32-bit view. If reading that key throws, the name comes from
 * the current culture's LCID instead. Get_Lang_Resource turns the name into a component URI and
 * loads it. UserControl1 also reads the name directly to set text direction.
 */
using System;
using System.Globalization;
using System.Windows;

using Microsoft.Win32;

namespace SWAP_Control
{
    internal class Lang
    {
        public static ResourceDictionary Get_Lang_Resource()
        {
            ResourceDictionary dictionary = null;
            Uri uri;
            string path = "/SWAP_Control;component/Lang/";
            path += Get_lang_File_name_by_reg();
            path += ".xaml";
            // Relative component URI; for example, a Lang value of "ger" gives
            // "/SWAP_Control;component/Lang/ger.xaml".
            uri = new Uri(path, UriKind.Relative);
            try
            {
                dictionary = Application.LoadComponent(uri) as ResourceDictionary;
            }
            catch
            {
                // Any load failure, such as a registry name with no matching .xaml, falls back to
                // eng.xaml; a failure here is not caught.
                dictionary = Application.LoadComponent(new Uri("/SWAP_Control;component/Lang/eng.xaml", UriKind.Relative)) as ResourceDictionary;
            }
            return dictionary;
        }

        public static string Get_lang_File_name_by_reg()
        {
            try
            {
                RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                key = key.OpenSubKey(@"SOFTWARE\NORRANO\AppCenter");
                // A missing key makes OpenSubKey return null, so the next call throws and the
                // culture fallback is used; a missing value gives "eng" directly.
                return (string)key.GetValue("Lang", "eng");
            }
            catch (Exception)
            {
                return Get_lang_File_name();
            }
        }

        private static string Get_lang_File_name()
        {
            // Several LCIDs map to each file name; any LCID not listed gives "eng".
            switch (CultureInfo.CurrentCulture.LCID)
            {
                case 1028:
                case 4100:
                case 31748:
                    return "cht";
                case 4:
                case 2052:
                    return "chs";
                case 7:
                case 1031:
                case 2055:
                case 3079:
                case 4103:
                case 5127:
                    return "ger";
                case 10:
                case 2058:
                case 3082:
                    return "spa";
                case 18:
                case 1042:
                    return "kor";
                case 25:
                case 1049:
                    return "rus";
                default:
                    return "eng";
            }
        }
    }
}
