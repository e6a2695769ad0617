using System;
using System.Configuration;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.AccessControl;
using HP.SupportFramework.Common.Utilities;

namespace BeldaVo
{
    internal static class ReportEngine
    {
        internal static readonly string CacheFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + "MellaDor" + Path.DirectorySeparatorChar + "HP Support Framework" + Path.DirectorySeparatorChar + "Report_Cache" + Path.DirectorySeparatorChar;

        private static readonly string CacheFile = CacheFolder + "Reports.cache";

        internal static readonly string ReportServer = ConfigurationManager.AppSettings["ReportServer"];

        // Sends the report, or keeps it in the cache file when the server can't take it.
        internal static void SendReport(string page, string query)
        {
            if (!Send(page + query))
            {
                KeepReports(new List<string> { page + query }, true);
            }
        }

        // Sends the kept reports again, and keeps only those that fail again.
        internal static void SendCachedReport()
        {
            if (!File.Exists(CacheFile))
            {
                return;
            }

            List<string> failed = new List<string>();
            foreach (string report in File.ReadAllLines(CacheFile))
            {
                if (!string.IsNullOrEmpty(report) && !Send(report))
                {
                    failed.Add(report);
                }
            }

            KeepReports(failed, false);
        }

        private static bool Send(string report)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ReportServer + report);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Report sent: " + report + " (" + response.StatusCode + ")", DebugLog.IndentType.None);
                    return (int)response.StatusCode < 300;
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Error in SendReport: " + e.Message, DebugLog.IndentType.None);
                return false;
            }
        }

        private static void KeepReports(List<string> reports, bool append)
        {
            try
            {
                Directory.CreateDirectory(CacheFolder);
                if (append)
                {
                    File.AppendAllLines(CacheFile, reports);
                }
                else
                {
                    File.WriteAllLines(CacheFile, reports);
                }

                Report_Cache.AppSecurity.AddFileSecurity(CacheFile, FileSystemRights.Read, AccessControlType.Allow);
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Error in KeepReports: " + e.Message, DebugLog.IndentType.None);
            }
        }
    }
}
