/*
 * Gathers machine, locale and OS facts from WMI and the registry and sends them, joined to a
 * caller's data, as one report query string. PostIISLog is the entry point: it reads the lookup
 * properties in turn. Apart from OSVersion, which keeps its first successful result in _osVersion,
 * each of them queries WMI or the registry again on every read. The language code flows from
 * UILanguage (a registry value, else the thread culture) into MappedLanguageCode, and the country
 * comes from the user's Geo setting through UserLocation. ExceptionText is shared static state
 * that a caller sets before PostIISLog to add an error field.
 */
using Microsoft.Win32;
using System;
using System.Management;
using System.Web;
using System.Text.RegularExpressions;
using HP.SupportFramework.Common.Utilities;
using Hpsa9 = HP.SupportFramework.Common.Utilities.HPSA9Common;

namespace BeldaVo
{
    internal class GARRIRAApp
    {
        /// <summary>
        /// Appends hardware, locale and OS fields to appData and passes the whole string to
        /// ReportEngine.SendReport under the page name GARRIRAApps.html. appData becomes the
        /// leading part unchanged, so it must already be in query-string form, and each field
        /// follows as &amp;Name=value. The catch is empty, so an exception from any lookup or from
        /// the send drops the report without a trace, and the caller is not told.
        /// </summary>
        internal static void PostIISLog(string appData)
        {
            try
            {
                // Caps the error text at 200 characters before encoding. The property itself is
                // overwritten, so the truncation persists: a 350-character text stays as its first
                // 200 characters for every later reader too.
                int exceptionTextLength = 200;
                if (!string.IsNullOrEmpty(ExceptionText) && ExceptionText.Length > exceptionTextLength)
                {
                    ExceptionText = ExceptionText.Substring(0, exceptionTextLength);
                }

                // IsHPMachine is evaluated here and again inside ProductLineCode, so its registry
                // and WMI checks run twice for each report.
                string hppc = IsHPMachine ? "1" : "0";

                // Only ProductNumber, UUID and the error text pass through UrlEncode; the other
                // values are inserted exactly as their properties return them. The properties are
                // read in the order written, and several of them run WMI queries, so building this
                // string is the slow part of the method.
                string garriraAppData = appData +
                    "&Hppc=" + hppc +
                    "&Cc=" + GARRIRACountry +
                    "&Lc=" + MappedLanguageCode +
                    "&Hpsa=" + CommonUtil.HPSAVersion +
                    "&Pn=" + HttpUtility.UrlEncode(ProductNumber) +
                    "&Pl=" + ProductLineCode +
                    "&Uuid=" + HttpUtility.UrlEncode(CommonUtil.UUID) +
                    "&OS=" + OSVersion +
                    "&Send=1";

                // ErrorText is added only when ExceptionText is non-empty, so a report without an
                // error has no ErrorText key at all.
                if (!string.IsNullOrEmpty(ExceptionText))
                {
                    garriraAppData = garriraAppData + "&ErrorText=" + HttpUtility.UrlEncode(ExceptionText);
                }

                ReportEngine.SendReport("GARRIRAApps.html", garriraAppData);
            }
            catch
            {}
        }

        /// <summary>
        /// Turns UILanguage, which always has the form xx-YY, into the short language code sent as
        /// Lc. The region part alone selects the Chinese variants: a region of cn gives zh-hans,
        /// and tw or hk gives zh-hant. Any other region gives the lowercased first two letters, so
        /// fr-FR gives fr and zh-TW gives zh-hant.
        /// </summary>
        internal static string MappedLanguageCode
        {
            get
            {
                string langCode = UILanguage.Substring(0, 2).ToLowerInvariant();
                // Substring(3) cannot fail because UILanguage only returns five-character values.
                // The region is compared in lowercase, so its case in the registry does not
                // matter.
                string regionCode = UILanguage.Substring(3).ToLowerInvariant();

                string mappedLangCode = langCode;
                switch (regionCode)
                {
                    case "cn":
                        mappedLangCode = "zh-hans";
                        break;
                    case "tw":
                    case "hk":
                        mappedLangCode = "zh-hant";
                        break;
                };

                return mappedLangCode;
            }
        }

