/*
 * Picks and loads the WPF resource dictionary that holds the program's localized strings. A
 * language code is read from a 32-bit HKLM registry value, and if that read fails it is derived
 * from the current culture's LCID. The code becomes a pack path under Lang/, and eng.xaml is
 * loaded instead if that resource cannot be loaded.
 */
using System;
using System.Globalization;
using System.Windows;
using Microsoft.Win32;

namespace AddReg
{
    class Lang
    {
        public static ResourceDictionary Get_Lang_Resource()
        {            
            ResourceDictionary Language = null;
            // For example, the code "ger" gives "/AddReg;component/Lang/ger.xaml".
            string Lang_Path = "/AddReg;component/Lang/";

            Lang_Path += Get_lang_File_name_by_reg();

            Lang_Path += ".xaml";

            Uri myUri = new Uri(Lang_Path, UriKind.Relative);

            try
            {
                Language = Application.LoadComponent(myUri) as ResourceDictionary;
            }
            catch 
            {
                // The fallback load has no handler of its own, so an error here reaches the
                // caller. "as" yields null if the root is not a ResourceDictionary, and the caller
                // checks for that.
                Language = Application.LoadComponent(new Uri("/AddReg;component/Lang/eng.xaml", UriKind.Relative)) as ResourceDictionary;
            }

            return Language;
        }

        public static string Get_lang_File_name_by_reg()
        {
            RegistryKey rk;
            string return_string;

            try
            {
                rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                // If the subkey is missing, OpenSubKey returns null and the next line throws. A
                // non-string value throws on the cast. Both cases fall through to the culture
                // mapping, while a missing "Lang" value under an existing key gives "eng".
                rk = rk.OpenSubKey(@"SOFTWARE\NORRANO\AppCenter");
                return_string = (string)rk.GetValue("Lang", "eng");

                return return_string;
            }
            catch(Exception exc)
            {
                return Get_lang_File_name();
            }
        }

        private static string Get_lang_File_name()
        {
            int loc_lang = System.Globalization.CultureInfo.CurrentCulture.LCID;

            // Neutral and specific LCIDs are both listed, so 0x0007 and 0x0C07 each give "ger".
            // Any LCID not listed gives "eng".
            switch (loc_lang)
            {
                case 0x0404:    // ZH-TW
                case 0x1004:    // ZH-SG
                case 0x7C04:    // ZH-HANT
                    return "cht";

                case 0x0004:    // ZH-HANS
                case 0x0804:    // ZH-CN
                    return "chs";

                case 0x0007:    // DE
                case 0x0407:    // DE-DE
                case 0x0807:    // DE-CH
                case 0x0C07:    // DE-AT
                case 0x1007:    // DE-LU
                case 0x1407:    // DE-LI        
                    return "ger";

                case 0x000A:    // ES
                case 0x080A:    // ES-MX
                case 0x0C0A:    // ES-ES
                    return "spa";

                case 0x0012:    // KO
                case 0x0412:    // KO-KR
                    return "kor";

                case 0x0019:    // RU
                case 0x0419:    // RU-RU
                    return "rus";

                default:
                    return "eng";
            }
        }
    }
}
