/*
 * Decides whether to prompt for customer feedback, and if so starts the signed HPCF.exe from the
 * HPSA Resources folder with a fixed argument string. NeedToLaunchHPCF checks several gates in
 * turn: network availability, the Internet Explorer registry version, a country check, a random
 * percentage that the registry can tune, a .cee file written in the last five seconds that names
 * HPSupportAssistant with an accepted launch point, and a pending-status value from
 * GARRIRAMsgrStatus.xml. LaunchHPCF then checks the executable's file version and builds the
 * arguments. The two share _hpsaNav, which only the .cee scan assigns, so LaunchHPCF sends a /Nav
 * value only after NeedToLaunchHPCF has run on the same instance.
 */
using HP.SupportFramework.Common.Security;
using HP.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Web;
using System.Xml;
using BeldaVo.Report_Cache;

namespace BeldaVo
{
    class HPCFLauncher
    {
        /// <summary>
        /// Navigation value from the "b" attribute of an HPSupportAssistant entry in a recent .cee
        /// file. It stays null until IsHPSACee sets it, and each matching entry overwrites it, with
        /// null when that entry lacks "b".
        /// </summary>
        private string _hpsaNav;

        internal void LaunchHPCF()
        {
            try
            {
                string hpcfFileFull = RetrieveCustomerFeedbackPath();

                if (!string.IsNullOrEmpty(hpcfFileFull))
                {
                    string hpsaAppAndVersion = GetAppNameAndVersion();

                    if (!string.IsNullOrEmpty(hpsaAppAndVersion))
                    {
                        string fileFullName = CommonUtil.HPSAPath + @"Resources\HPCF.exe";
                        // An unreadable file version makes IsHPCFEqual return false, so the launch
                        // goes on in that case.
                        if(IsHPCFEqual(fileFullName, "8.8.0.5"))
                        {
                            //if installed hpcf version is 8.8.0.5, don't launch.
                            return;
                        }

                        bool isHPCFLater = IsHPCFLater(fileFullName, "8.3.0.0");

                        // With a registry Version of X the arguments are "HPTCE 2 GARRIRA
                        // SysConfig GARRIRA_X -1", plus " /Nav=..." for newer builds.
                        string arguments = "HPTCE 2 GARRIRA SysConfig " + hpsaAppAndVersion + " -1";
                        if (isHPCFLater)
                        {
                            // When _hpsaNav is null the concatenation leaves nothing after
                            // "/Nav=".
                            arguments += " /Nav=" + _hpsaNav;
                        }      
                        
                        LaunchCustomerFeedbackExecutable(hpcfFileFull, arguments);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns true only if every gate passes. A manual launch skips the .cee file check, but
        /// the network, IE, country, probability and pending-status checks still apply. Any
        /// exception inside the try block yields false.
        /// </summary>
        internal bool NeedToLaunchHPCF(bool isHPSALauchedManually = false)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return false;
            }

            if (new Version(getIEVersion()) < new Version("11.0.0.0"))
            {
                return false;
            }

            // Default percentage chance of prompting; a non-empty PromptedFeedback registry value
            // replaces it.
            int probability = 10;

            try
            {
                if (GARRIRAApp.GARRIRACountry == "TR")
                {
                    return false;
                }
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"Software\" + CommonUtil.Set64BitPath() + @"MellaDor\HPSATest");
                if (registryKey != null)
                {
                    string probValue = registryKey.GetValue("PromptedFeedback", "").ToString();
                    if (!string.IsNullOrEmpty(probValue))
                    {
                        // If the value is not an integer, TryParse sets probability to 0; because
                        // the random number below is at least 1, no prompt follows.
                        int.TryParse(probValue, out probability);
                    }
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Probability: {probability}%");
                }

                // Next(1, 100) yields 1 through 99. With the default of 10 the check passes for 10
                // of 99 draws, and a probability of 99 or more always passes.
                int seed = new Random().Next(1, 100);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Random Number: {seed}");
                }

                if (seed > probability)
                {
                    return false;
                }
                bool needLaunch = isHPSALauchedManually;
                if (!isHPSALauchedManually)   //does not need to check cee file when manually launched
                {
                    string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                            @"\MellaDor\HP Support Framework\cee\";
                    if (!Directory.Exists(appDataFolder))
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage($"Directory not exist: {appDataFolder}");
                        }
                        return false;
                    }
                    // Only .cee files created in the five seconds before this point are
                    // considered; older files and files of other types are only logged.
                    DateTime pre = DateTime.Now.AddSeconds(-5);
                    DirectoryInfo ceeFolderInfo = new DirectoryInfo(appDataFolder);

                    foreach (FileSystemInfo fileinfo in ceeFolderInfo.GetFileSystemInfos())
                    {
                        FileInfo finfo = fileinfo as FileInfo;
                        if (finfo != null)
                        {
                            string fileName = finfo.FullName;
                            if (fileName.EndsWith(".cee") && File.GetCreationTime(fileName) > pre)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage($"Cee file is saved within 5 seconds: {fileName}");
                                }
                                // Every recent .cee file is checked, not just the first. Any
                                // qualifying file sets needLaunch, and a later file cannot clear
                                // it.
                                if (IsHPSACee(fileName))
                                {
                                    needLaunch = true;
                                }
                            }
                            else
                            {
                                //cee file is not saved within 5 seconds
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage($"Cee file isnot saved within 5 seconds: {fileName}");
                                }
                            }
                        }
                    }
                }                

                if (needLaunch)
                {
                    //check garrira pending status
                    int pendingstatus = getGARRIRAPendingStatus();
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("GARRIRAPendingStatus: " + pendingstatus);
                    }
                    if (pendingstatus == 6 || pendingstatus == 5)
                    {
                        needLaunch = false;
                    }
                }
                return needLaunch;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(e.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Reads the PendingRequest text from the shared GARRIRAMessenger status file under
        /// CommonApplicationData. Returns 0 when the file, node or text is absent or the text is
        /// not an integer; load errors are not caught here.
        /// </summary>
        static private int getGARRIRAPendingStatus()
        {
            int pendingValue = 0;
            string fileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                @"\MellaDor\HP Support Framework\Resources\GARRIRAMessenger\GARRIRAMsgrStatus.xml";

            if (File.Exists(fileName))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);

                XmlNode pendingNode = doc.SelectSingleNode("//PendingRequest");
                if (pendingNode != null)
                {
                    string pendingValueText = pendingNode.InnerText;
                    if (!string.IsNullOrEmpty(pendingValueText))
                    {
                        try
                        {
                            pendingValue = int.Parse(pendingValueText);
                        }
                        catch (Exception e)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("exception when trying to get PendingRequest value from GARRIRAMsgrStatus.xml: " + e.Message);
                            }
                            return 0;
                        }
                    }
                }
            }
            return pendingValue;
        }

        /// <summary>
        /// Prefixes "GARRIRA_" to the HPActiveSupport Version value. A missing key fails on the
        /// null OpenSubKey result and returns empty, as does a non-string value failing the cast. A
        /// missing value still returns the bare "GARRIRA_", which LaunchHPCF accepts as non-empty.
        /// </summary>
        private string GetAppNameAndVersion()
        {
            try
            {
                return "GARRIRA_" + (string)Registry.LocalMachine
                    .OpenSubKey(@"Software\" + CommonUtil.Set64BitPath() + @"MellaDor\HPActiveSupport")
                    .GetValue("Version", "");
            }
            catch
            {
                return string.Empty;
            }
        }

        private string RetrieveCustomerFeedbackPath()
        {
            string fileFullName = CommonUtil.HPSAPath + @"Resources\HPCF.exe";
            if (File.Exists(fileFullName))
            {
                if (IsNewHPCF(fileFullName))
                {
                    return CommonUtil.HPSAPath + @"Resources\HPCF.exe";
                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Old HPCF version detected");
                    }
                }
            }
            else
            {
                // HPCF.exe probably not found
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Can't find HPCF.exe");
                }
            }

            return "";
        }

        private bool IsNewHPCF(string fileFullName)
        {
            try
            {
                string versionExpectHPCF = "8.0.1.15";
                Version versionExpect = new Version(versionExpectHPCF);

                FileVersionInfo exeFileVersionInfo = FileVersionInfo.GetVersionInfo(fileFullName);
                Version versionCurrent = new Version(exeFileVersionInfo.FileVersion);

                if (versionCurrent > versionExpect)
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }

            return false;
        }


        /// <summary>
        /// Inclusive comparison, unlike IsNewHPCF: a version equal to hpcfVersion returns true.
        /// Read or parse failures return false.
        /// </summary>
        private bool IsHPCFLater(string fileFullName, string hpcfVersion)
        {
            try
            {
                Version versionExpect = new Version(hpcfVersion);

                FileVersionInfo exeFileVersionInfo = FileVersionInfo.GetVersionInfo(fileFullName);
                Version versionCurrent = new Version(exeFileVersionInfo.FileVersion);

                if (versionCurrent >= versionExpect)
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        private bool IsHPCFEqual(string fileFullName, string hpcfVersion)
        {
            try
            {
                Version versionExpect = new Version(hpcfVersion);

                FileVersionInfo exeFileVersionInfo = FileVersionInfo.GetVersionInfo(fileFullName);
                Version versionCurrent = new Version(exeFileVersionInfo.FileVersion);

                if (versionCurrent == versionExpect)
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Starts the process only when WinTrust.VerifyHPSignature returns true for the path, then
        /// blocks the calling thread for 1.5 seconds. An unsigned result only produces a debug
        /// message.
        /// </summary>
        private void LaunchCustomerFeedbackExecutable(string path, string arguments)
        {
            if (WinTrust.VerifyHPSignature(path))
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                processStartInfo.FileName = path;
                processStartInfo.Arguments = arguments;
                Process.Start(processStartInfo);
                Thread.Sleep(1500);
            }
            else
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("HPCF is unsigned");
                }
            }
        }

        /// <summary>
        /// The first Application element whose a0 value names HPSupportAssistant decides the result
        /// from its a3 launch point; later elements are not examined. A missing a0 or a3 attribute
        /// throws, and NeedToLaunchHPCF catches this as a false result.
        /// </summary>
        private bool IsHPSACee(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("//element[@name='Application']"))
            {
                string appName = node.SelectSingleNode("attribute[@name='a0']").Attributes["value"].Value;
                if (IsHPSAApp(appName))
                {
                    string launchPoint = node.SelectSingleNode("attribute[@name='a3']").Attributes["value"].Value;
                    _hpsaNav = node.SelectSingleNode("attribute[@name='b']")?.Attributes["value"].Value;
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Launch point get from cee file: " + launchPoint);
                    }
                    // Launch points are compared as exact strings, so "01" would not match "1".
                    return new string[] { "1", "2", "3", "51", "52" }.Contains(launchPoint);
                }
            }
            return false;
        }

        /// <summary>
        /// Prefers svcVersion over Version under the Internet Explorer key. Returns "" when neither
        /// value exists or the key cannot be opened.
        /// </summary>
        private string getIEVersion()
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("*** getIEVersion **** ");
            }

            string retval = "";
            try
            {
                RegistryKey winKey = null;
                string path = @"Software\" + CommonUtil.Set64BitPath() + @"Microsoft\Internet Explorer";

                try
                {
                    winKey = Registry.LocalMachine.OpenSubKey(path, false);
                }
                catch (Exception)
                {
                }
                if (winKey != null)
                {
                    if (winKey.GetValue("svcVersion") != null)
                    {
                        retval = winKey.GetValue("svcVersion").ToString();
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("IE Version (svcVersion) : " + retval);
                        }
                    }
                    else if (winKey.GetValue("Version") != null)
                    {
                        retval = winKey.GetValue("Version").ToString();
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("IE Version (Version) : " + retval);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in getIEVersion: " + e.Message);
                }
            }
            return retval;
        }

        private bool IsHPSAApp(string appName)
        {
            // Ignores case, so "hpsupportassistant" also matches.
            if (string.Compare(appName, "HPSupportAssistant", true) == 0)
            {
                return true;
            }

            return false;
        }
    }
}