        /// <summary>
        /// Builds a compact OS descriptor with four dot-separated parts: a generation digit, the
        /// OperatingSystemSKU value, the first two characters of OSArchitecture and a release tag.
        /// For example, Version 10.0.19045, SKU 48, 64-bit and a registry release tag R give
        /// 5.48.64.R. A successful result is stored in _osVersion and returned by every later read.
        /// On any failure the property returns err, which is not stored, so the next read tries
        /// again.
        /// </summary>
        internal static string OSVersion
        {
            get
            {
                if(!string.IsNullOrEmpty(_osVersion))
                {
                    return _osVersion;
                }
                ManagementObjectSearcher mos = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_OperatingSystem"));
                try
                {
                    string productType = "";
                    string bit = "";
                    string version = "";
                    string buildNo = "";
                
                    // When the query yields several instances, the values of the last one are
                    // kept; when it yields none, all four stay empty.
                    foreach (ManagementObject mo in mos.Get())
                    {
                        productType = mo["OperatingSystemSKU"].ToString();
                        bit = mo["OSArchitecture"].ToString();
                        version = mo["Version"].ToString();
                        buildNo = mo["BuildNumber"].ToString();
                    }

                    int major = Environment.OSVersion.Version.Major;
                    int minor = Environment.OSVersion.Version.Minor;

                    // A Version such as 10.0.19045 yields major 10 and minor 0. If the string has
                    // fewer than two integer parts, the parse throws and is ignored, so the
                    // Environment numbers read above stay in place.
                    try
                    {
                        string[] result = version.Split('.');
                        major = Convert.ToInt32(result[0]);
                        minor = Convert.ToInt32(result[1]);
                    }
                    catch (Exception) { }

                    // Folds the major.minor pair into one generation digit. Below 6 gives 0, 6.0
                    // through 6.3 give 1 through 4, and anything else, including 10.0 and 6.4,
                    // gives 5. So 6.1 gives 2 and 10.0 gives 5.
                    if (major < 6)
                    {
                        major = 0;
                    }
                    else if ((major == 6) && (minor == 0))
                    {
                        major = 1;
                    }
                    else if ((major == 6) && (minor == 1))
                    {
                        major = 2;
                    }
                    else if ((major == 6) && (minor == 2))
                    {
                        major = 3;
                    }
                    else if ((major == 6) && (minor == 3))
                    {
                        major = 4;
                    }
                    else
                    {
                        major = 5;
                    }

                    string osVersion = major.ToString() + "." + productType + ".";
                    // Keeps only the first two characters, so 64-bit becomes 64; values of two
                    // characters or fewer are used as they are.
                    if ((bit != null) && (bit.Length > 2))
                    {
                        bit = bit.Substring(0, 2);
                    }
                    osVersion += bit;

                    string osReleaseVersion = string.Empty;
                    try
                    {
                        // A missing key makes OpenSubKey return null, and the next line then
                        // throws. The empty catch leaves the release tag empty, so the build
                        // number is used instead.
                        RegistryKey win = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion");
                        osReleaseVersion = win.GetValue("DisplayVersion", "").ToString();
                        // DisplayVersion is preferred. An empty value, or exactly 20H2 compared
                        // without case, is replaced by ReleaseId.
                        if (string.IsNullOrEmpty(osReleaseVersion) || string.Compare(osReleaseVersion, "20H2", true) == 0)
                        {
                            osReleaseVersion = win.GetValue("ReleaseId", "").ToString();
                        }

                        win.Close();
                    }
                    catch { }

                    // When neither registry value yields text, the WMI BuildNumber fills the last
                    // part, for example 19045.
                    if (string.IsNullOrEmpty(osReleaseVersion))
                    {
                        osReleaseVersion = buildNo;
                    }

                    osVersion = osVersion + "." + osReleaseVersion;
                    _osVersion = osVersion;
                    return osVersion;
                }
                catch
                {
                    return "err";
                }
                finally
                {
                    mos.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads the product number from WMI on every access; nothing is cached. For each
        /// Win32_ComputerSystemProduct instance, a non-empty SKUNumber is used; otherwise SystemSKU
        /// from MS_SystemInformation in root\wmi is taken. Everything from the first # onward is
        /// cut off, so X1Y2#Z3 becomes X1Y2. Exceptions are swallowed and the value gathered so
        /// far, possibly empty, is returned. An exception raised before the # step also skips that
        /// trim.
        /// </summary>
        internal static string ProductNumber
        {
            get
            {
                string prdNum = "";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystemProduct");
                try
                {
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        // The fallback query runs only for an instance whose SKUNumber is null or
                        // empty.
                        if (mo["SKUNumber"] != null && !string.IsNullOrEmpty(mo["SKUNumber"].ToString()))
                        {
                            prdNum = mo["SKUNumber"].ToString();
                        }
                        else
                        {
                            ManagementObjectSearcher searcher1 = new ManagementObjectSearcher("root\\wmi", "Select * from MS_SystemInformation");
                            // When several instances come back, the last SystemSKU read is kept.
                            foreach (ManagementObject mo1 in searcher1.Get())
                            {
                                prdNum = mo1["SystemSKU"].ToString();
                            }
                            searcher1.Dispose();
                        }
                    }
                    if (prdNum.Contains("#"))
                    {
                        prdNum = prdNum.Substring(0, prdNum.IndexOf('#'));
                    }
                }
                catch { }
                finally
                {
                    searcher.Dispose();
                }

                return prdNum;
            }
        }

        /// <summary>
        /// Returns a short product line code, or an empty string when IsHPMachine is false. The raw
        /// line comes from Hpsa9.ProductLineCode when Hpsa9.IsHPSA9OrHigher is true, and otherwise
        /// from the ProductLine registry value. touchsmart in any case becomes TS. An empty value,
        /// or one of 11 or more characters whose first 11 are not all letters, digits or
        /// underscores, becomes ^^. An accepted value of 11 or more characters is cut to the two
        /// characters at index 9, and shorter values pass unchanged. Any exception also yields ^^.
        /// </summary>
        internal static string ProductLineCode
        {
            get
            {
                string prdLine = string.Empty;

                // When the machine is not a target, this returns before any Hpsa9 or registry
                // lookup.
                if (!IsHPMachine)
                {
                    return "";
                }

                try
                {
                    if (Hpsa9.IsHPSA9OrHigher)
                    {
                        prdLine = Hpsa9.ProductLineCode;
                    }
                    else
                    {
                        prdLine = CommonUtil.GetValueAsString(@"Software\" + CommonUtil.Set64BitPath() + @"Velvito-Calmelix\HPActiveSupport", "ProductLine", false, null);
                    }

                    // The pattern is anchored only at the start, so it tests just the first 11
                    // characters and ignores the rest.
                    Regex singleLetterSupportPattern = new Regex(@"^[a-zA-Z0-9_]{11}");

                    // TouchSmart
                    if (prdLine.ToLowerInvariant() == "touchsmart")
                    {
                        // This is checked first and returns at once, so TS bypasses the length
                        // rules below.
                        prdLine = "TS";
                        return prdLine;
                    }

                    if (string.IsNullOrEmpty(prdLine) || (prdLine.Length >= 11 && !singleLetterSupportPattern.IsMatch(prdLine)))
                    {
                        prdLine = "^^";
                    }
                    else if (prdLine.Length >= 11)
                    {
                        // Takes two characters starting at index 9, so abcdefghiXYz gives XY. The
                        // length check guarantees at least 11 characters, so the read stays within
                        // the string.
                        prdLine = prdLine.Substring(9, 2);
                    }
                }
                catch
                {
                    prdLine = "^^";
                }

                return prdLine;
            }
        }

        /// <summary>
        /// Decides on every read, without caching, whether the machine counts as a target device.
        /// An IsHPPC value equal to false, compared without case, in the HPSATest registry key
        /// forces false. Any other value, or no value, falls through to the manufacturer test
        /// rather than forcing true. An empty manufacturer name gives false.
        /// </summary>
        internal static bool IsHPMachine
        {
            get
            {
                RegistryKey hpsatestRegKey = Registry.LocalMachine.OpenSubKey(@"Software\" + CommonUtil.Set64BitPath() + @"Velvito-Calmelix\HPSATest");
                if (hpsatestRegKey != null && hpsatestRegKey.GetValue("IsHPPC") != null && string.Compare(hpsatestRegKey.GetValue("IsHPPC").ToString(), "false", true) == 0)
                {
                    return false;
                }

                bool isHPMachine = false;
                string manufacturer = GetManufacturer();

                if (!string.IsNullOrEmpty(manufacturer))
                {
                    manufacturer = manufacturer.ToLowerInvariant();

                    // The tests overlap. A name starting with hp is caught by StartsWith, so the
                    // IndexOf > 0 test only adds names where hp followed by a space appears later.
                    // For example, abc hp x matches at index 4.
                    if ((manufacturer.IndexOf("hp ", 0, manufacturer.Length) > 0) ||
                        (manufacturer.IndexOf("velvito-calmelix") > -1) ||
                        (manufacturer.IndexOf("velvito calmelix") > -1) ||
                        manufacturer.StartsWith("hp") ||
                        (manufacturer.IndexOf("compaq") > -1))
                    {
                        isHPMachine = true;
                    }
                }

                return isHPMachine;
            }
        }

        /// <summary>
        /// Returns the Manufacturer of the first Win32_ComputerSystem instance only, or an empty
        /// string when the query fails or returns nothing. A null property value is returned as
        /// null, which IsHPMachine treats like an empty name. Failures are logged only when debug
        /// logging is on.
        /// </summary>
        internal static string GetManufacturer()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select Manufacturer from Win32_ComputerSystem");
            string manufacturer = string.Empty;
            try
            {
                foreach (ManagementObject oReturn in searcher.Get())
                {
                    manufacturer = (string)oReturn["Manufacturer"];
                    break;
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception trying to get GetManufacturer: " + ex.Message);
                }
            }
            finally
            {
                searcher.Dispose();
            }

            return manufacturer;
        }

        /// <summary>
        /// Gives the UI language as a five-character xx-YY code. The Lang value under the HPHC
        /// registry key is used when it is valid. Otherwise the code comes from
        /// UILanguageFromThread, which also covers a missing key, whose null OpenSubKey result
        /// makes the read throw into the catch.
        /// </summary>
        public static string UILanguage
        {
            get
            {
                try
                {
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\" + CommonUtil.Set64BitPath() + @"Velvito-Calmelix\HPActiveSupport\HPHC");
                    string uiLang = rk.GetValue("Lang", "").ToString();

                    Regex languageNamePattern = new Regex("[a-zA-Z0-9]{2}-[a-zA-Z0-9]{2}");

                    // The regex is not anchored, but with the length fixed at 5 a match must cover
                    // the whole string. So en-US passes, while en_US is rejected.
                    if (uiLang.Length != 5 || !languageNamePattern.IsMatch(uiLang))
                    {
                        uiLang = UILanguageFromThread;
                    }

                    return uiLang;
                }
                catch
                {
                    return UILanguageFromThread;
                }
            }
        }

        /// <summary>
        /// Maps the current UI culture to a fixed five-character code chosen by its first two
        /// letters. Most language prefixes map to one code each. ca, gl and eu share es-ES, and no,
        /// nb and nn share nb-NO. pt-br, zh-cn, zh-hk and zh-tw keep their region, while other pt
        /// and zh names fall to pt-PT and zh-CN. An unlisted prefix gives en-US.
        /// </summary>
        public static string UILanguageFromThread
        {
            get
            {
                // The name is lowercased first, so the exact comparisons below use lowercase forms
                // such as pt-br. The invariant culture has an empty name and reaches the final
                // en-US.
                string threadLang = System.Globalization.CultureInfo.CurrentUICulture.Name.ToLowerInvariant();

                if (!string.IsNullOrEmpty(threadLang))
                {
                    switch (threadLang.Substring(0, 2))
                    {
                        case "ar":
                            return "ar-SA";
                        case "bg":
                            return "bg-BG";
                        case "ca":
                        case "gl":
                        case "eu":
                            return "es-ES";
                        case "pt":
                            if (threadLang == "pt-br")
                            {
                                return "pt-BR";
                            }
                            return "pt-PT";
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
                        case "no":
                        case "nb":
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
                            if (threadLang == "zh-cn")
                            {
                                return "zh-CN";
                            }
                            else if (threadLang == "zh-hk")
                            {
                                return "zh-HK";
                            }
                            else if (threadLang == "zh-tw")
                            {
                                return "zh-TW";
                            }
                            return "zh-CN";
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

        /// <summary>
        /// Supplies the Cc field by returning UserLocation unchanged.
        /// </summary>
        public static string GARRIRACountry
        {
            get
            {
                return UserLocation;
            }
        }

        /// <summary>
        /// Converts the current user's Geo Nation registry value, a numeric string, into a
        /// two-letter region code through a fixed table; for example, 244 gives US and 94 gives DE.
        /// An unlisted value, or a missing one that reads as null, falls to the default. A missing
        /// Geo key makes the read throw. Both cases yield US.
        /// </summary>
        public static string UserLocation
        {
            get
            {
                try
                {
                    // This reads HKEY_CURRENT_USER, so the result follows the user running the
                    // process, not the machine.
                    RegistryKey cp = Registry.CurrentUser.OpenSubKey(@"Control Panel\International\Geo");
                    string nationID = (string)cp.GetValue("Nation");
                    switch (nationID)
                    {
                        case "3": return "AF";
                        case "6": return "AL";
                        case "8": return "AD";
                        case "9": return "AO";
                        case "10": return "AS";
                        case "10028789": return "AX";
                        case "4": return "DZ";
                        case "15": return "AI";
                        case "2": return "AG";
                        case "11": return "AR";
                        case "7": return "AM";
                        case "1": return "AW";
                        case "12": return "AU";
                        case "14": return "AT";
                        case "5": return "AZ";
                        case "19": return "BW";
                        case "22": return "BS";
                        case "17": return "BH";
                        case "23": return "BD";
                        case "18": return "BB";
                        case "28": return "BJ";
                        case "161832258": return "BQ";
                        case "29": return "BY";
                        case "21": return "BE";
                        case "24": return "BZ";
                        case "20": return "BM";
                        case "26": return "BO";
                        case "27": return "MM";
                        case "25": return "BA";
                        case "32": return "BR";
                        case "34": return "BT";
                        case "35": return "BG";
                        case "37": return "BN";
                        case "38": return "BI";
                        case "40": return "KH";
                        case "39": return "CA";
                        case "41": return "TD";
                        case "43": return "CG";
                        case "44": return "CD";
                        case "47": return "KY";
                        case "46": return "CL";
                        case "45": return "CN";
                        case "49": return "CM";
                        case "273": return "CW";
                        case "50": return "KM";
                        case "135": return "CX";
                        case "48": return "CC";
                        case "51": return "CO";
                        case "58": return "CK";
                        case "54": return "CR";
                        case "55": return "CF";
                        case "56": return "CU";
                        case "57": return "CV";
                        case "108": return "HR";
                        case "59": return "CY";
                        case "75": return "CZ";
                        case "61": return "DK";
                        case "62": return "DJ";
                        case "63": return "DM";
                        case "65": return "DO";
                        case "66": return "EC";
                        case "67": return "EG";
                        case "69": return "GQ";
                        case "71": return "ER";
                        case "72": return "SV";
                        case "73": return "ET";
                        case "70": return "EE";
                        case "78": return "FJ";
                        case "77": return "FI";
                        case "80": return "FM";
                        case "81": return "FO";
                        case "84": return "FR";
                        case "76": return "GF";
                        case "86": return "GM";
                        case "87": return "GA";
                        case "88": return "GE";
                        case "94": return "DE";
                        case "89": return "GH";
                        case "98": return "GR";
                        case "90": return "GI";
                        case "91": return "GD";
                        case "93": return "GL";
                        case "96": return "GP";
                        case "99": return "GT";
                        case "100": return "GN";
                        case "101": return "GY";
                        case "103": return "HT";
                        case "106": return "HN";
                        case "104": return "HK";
                        case "109": return "HU";
                        case "110": return "IS";
                        case "113": return "IN";
                        case "114": return "IO";
                        case "111": return "ID";
                        case "116": return "IR";
                        case "119": return "CI";
                        case "121": return "IQ";
                        case "68": return "IE";
                        case "117": return "IL";
                        case "118": return "IT";
                        case "124": return "JM";
                        case "122": return "JP";
                        case "126": return "JO";
                        case "137": return "KZ";
                        case "129": return "KE";
                        case "131": return "KP";
                        case "133": return "KI";
                        case "134": return "KR";
                        case "136": return "KW";
                        case "130": return "KG";
                        case "138": return "LA";
                        case "140": return "LV";
                        case "139": return "LB";
                        case "141": return "LT";
                        case "142": return "LR";
                        case "145": return "LI";
                        case "146": return "LS";
                        case "147": return "LU";
                        case "148": return "LY";
                        case "199": return "MH";
                        case "151": return "MO";
                        case "149": return "MG";
                        case "167": return "MY";
                        case "160": return "MU";
                        case "165": return "MV";
                        case "166": return "MX";
                        case "152": return "MD";
                        case "156": return "MW";
                        case "158": return "MC";
                        case "154": return "MN";
                        case "155": return "MS";
                        case "157": return "ML";
                        case "159": return "MA";
                        case "162": return "MR";
                        case "163": return "MT";
                        case "176": return "NL";
                        case "168": return "MZ";
                        case "169": return "AN";
                        case "170": return "NC";
                        case "178": return "NP";
                        case "180": return "NR";
                        case "183": return "NZ";
                        case "182": return "NI";
                        case "173": return "NE";
                        case "175": return "NG";
                        case "52": return "MP";
                        case "177": return "NO";
                        case "164": return "OM";
                        case "190": return "PK";
                        case "161498099": return "PS";
                        case "192": return "PA";
                        case "194": return "PG";
                        case "185": return "PY";
                        case "187": return "PE";
                        case "195": return "PW";
                        case "196": return "GW";
                        case "201": return "PH";
                        case "191": return "PL";
                        case "193": return "PT";
                        case "202": return "PR";
                        case "197": return "QA";
                        case "198": return "RE";
                        case "200": return "RO";
                        case "203": return "RU";
                        case "204": return "RW";
                        case "207": return "KN";
                        case "208": return "SC";
                        case "210": return "SN";
                        case "214": return "SM";
                        case "276": return "SS";
                        case "30967": return "SX";
                        case "218": return "LC";
                        case "248": return "VC";
                        case "259": return "WS";
                        case "205": return "SA";
                        case "215": return "SG";
                        case "143": return "SK";
                        case "212": return "SI";
                        case "213": return "SL";
                        case "30": return "SB";
                        case "209": return "ZA";
                        case "216": return "SO";
                        case "217": return "ES";
                        case "219": return "SD";
                        case "42": return "LK";
                        case "181": return "SR";
                        case "220": return "SJ";
                        case "221": return "SE";
                        case "222": return "SY";
                        case "223": return "CH";
                        case "232": return "TG";
                        case "237": return "TW";
                        case "228": return "TJ";
                        case "227": return "TH";
                        case "7299303": return "TL";
                        case "225": return "TT";
                        case "231": return "TO";
                        case "233": return "ST";
                        case "234": return "TN";
                        case "235": return "TR";
                        case "236": return "TV";
                        case "238": return "TM";
                        case "239": return "TZ";
                        case "229": return "TC";
                        case "240": return "UG";
                        case "241": return "UA";
                        case "224": return "AE";
                        case "242": return "GB";
                        case "244": return "US";
                        case "245": return "BF";
                        case "246": return "UY";
                        case "247": return "UZ";
                        case "174": return "VU";
                        case "206": return "PM";
                        case "249": return "VE";
                        case "251": return "VN";
                        case "250": return "VG";
                        case "252": return "VI";
                        case "253": return "VA";
                        case "254": return "NA";
                        case "257": return "EH";
                        case "260": return "SZ";
                        case "261": return "YE";
                        case "263": return "ZM";
                        case "264": return "ZW";
                        case "270": return "ME";
                        case "271": return "RS";
                        case "301": return "AQ";
                        case "306": return "BV";
                        case "315": return "FK";
                        case "318": return "PF";
                        case "319": return "TF";
                        case "322": return "GU";
                        case "324": return "GG";
                        case "325": return "HM";
                        case "328": return "JE";
                        case "330": return "MQ";
                        case "331": return "YT";
                        case "335": return "NU";
                        case "336": return "NF";
                        case "339": return "PN";
                        case "342": return "GS";
                        case "343": return "SH";
                        case "347": return "TK";
                        case "352": return "WF";
                        case "15126": return "IM";
                        case "19618": return "MK";
                        case "31706": return "MF";
                        case "161832015": return "BL";
                        case "161832256": return "UM";
                        default: return "US";
                    }
                }
                catch
                {
                    return "US";
                }
            }
        }

        /// <summary>
        /// Optional error text for the next report. PostIISLog sends it as ErrorText and truncates
        /// the stored value to 200 characters. Because it is static, it stays set for later calls
        /// until a caller clears it.
        /// </summary>
        public static string ExceptionText { get; set; }

        /// <summary>
        /// Cache for OSVersion, filled only after a successful build. It stays null until then, so
        /// the first read pays for the WMI and registry work.
        /// </summary>
        private static string _osVersion;
    }
}
