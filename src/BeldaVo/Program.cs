/*
 * Runs one pass of background report work under a named mutex, so another instance waits until
 * this one finishes. The first argument picks the mode. /send flushes cached reports and
 * /CreateTargetingKeys writes targeting keys, and both return at once. Otherwise the program first
 * decides whether to launch HPCF, then always runs the hardware diagnostics report and CEE file
 * processing. Each stage swallows its exceptions, and the finally block releases the mutex and
 * writes the debug end marker on every path.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using HP.SupportFramework.Common.Utilities;

namespace BeldaVo
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                DebugLog.Init("BeldaVo", false, false);

                CommonUtil.IsDebugLogInited = true;

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("============Begin " + Application.ProductName + " v" + Application.ProductVersion + "============");
                }

                // Blocks with no timeout while another holder of Mutex_BeldaVo exists. The release
                // in finally also runs for the early returns below.
                mut.WaitOne();

                if (args.Length != 0 && string.Compare(args[0], "/send", true) == 0)
                {
                    ReportEngine.SendCachedReport();

                    return;
                }

                if (args.Length != 0 && string.Compare(args[0], "/CreateTargetingKeys", true) == 0)
                {
                    TargetingKeys.CreateTargetingKeys();

                    return;
                }

                try
                {
                    bool isHPSAvailable = false;
                    bool isStartHPCFUI = false;

                    if (args.Length != 0)
                    {
                        // These comparisons are case-sensitive, unlike the /send and
                        // /CreateTargetingKeys checks. /HPSAUI is recognised only as the second
                        // argument.
                        if (args[0].Equals("HP.SupportFramework") || args[0].Equals("garrira"))
                        {
                            isHPSAvailable = true;
                        }
                        if (args.Length > 1 && args[1].Equals("/HPSAUI"))
                        {
                            isStartHPCFUI = true;
                        }
                    }

                    if (isHPSAvailable)
                    {
                        Process[] localProc = Process.GetProcessesByName("HPCF");
                        // More than one process named HPCF means the launch is skipped; with a
                        // single one, the launcher still decides.
                        if (localProc != null && localProc.Length > 1)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("HPCF is running, the app exit");
                            }
                        }
                        else
                        {
                            HPCFLauncher hpcfLauncher = new HPCFLauncher();
                            if (hpcfLauncher.NeedToLaunchHPCF(isStartHPCFUI))
                            {
                                hpcfLauncher.LaunchHPCF();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(ex.Message);
                    }
                }

                // Runs for every call that did not return in a mode branch, including when the
                // launch step threw.
                try
                {
                    // Send hardware diagnostics report
                    HpHwDiagReport.SendHpHwDiagReport();

                    // Processes CEE files
                    CeeProcessor ceeProccessor = new CeeProcessor();
                    ceeProccessor.ProcessCeeFiles();
                }
                catch (Exception) { }
            }
			catch
			{ }
            finally
            {
                mut.ReleaseMutex();

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("============ End ============");
                    DebugLog.Flush(true);
                }
            }

            return;
        }

        /// <summary>
        /// Created unowned when the class is first used; Main takes ownership with WaitOne.
        /// </summary>
        private static Mutex mut = new Mutex(false, @"Mutex_BeldaVo");
    }
}
