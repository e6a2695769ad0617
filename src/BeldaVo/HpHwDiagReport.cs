using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Linq;
using HP.SupportFramework.Common.Utilities;
using System.Security.AccessControl;
using BeldaVo.Report_Cache;
using System.Web;
using Microsoft.Win32;


namespace BeldaVo
{
    static class HpHwDiagReport
    {
        internal static void SendHpHwDiagReport()
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Enter into SendHpHwDiagReport");
                }
                string eventLogName = "HP Diagnostics";
                // Default window start is 24 hours back, in UTC, because the event query compares
                // against UTC SystemTime.
                DateTime startTime = DateTime.Now;
                startTime = startTime.AddHours(-24);
                startTime = startTime.ToUniversalTime();

                //gwt last query time
                try
                {
                    DateTime currentTime = DateTime.Now;
                    currentTime = currentTime.ToUniversalTime();

                    string currentTimeStr = currentTime.Ticks.ToString();
                    string logFile = ReportEngine.CacheFolder + "HPDiagnostics.log";
                    if (File.Exists(logFile))
                    {
                        string logIndex = File.ReadAllText(logFile);
                        if (!string.IsNullOrEmpty(logIndex))
                        {
                            // The marker holds UTC ticks from an earlier call. A non-numeric value
                            // throws into the empty catch below, which also skips rewriting the
                            // marker.
                            DateTime lastTime = new DateTime(long.Parse(logIndex), DateTimeKind.Utc);                            
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Last query time: " + lastTime.ToLongTimeString());
                            }
                            // Only a marker later than the 24-hour bound moves the start. A run
                            // two hours ago gives a start of two hours ago plus 10 seconds, while
                            // an older marker keeps the full 24-hour window.
                            if (lastTime > startTime)
                            {
                                startTime = lastTime.AddSeconds(10);
                            }
                        }
                    }
                    else
                    {
                        if (!Directory.Exists(ReportEngine.CacheFolder))
                        {
                            Directory.CreateDirectory(ReportEngine.CacheFolder);
                        }
                    }
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Current query time: " + startTime.ToLongTimeString());
                    }
                    // The marker is written before the query runs, so the next call starts after
                    // this moment even if sending fails below.
                    File.WriteAllText(logFile, currentTimeStr);
                    AppSecurity.AddFileSecurity(logFile, FileSystemRights.FullControl, AccessControlType.Allow);
                }
                catch
                {
                }

                //build time string to query event
                string startTimeString = $"{startTime.Year}-{startTime.Month.ToString("D2")}-{startTime.Day.ToString("D2")}T{startTime.Hour.ToString("D2")}:{startTime.Minute.ToString("D2")}:{startTime.Second.ToString("D2")}.000000000Z";
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Current query time string: " + startTimeString);
                }

                //query "HP Diagnostics" event log, format "CEEment" 134
                IEnumerable<EventRecord> eventLogs = ProductConfig.EventRecords.GetEventRecords(eventLogName, "*[System/Provider/@Name=\"CEEment\"] and *[System/EventID=\"134\"] and *[System/TimeCreated/@SystemTime >='" + startTimeString + "']");
                // An empty result is only logged; the loop below then sends nothing.
                if (eventLogs == null || eventLogs.Count() == 0)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("No ceement log for HPHwDiag in last 24 hours");
                    }
                }
                // One session id serves every record in this call: the registry value, or a fresh
                // GUID when that is empty. A record's own a6 value overrides it.
                string sessionId = CommonUtil.GetSessionIDFromReg();
                if (string.IsNullOrEmpty(sessionId))
                {
                    sessionId = Guid.NewGuid().ToString();
                }

                //send all HPSA related event log to server
                foreach (EventRecord eventLog in eventLogs)
                {
                    Dictionary<string, string> propertyDictionary = ProductConfig.EventRecords.GetCEEmentAttributes(eventLog);

                    //a4
                    string uptime = "";
                    if (propertyDictionary.Keys.Contains("a4"))
                    {
                        uptime = propertyDictionary["a4"];
                        try
                        {
                            // a4 is read as days.hours:minutes:seconds, so "1.02:03:04" gives
                            // 86400 + 7200 + 180 + 4 = 93784. Fewer than four parts throws and
                            // keeps the raw a4 text as Time; extra parts are ignored.
                            string[] curTimeSplits = uptime.Split('.', ':');
                            long totalSeconds = long.Parse(curTimeSplits[0], CultureInfo.InvariantCulture) * 24 * 3600 +
                                                long.Parse(curTimeSplits[1], CultureInfo.InvariantCulture) * 3600 +
                                                long.Parse(curTimeSplits[2], CultureInfo.InvariantCulture) * 60 +
                                                long.Parse(curTimeSplits[3], CultureInfo.InvariantCulture);
                            uptime = totalSeconds.ToString(CultureInfo.InvariantCulture);
                        }
                        catch { }
                    }
                    //hw diag version
                    if (propertyDictionary.Keys.Contains("a1"))
                    {
                        string hwDiagVersion = propertyDictionary["a1"]?.Trim();
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Windiags version: " + hwDiagVersion);
                        }
                        if (new Version(hwDiagVersion) >= new Version("1.6.1.0"))
                        {
                            string hwDiagMessage = $"?App={HttpUtility.UrlEncode(propertyDictionary["a0"])}" +
                                           $"&Ver={HttpUtility.UrlEncode(hwDiagVersion)}" +
                                           $"&Lp={HttpUtility.UrlEncode(propertyDictionary["a3"])}" +
                                           $"&Time={HttpUtility.UrlEncode(uptime)}" +
                                           $"&Res={HttpUtility.UrlEncode(propertyDictionary["a5"])}" +
                                           $"&Type={HttpUtility.UrlEncode(propertyDictionary["a2"])}";
                            string SessionId = string.Empty;
                            if (propertyDictionary.Keys.Contains("a6"))
                            {
                                // The record's own a6 value is appended without URL encoding,
                                // unlike the fallback id below.
                                SessionId = "&SessionId=" + propertyDictionary["a6"];
                            }
                            else
                            {
                                SessionId = $"&SessionId={HttpUtility.UrlEncode(sessionId)}";
                            }
                            hwDiagMessage += SessionId;            
                            //Nav
                            if (propertyDictionary.Keys.Contains("b"))
                            {
                                hwDiagMessage += $"&Nav={HttpUtility.UrlEncode(propertyDictionary["b"])}";
                            }

                            //date , p0
                            DateTime now = DateTime.Now;
                            DateTime nowUniversalTime = now.ToUniversalTime();
                            // p0 is parsed with Convert.ToDateTime under the current culture. If
                            // parsing fails, the current time is kept, and either way Dt uses the
                            // UTC form.
                            if (propertyDictionary.Keys.Contains("p0"))
                            {
                                try
                                {
                                    now = Convert.ToDateTime(propertyDictionary["p0"]);
                                    nowUniversalTime = now.ToUniversalTime();
                                }
                                catch { }
                            }
                            //d,p start
                            string d_result = "";
                            string p_result = "";
                            // Keys starting with "d" or "p" are joined as key:value pairs
                            // separated by ";" in dictionary order, so d0=x and d1=y give
                            // "d0:x;d1:y". p0 itself also goes into the p list.
                            foreach (string key in propertyDictionary.Keys)
                            {
                                if (!string.IsNullOrEmpty(key))
                                {
                                    if (key.StartsWith("d"))
                                    {
                                        if (d_result != "")
                                        {
                                            d_result += ";";
                                        }
                                        d_result += key + ':' + propertyDictionary[key];
                                    }
                                    else if(key.StartsWith("p"))
                                    {
                                        if (p_result != "")
                                        {
                                            p_result += ";";
                                        }
                                        p_result += key + ':' + propertyDictionary[key];
                                    }
                                }
                            }
                            // Each joined list is cut to its first 512 characters before URL
                            // encoding, so the encoded parameter can be longer.
                            if (d_result.Length > 512)
                            {
                                d_result = d_result.Substring(0, 512);
                            }
                            if (p_result.Length > 512)
                            {
                                p_result = p_result.Substring(0, 512);
                            }
                            if (!string.IsNullOrEmpty(d_result))
                            {
                                hwDiagMessage += $"&d={HttpUtility.UrlEncode(d_result)}";
                            }
                            if (!string.IsNullOrEmpty(p_result))
                            {
                                hwDiagMessage += $"&p={HttpUtility.UrlEncode(p_result)}";
                            }

                            // Dt carries only the UTC date, as yyyy-MM-dd with invariant
                            // formatting.
                            hwDiagMessage += $"&Dt={HttpUtility.UrlEncode(nowUniversalTime.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo))}";
                            // Posted once per qualifying record, with no batching across records.
                            GARRIRAApp.PostIISLog(hwDiagMessage);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Send HpHwDiag Report exception: {e}");
                }
            }
        }
    }
}
