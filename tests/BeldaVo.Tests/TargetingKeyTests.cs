using System.IO;
using Microsoft.Win32;
using Xunit;

namespace BeldaVo.Tests
{
    public class TargetingKeyTests : ProgramTest
    {
        [Fact]
        public void WindowsIsSetToTenOnlyOnWindows10()
        {
            string hpssf = @"Software\" + CommonUtil.Set64BitPath() + @"MellaDor\HPSSF";
            Registry.LocalMachine.CreateSubKey(hpssf).Close();
            TargetingKeys.CreateTargetingKeys();
            Assert.Equal("10", Registry.LocalMachine.OpenSubKey(hpssf).GetValue("Windows"));

            string wmi = File.ReadAllText(Path.Combine(ProgramFolder, "Wmi.xml"));
            try
            {
                Registry.LocalMachine.OpenSubKey(hpssf, true).DeleteValue("Windows");
                File.WriteAllText(Path.Combine(ProgramFolder, "Wmi.xml"), "<Wmi><Win32_OperatingSystem Version=\"6.1.7601\" /></Wmi>");
                TargetingKeys.CreateTargetingKeys();
                Assert.Null(Registry.LocalMachine.OpenSubKey(hpssf).GetValue("Windows"));
            }
            finally
            {
                File.WriteAllText(Path.Combine(ProgramFolder, "Wmi.xml"), wmi);
            }
        }
    }
}
