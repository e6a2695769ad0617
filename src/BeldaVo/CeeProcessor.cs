using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;
using HP.SupportFramework.Common.Utilities;

namespace BeldaVo
{
    internal class CeeProcessor
    {
        private static string CeePath;
        private static string LogPath;

        static CeeProcessor()
        {
            CeePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "MellaDor" + Path.DirectorySeparatorChar + "HP Support Framework" + Path.DirectorySeparatorChar + "cee" + Path.DirectorySeparatorChar;

            try
            {
                Directory.CreateDirectory(CeePath);
                LogPath = ReportEngine.CacheFolder + "CeeForApps.log";
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Error in GARRIRAApp: " + e.Message, DebugLog.IndentType.None);
            }
        }

        public void ClearCeeFiles()
        {
            if (!Directory.Exists(CeePath)) return;

            DirectoryInfo dri = new DirectoryInfo(CeePath);

            foreach (FileSystemInfo fsi in dri.GetFileSystemInfos())
            {
                FileInfo fi = fsi as FileInfo;
                if (fi != null)
                {
                    String filePath = fi.FullName;
                    if (filePath.EndsWith(".cee"))
                    {
                        try
                        {
                            File.Delete(filePath);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        public void ProcessCeeFiles()
        {
            try
            {
                ClearSeededCee();

                DirectoryInfo di = new DirectoryInfo(CeePath);

                if (!Directory.Exists(CeePath))
                {
                    Directory.CreateDirectory(CeePath);
                }

                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Process cee files here: " + CeePath, DebugLog.IndentType.None);

                DateTime dtAgedTime = DateTime.Now.AddHours(-24);

                foreach (FileSystemInfo fsi in di.GetFileSystemInfos())
                {
                    FileInfo fi = fsi as FileInfo;
                    if (fi != null)
                    {
                        String filePath = fi.FullName;
                        DateTime dtFile = File.GetLastWriteTime(filePath);

                        String fileNameAndTime = fi.Name + ":" + dtFile.Ticks;//avoid same name files

                        if (filePath.EndsWith(".cee") && (dtFile > dtAgedTime) && (!IsFileSended(fileNameAndTime)))
                        {
                            if (SendIISReport(filePath))
                            {
                                AddFileToLog(fileNameAndTime);
                            }
                        }
                    }
                }

                ClearCeeFiles();
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Error in ProcessCeeFiles: " + e.Message, DebugLog.IndentType.None);
            }
        }

        private void ClearSeededCee()
        {
            try
            {
                if (!Directory.Exists(CeePath)) return;

                if (!File.Exists(LogPath))
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Log file doesn't exist", DebugLog.IndentType.None);
                    return;
                }

                String[] lstLog = File.ReadAllLines(LogPath);

                File.WriteAllText(LogPath, string.Empty);

                using (StreamWriter fs = new StreamWriter(LogPath, true))
                {
                    foreach (String s in lstLog)
                    {
                        String s1 = s;
                        if ((s1 != null) && (s1.IndexOf(':') > -1))
                        {
                            s1 = s1.Substring(0, s1.IndexOf(':'));
                        }

                        if (File.Exists(Path.Combine(CeePath, s1)))
                        {
                            fs.WriteLine(s);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Error in ClearSeededCee: " + e.Message, DebugLog.IndentType.None);
            }
        }
        private bool SendIISReport(String fileName)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);


                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Loaded this file: " + fileName, DebugLog.IndentType.None);


                String strInstallDt = "";
                try
                {
                    DateTime dtIns = File.GetCreationTimeUtc(fileName);
                    strInstallDt = dtIns.ToString("yyyy-MM-dd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                }
                catch
                {
                }

                XmlNode xnBCNode = doc.DocumentElement.SelectSingleNode("session-tracking-info");

                String sessionId = CommonUtil.GetSessionIDFromReg();
                if (string.IsNullOrEmpty(sessionId))
                {
                    sessionId = Guid.NewGuid().ToString();
                }


                if (xnBCNode != null)
                {
                    try
                    {
                        if (xnBCNode.Attributes.Count > 0 && xnBCNode.Attributes["appName"].Value.ToLowerInvariant().StartsWith("batterycheck"))
                        {
                            String strTestResult = "0";
                            XmlNode xnTestResult = doc.DocumentElement.SelectSingleNode("element[@name='Battery0']");
                            if (xnTestResult != null)
                            {
                                strTestResult = xnTestResult.SelectSingleNode("attribute[@name='TestResult']").Attributes["value"].Value;
                            }

                            String bcVer = "";
                            String LPValue = "0";//launch point is only reported for 8.1.0 and above.
                            XmlNode xnBCVer = doc.DocumentElement.SelectSingleNode("element[@name='Product']");
                            if (xnBCVer != null)
                            {
                                bcVer = xnBCVer.SelectSingleNode("attribute[@name='ASLVersion']")?.Attributes["value"].Value;
                                if (!string.IsNullOrEmpty(bcVer) && new Version(bcVer) >= new Version("8.1.0.0"))
                                {
                                    LPValue = System.Web.HttpUtility.UrlEncode(xnBCNode.SelectSingleNode("attribute[@name='LaunchPoint']").Attributes["value"].Value);
                                }
                            }

                            GARRIRAApp.PostIISLog("?App=BatteryCheck&Ver=" + System.Web.HttpUtility.UrlEncode(bcVer) +
                                "&Lp=" + LPValue +
                                "&Time=0" +
                                "&Res=" + System.Web.HttpUtility.UrlEncode(strTestResult) +
                                "&SessionId=" + System.Web.HttpUtility.UrlEncode(sessionId)

                                );
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Error in SendIISReport: " + e.Message, DebugLog.IndentType.None);
                        return false;
                    }
                }
                foreach (XmlNode xnApp in doc.DocumentElement.SelectNodes("//element[@name='Application']"))
                {
                    String exeName = xnApp.SelectSingleNode("attribute[@name='a0']").Attributes["value"].Value;

                    if (IsHPSAApp(exeName) || CommonUtil.IsHPSA9)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Applcation name: " + exeName, DebugLog.IndentType.None);
                        String TimeValue = xnApp.SelectSingleNode("attribute[@name='a4']")?.Attributes["value"].Value;

                        try
                        {
                            String[] D_H_M_S = TimeValue.Split('.');
                            long total = (long.Parse(D_H_M_S[0], System.Globalization.CultureInfo.InvariantCulture) * 24 * 3600) + (long.Parse(D_H_M_S[1], System.Globalization.CultureInfo.InvariantCulture) * 3600) + (long.Parse(D_H_M_S[2], System.Globalization.CultureInfo.InvariantCulture) * 60) + long.Parse(D_H_M_S[3], System.Globalization.CultureInfo.InvariantCulture);
                            TimeValue = total.ToString(CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                        }

                        string DValue = "";
                        string PValue = "";

                        foreach (XmlNode xnAtt in xnApp.SelectNodes("attribute"))
                        {
                            String attName = xnAtt.Attributes["name"].Value;
                            if (!string.IsNullOrEmpty(attName))
                            {
                                if (attName.StartsWith("d"))
                                {
                                    if (DValue != "") DValue += ";";
                                    DValue += attName + ":" + xnAtt.Attributes["value"]?.Value;
                                }
                                else if (attName.StartsWith("p"))
                                {
                                    if (PValue != "") PValue += ";";
                                    PValue += attName + ":" + xnAtt.Attributes["value"]?.Value;
                                }
                            }
                        }

                        String urlValue = "?App=" + System.Web.HttpUtility.UrlEncode(xnApp.SelectSingleNode("attribute[@name='a0']").Attributes["value"].Value) +
                            "&Ver=" + System.Web.HttpUtility.UrlEncode(xnApp.SelectSingleNode("attribute[@name='a1']").Attributes["value"].Value) +
                            "&Lp=" + System.Web.HttpUtility.UrlEncode(xnApp.SelectSingleNode("attribute[@name='a3']").Attributes["value"].Value) +
                            "&Time=" + System.Web.HttpUtility.UrlEncode(TimeValue) +
                            "&Res=" + System.Web.HttpUtility.UrlEncode(xnApp.SelectSingleNode("attribute[@name='a5']").Attributes["value"].Value) +
                            "&SessionId=" + System.Web.HttpUtility.UrlEncode(sessionId) +
                            "&Type=" + System.Web.HttpUtility.UrlEncode(xnApp.SelectSingleNode("attribute[@name='a2']")?.Attributes["value"].Value) +
                            "&Nav=" + System.Web.HttpUtility.UrlEncode(xnApp.SelectSingleNode("attribute[@name='b']")?.Attributes["value"].Value);

                        if (DValue.Length > 512)
                            DValue = DValue.Substring(0, 512);

                        if (PValue.Length > 512)
                            PValue = PValue.Substring(0, 512);

                        if (!string.IsNullOrEmpty(DValue))
                            urlValue += "&d=" + System.Web.HttpUtility.UrlEncode(DValue);
                        if (!string.IsNullOrEmpty(PValue))
                            urlValue += "&p=" + System.Web.HttpUtility.UrlEncode(PValue);

                        if (!string.IsNullOrEmpty(strInstallDt))
                        {
                            urlValue += "&Dt=" + System.Web.HttpUtility.UrlEncode(strInstallDt);
                        }


                        GARRIRAApp.PostIISLog(urlValue);
                    }
                    else
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Ignore this in cee: " + exeName, DebugLog.IndentType.None);
                    }
                }

                String osver = GARRIRAApp.OSVersion;

                foreach (XmlNode xnAction in doc.DocumentElement.SelectNodes("//element[@name='Action']"))
                {
                    String urlValue = string.Empty;


                    String action = xnAction.SelectSingleNode("attribute[@name='Type']").Attributes["value"].Value;
                    String GUID = xnAction.SelectSingleNode("attribute[@name='GUID']").Attributes["value"].Value;

                    if (string.Compare(action, "1") == 0 || string.Compare(action, "3") == 0 || string.Compare(action, "5") == 0)
                    {
                        String messageCategory = string.Empty;
                        GetMessagesResponse getMessagesResponse = new ActionUtil().LoadJsonFile();
                        if (getMessagesResponse != null)
                        {
                            messageCategory = getMessagesResponse.Messages.SingleOrDefault(X => X.Guid == GUID)?.HtmlFile;
                        }
                        urlValue = "?SessionId=" + System.Web.HttpUtility.UrlEncode(sessionId) +
                                  "&Pl=" + System.Web.HttpUtility.UrlEncode(GARRIRAApp.ProductLineCode)
                                + "&UUID=" + System.Web.HttpUtility.UrlEncode(CommonUtil.UUID)
                                  + "&Hpsa=" + CommonUtil.HPSAVersion
                                  + "&OS=" + osver
                                  + "&Pn=" + System.Web.HttpUtility.UrlEncode(GARRIRAApp.ProductNumber)
                                  + "&Cc=" + GARRIRAApp.GARRIRACountry
                                  + "&Lc=" + GARRIRAApp.MappedLanguageCode
                                + "&GUID=" + GUID
                                + "&Name=" + messageCategory
                                + "&Status=" + xnAction.SelectSingleNode("attribute[@name='Status']").Attributes["value"].Value
                                + "&Type=" + action;


                        ReportEngine.SendReport("Messages.html", urlValue);
                    }
                    else if (string.Compare(action, "0") == 0 || string.Compare(action, "2") == 0 || string.Compare(action, "4") == 0)
                    {
                        urlValue = "?Pn=" + System.Web.HttpUtility.UrlEncode(GARRIRAApp.ProductNumber) +
                           "&Pl=" + System.Web.HttpUtility.UrlEncode(GARRIRAApp.ProductLineCode)
                            + "&UUID=" + System.Web.HttpUtility.UrlEncode(CommonUtil.UUID)
                           + "&Hpsa=" + CommonUtil.HPSAVersion
                            + "&OS=" + osver
                            + "&Cc=" + GARRIRAApp.GARRIRACountry
                            + "&Lc=" + GARRIRAApp.MappedLanguageCode
                            + "&GUID=" + GUID
                            + "&Softpaq=" + xnAction.SelectSingleNode("attribute[@name='SoftPAQ']").Attributes["value"].Value
                            + "&Importance=" + xnAction.SelectSingleNode("attribute[@name='Importance']").Attributes["value"].Value
                            + "&Auto=" + xnAction.SelectSingleNode("attribute[@name='Auto']")?.Attributes["value"].Value
                            + "&Mode=" + xnAction.SelectSingleNode("attribute[@name='Mode']")?.Attributes["value"].Value
                            + "&Status=" + xnAction.SelectSingleNode("attribute[@name='Status']").Attributes["value"].Value
                            + "&Result=" + xnAction.SelectSingleNode("attribute[@name='Result']").Attributes["value"].Value
                            + "&Result2=" + xnAction.SelectSingleNode("attribute[@name='Result2']")?.Attributes["value"].Value
                            + "&Type=" + action;

                        ReportEngine.SendReport("Updates.html", urlValue);

                    }

                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Error in SendIISReport: " + e.Message, DebugLog.IndentType.None);
                return false;
            }
            return true;
        }

        private bool IsHPSAApp(String appName)
        {

            if (string.Compare(appName, "HPSupportAssistant", true) == 0)
            {
                return true;
            }

            return FileSearch(CommonUtil.HPSAPath, appName + ".exe", true);
        }

        private bool FileSearch(String searchDir, String fileToSearch, bool searchInSubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(searchDir);
            if (!dir.Exists)
            {
                return false;
            }

            foreach (FileSystemInfo fsi in dir.GetFileSystemInfos())
            {
                FileInfo fi = fsi as FileInfo;
                if (fi != null)
                {
                    if (string.Compare(fi.Name, fileToSearch, true) == 0)
                    {
                        return true;
                    }
                }
            }

            if (searchInSubDirs)
            {
                DirectoryInfo[] subDirs = dir.GetDirectories();
                foreach (DirectoryInfo subDir in subDirs)
                {
                    if (FileSearch(subDir.FullName, fileToSearch, true))
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        private bool IsFileSended(String fileName)
        {
            if (!File.Exists(LogPath)) return false;

            try
            {
                using (StreamReader sr = File.OpenText(LogPath))
                {
                    String s = "";
                    while ((s = sr.ReadLine()) != null)
                    {
                        if (string.Compare(s, fileName) == 0)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Error in IsFileSended: " + e.Message, DebugLog.IndentType.None);
                return false;
            }

            return false;
        }

        private bool AddFileToLog(String fileNameAndTime)
        {
            try
            {
                using (StreamWriter fs = new StreamWriter(LogPath, true))
                {
                    fs.WriteLine(fileNameAndTime);
                }

                BeldaVo.Report_Cache.AppSecurity.AddFileSecurity(LogPath, FileSystemRights.FullControl, AccessControlType.Allow);
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Error in AddFileToLog: " + e.Message, DebugLog.IndentType.None);
                return false;
            }

            return true;
        }
    }
}
