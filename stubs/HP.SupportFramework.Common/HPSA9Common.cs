// Stand-in for the HP Support Framework's HPSA9Common: reads the installed support assistant
// from HKLM\Software\[Wow6432Node\]HP\HPActiveSupport (version 9 and later) or
// ...\MellaDor\HPActiveSupport (version 8), values Version and ProductLine.
using System;
using Microsoft.Win32;

namespace HP.SupportFramework.Common.Utilities
{
    public static class HPSA9Common
    {
        public static string HPSAVersion
        {
            get
            {
                string version = ReadValue("HP", "Version");
                return string.IsNullOrEmpty(version) ? ReadValue("MellaDor", "Version") : version;
            }
        }

        public static bool IsHPSA9OrHigher
        {
            get { return MajorVersion >= 9; }
        }

        public static bool IsHPSA8
        {
            get { return MajorVersion == 8; }
        }

        public static string ProductLineCode
        {
            get { return ReadValue("HP", "ProductLine"); }
        }

        private static int MajorVersion
        {
            get
            {
                Version version;
                return Version.TryParse(HPSAVersion, out version) ? version.Major : 0;
            }
        }

        private static string ReadValue(string vendor, string name)
        {
            try
            {
                string root = Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.Is64BitOperatingSystem ? @"Wow6432Node\" : string.Empty;
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + root + vendor + @"\HPActiveSupport"))
                {
                    return key == null ? string.Empty : key.GetValue(name, string.Empty).ToString();
                }
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
