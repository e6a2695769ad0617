using System;
using System.IO;


using System.Management;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Globalization;
using HP.SupportFramework.Common.Utilities;
using System.Runtime.CompilerServices;

namespace BeldaVo
{
    internal class CommonUtil
    {
        public static bool IsDebugLogInited = false;

        static string _workingPath = null;
        static string _hpsaPath = null;
        public static string CIPOptin
        {
            get
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + "MellaDor\\HPActiveSupport\\GARRIRA");
                if (key != null)
                {
                    return (string)key.GetValue("CIPOptin", "");
                }
                return "";
            }
        }

        public static bool Is64BitSystem 
        {
            get
            {
                return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.Is64BitOperatingSystem;
            }
        }

        public static String FrameworkPath
        {
            get
            {
                String progPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                if (Is64BitSystem && (!(progPath.EndsWith("(x86)"))))
                {
                    progPath += " (x86)";
                }

                if (!IsHPSA9)
                {
                    return progPath + Path.DirectorySeparatorChar + "MellaDor" + Path.DirectorySeparatorChar + "HP Support Solutions" + Path.DirectorySeparatorChar;
                }
                else
                {
                    return progPath + Path.DirectorySeparatorChar + "HP" + Path.DirectorySeparatorChar + "HP Support Framework" + Path.DirectorySeparatorChar;
                }
            }
        }

        internal static string WorkingDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(_workingPath))
                {
                    _workingPath = FrameworkPath + (IsHPSA9 ? "Resources" + Path.DirectorySeparatorChar : "Modules" + Path.DirectorySeparatorChar);
                } 
                return _workingPath;
            }
        }
      
        public static bool IsHPSA9
        {
            get
            {
                return !string.IsNullOrEmpty(HPSAVersion) && new Version(HPSAVersion) >= new Version("9.0.0.0");
            }
        }

        public static String HPSAVersion
        {
            get
            {
                try
                {
                    return HP.SupportFramework.Common.Utilities.HPSA9Common.HPSAVersion;
                }
                catch
                {
                    return HP.SupportFramework.Common.Utilities.HPSA9Common.IsHPSA9OrHigher ? "9.6.0.0" : "8.7.0.0";
                }
            }
        }

        public static String Set64BitPath()
        {
            if (!Is64BitSystem)
            {
                return String.Empty;
            }
            else
            {
                return @"Wow6432Node\";
            }
        }

        public static String HPSAPath
        {
            get
            {
                if (!string.IsNullOrEmpty(_hpsaPath))
                    return _hpsaPath;

                try
                {
                    String progPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    if (Is64BitSystem && (!(progPath.EndsWith("(x86)"))))
                    {
                        progPath += " (x86)";
                    }

                    _hpsaPath = progPath + Path.DirectorySeparatorChar + "MellaDor" + Path.DirectorySeparatorChar + "HP Support Framework" + Path.DirectorySeparatorChar;


                    return _hpsaPath;
                }
                catch
                {
                    return null;
                }
            }
        }

        private static String TestModeLanguage
        {
            get
            {
                try
                {
                    string val;
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + "MellaDor" + Path.DirectorySeparatorChar + "HPActiveSupport" + Path.DirectorySeparatorChar + "HPHC");
                    val = (string)key.GetValue("test_lang", "False");
                    Regex findingLanguage = new Regex("[a-zA-Z0-9]{2}-[a-zA-Z0-9]{2}");
                    if (val.Length != 5 || !findingLanguage.IsMatch(val))
                    {
                        val = "False";
                    }
                    return val;
                }
                catch
                {
                    return "False";
                }
            }
        }

        public static String UILanguage
        {
            get
            {
                // For testing
                if (TestModeLanguage.ToLowerInvariant() != "false")
                {
                    return TestModeLanguage;
                }
                try
                {
                    RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\" + Set64BitPath() + "MellaDor" + Path.DirectorySeparatorChar + "HPActiveSupport" + Path.DirectorySeparatorChar + "HPHC");
                    String lang = key.GetValue("Lang", "").ToString();
                    Regex findingLanguage = new Regex("[a-zA-Z0-9]{2}-[a-zA-Z0-9]{2}");
                    if (lang.Length != 5 || !findingLanguage.IsMatch(lang))
                    {
                        lang = UILanguageFromThread;
                    }
                    return lang;
                }
                catch
                {
                    return UILanguageFromThread;
                }

            }
        }

        public static String UILanguageFromThread
        {
            get
            {
                String ul = System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower();
                if (!String.IsNullOrEmpty(ul))
                {
                    switch (ul.Substring(0, 2))
                    {
                        case "ar":
                            return "ar-SA";
                        case "bg":
                            return "bg-BG";
                        case "ca":
                            return "es-ES";
                        case "gl":
                            return "es-ES";
                        case "eu":
                            return "es-ES";
                        case "pt":
                            if (ul == "pt-br")
                            {
                                return "pt-BR";
                            }
                            else
                            {
                                return "pt-PT";
                            }
                        case "cs":
                            return "cs-CZ";
                        case "da":
                            return "da-DK";
                        case "et":
                            return "et-EE";
                        case "nl":
                            return "nl-NL";
                        case "en":
                            return "en-US";
                        case "fi":
                            return "fi-FI";
                        case "fr":
                            return "fr-FR";
                        case "de":
                            return "de-DE";
                        case "el":
                            return "el-GR";
                        case "he":
                            return "he-IL";
                        case "hr":
                            return "hr-HR";
                        case "hu":
                            return "hu-HU";
                        case "it":
                            return "it-IT";
                        case "ja":
                            return "ja-JP";
                        case "ko":
                            return "ko-KR";
                        case "lt":
                            return "lt-LT";
                        case "lv":
                            return "lv-LV";
                        case "nb":
                            return "nb-NO";
                        case "no":
                            return "nb-NO";
                        case "nn":
                            return "nb-NO";
                        case "pl":
                            return "pl-PL";
                        case "ro":
                            return "ro-RO";
                        case "ru":
                            return "ru-RU";
                        case "sk":
                            return "sk-SK";
                        case "sl":
                            return "sl-SI";
                        case "sr":
                            return "sr-BA";
                        case "zh":
                            if (ul == "zh-cn")
                            {
                                return "zh-CN";
                            }
                            else if (ul == "zh-hk")
                            {
                                return "zh-HK";
                            }
                            else if (ul == "zh-tw")
                            {
                                return "zh-TW";
                            }
                            else
                            {
                                return "zh-CN";
                            }
                        case "es":
                            return "es-ES";
                        case "sv":
                            return "sv-SE";
                        case "th":
                            return "th-TH";
                        case "tr":
                            return "tr-TR";
                        case "uk":
                            return "uk-UA";
                        default:
                            return "en-US";
                    }
                }

                return "en-US";
            }
        }

        // Get the value as a string.
        // It will return the value and automatically creates the key if it doesn't exist.
        //
        // Inputs:
        //     currentUser - true indicates to get from HKEY_CURRENT_USER
        //     defaultValue - default value to return, or string.Empty if null
        //
        // Outputs:
        //     No output.
        //
        // Returns:
        //     The value found.
        internal static string GetValueAsString(string regPath, string regName, bool currentUser = false, object defaultValue = null)
        {
            RegistryKey myRegistryKey = null;
            try
            {
                if (currentUser)
                {
                    myRegistryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regPath);
                }
                else
                {
                    myRegistryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath);
                }
                if (myRegistryKey != null)
                {
                    return defaultValue == null ? (string)myRegistryKey.GetValue(regName, string.Empty) : (string)myRegistryKey.GetValue(regName, defaultValue);
                }
            }
            catch (Exception)
            {
                // Ignore to get the default value.
            }
            finally
            {
                if (myRegistryKey != null)
                {
                    myRegistryKey.Close();
                }
            }

            if (defaultValue != null)
            {
                return defaultValue.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
        public static string UUID
        {
            get
            {
                String strUuid = "";

                try
                {
                    string regPath = IsHPSA9 ? @"Software\" + Set64BitPath() + @"HP\System Properties" : @"Software\" + Set64BitPath() + @"MellaDor\System Properties";
                    RegistryKey sosSystemPropsKey = Registry.LocalMachine.OpenSubKey(regPath);

                    if (sosSystemPropsKey != null)
                    {
                        strUuid = sosSystemPropsKey.GetValue("UUID", "").ToString();
                    }
                }
                catch (System.Exception e)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception when trying to get UUID: " + e.Message, DebugLog.IndentType.None);
                }

                if (string.IsNullOrEmpty(strUuid))
                {
                    try
                    {
                        foreach (ManagementObject mo in wmiCall("cimv2", "Select * from Win32_ComputerSystemProduct"))
                        {
                            strUuid = mo["UUID"]?.ToString();
                        }
                    }
                    catch
                    {
                    }
                }

                return strUuid;
            }
        }

        private static ManagementObjectCollection wmiCall(string nSpace, string query)
        {
            try
            {
                ManagementScope ms = new ManagementScope("\\\\localhost" + "\\root\\" + nSpace);
                ObjectQuery oq = new ObjectQuery(query);

                ManagementObjectSearcher result = new ManagementObjectSearcher(ms, oq);
                return result.Get();
            }
            catch { return null; }
        }

        #region Used to determine the product name that the current machine reports

        /// <summary>
        /// Gets the products name from WMI.
        /// </summary>
        /// <returns>product name from WMI</returns>
        public static String ProductName
        {
            get
            {
                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystemProduct");
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        if (mo["Name"] != null && (!String.IsNullOrEmpty(mo["Name"].ToString().Trim())))
                            return mo["Name"].ToString().Trim();
                    }
                    searcher.Dispose();
                    return "";
                }
                catch (System.Exception e)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in GetProductNameFromWMI: " + e.Message, DebugLog.IndentType.None);
                    return "";
                }
            }
        }

        #endregion

        public static String GetSessionIDFromReg()
        {
            try
            {
                //GARRIRA will check the platform and directly read the sessionId from 32bit registry for 64bit platform;
                return GetValueAsString(HP.SupportFramework.Common.Utilities.HPSA9Common.IsHPSA8 ? @"Software\" + Set64BitPath() + "MellaDor" + Path.DirectorySeparatorChar + "HPActiveSupport" + Path.DirectorySeparatorChar + "GARRIRA" + Path.DirectorySeparatorChar + "Targeting" : @"Software\" + Set64BitPath() + "HP" + Path.DirectorySeparatorChar + "HPActiveSupport" + Path.DirectorySeparatorChar + "GARRIRA" + Path.DirectorySeparatorChar + "Targeting", "SessionId");
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
