using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Management;

namespace BeldaVo
{
    internal static class TargetingKeys
    {
        // Get the OS version from WMI
        private static String GetOSVersionFromWMI()
        {
            try
            {
                String fullOsVersion = "";

                ManagementObjectSearcher w = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_OperatingSystem"));
                foreach (ManagementObject os in w.Get())
                {
                    fullOsVersion = os["Version"].ToString();
                }
                return fullOsVersion;
            }
            catch (Exception)
            {
            }
            return "";
        }

        // Get the OS version.
        //
        // Inputs:
        //     No inputs.
        //
        // Outputs:
        //     No output.
        //
        // Returns:
        //     String: OS version.
        private static String GetOSMajorVersion()
        {
            try
            {
                //return XP / V / 7 / 8 / 8.1 / 10 representing current OS major version
                Int32 osMajorVer = Environment.OSVersion.Version.Major;
                Int32 osMinorVer = Environment.OSVersion.Version.Minor;
                try
                {
                    String fullOsVersion = GetOSVersionFromWMI();
                    if (String.IsNullOrEmpty(fullOsVersion))
                    {
                        return "";
                    }
                    String[] versionParts = fullOsVersion.Split('.');
                    osMajorVer = Convert.ToInt32(versionParts[0]);
                    osMinorVer = Convert.ToInt32(versionParts[1]);
                }
                catch (Exception)
                {

                }

                if (osMajorVer < 6)
                    return "XP";
                else if (osMajorVer == 6 && osMinorVer == 0)
                    return "V";
                else if (osMajorVer == 6 && osMinorVer == 1)
                    return "7";
                else if (osMajorVer == 6 && osMinorVer == 2)
                    return "8";
                else if (osMajorVer == 6 && osMinorVer == 3)
                    return "8.1";

                return "10";
            }
            catch (Exception)
            {
            }
            return "";
        }

        internal static void CreateTargetingKeys()
        {
            try
            {
                if (GetOSMajorVersion() == "10")
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + CommonUtil.Set64BitPath() + "MellaDor\\HPSSF", true))
                    {
                        if (key != null)
                        {
                            key.SetValue("Windows", "10");
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
