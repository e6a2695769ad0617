using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.CSharp;
using Microsoft.Win32;
using Xunit;

namespace BeldaVo.Tests
{
    public class HPCFLauncherTests : ProgramTest
    {
        private static readonly string Marker = CommonUtil.HPSAPath + "HPCF.args";

        public HPCFLauncherTests()
        {
            SetMachineValue(@"Microsoft\Internet Explorer", "svcVersion", "11.0.9600.0");
            SetMachineValue(@"MellaDor\HPSATest", "PromptedFeedback", "100");
            SetMachineValue(@"MellaDor\HPActiveSupport", "Version", "8.8.34.31");
        }

        [Fact]
        public void FeedbackIsOfferedOnlyAfterAnHPSASessionFromAnAllowedLaunchPoint()
        {
            WriteCee("hpsa.cee", Element("Application", "a0", "HPSupportAssistant", "a3", "4"));
            Assert.False(new HPCFLauncher().NeedToLaunchHPCF());
            Assert.True(new HPCFLauncher().NeedToLaunchHPCF(true));

            WriteCee("hpsa.cee", Element("Application", "a0", "HPSupportAssistant", "a3", "1"));
            Assert.True(new HPCFLauncher().NeedToLaunchHPCF());

            string status = SupportData + "Resources" + Sep + "GARRIRAMessenger" + Sep;
            Directory.CreateDirectory(status);
            File.WriteAllText(status + "GARRIRAMsgrStatus.xml", "<Status><PendingRequest>5</PendingRequest></Status>");
            Assert.False(new HPCFLauncher().NeedToLaunchHPCF());
            File.Delete(status + "GARRIRAMsgrStatus.xml");

            using (RegistryKey geo = Registry.CurrentUser.CreateSubKey(@"Control Panel\International\Geo"))
            {
                geo.SetValue("Nation", "235");
            }
            Assert.False(new HPCFLauncher().NeedToLaunchHPCF());
        }

        [Fact]
        public void OnlyASignedHPCFIsStarted()
        {
            Directory.CreateDirectory(CommonUtil.HPSAPath + "Resources");
            string unsigned = CommonUtil.HPSAPath + "HPCF-unsigned.exe";
            CompilerParameters parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = unsigned };
            Assert.Empty(new CSharpCodeProvider().CompileAssemblyFromSource(parameters, "[assembly: System.Reflection.AssemblyFileVersion(\"8.9.0.0\")] " +
                "class HPCF { static void Main(string[] args) { System.IO.File.WriteAllText(@\"" + Marker + "\", string.Join(\" \", args)); } }").Errors);
            string hpcf = CommonUtil.HPSAPath + "Resources" + Sep + "HPCF.exe";
            File.Copy(unsigned, hpcf);
            WriteCee("hpsa.cee", Element("Application", "a0", "HPSupportAssistant", "a3", "51", "b", "Battery"));

            HPCFLauncher launcher = new HPCFLauncher();
            Assert.True(launcher.NeedToLaunchHPCF());
            launcher.LaunchHPCF();
            Assert.False(File.Exists(Marker));

            string key = CommonUtil.HPSAPath + "HPCF-key.pem";
            string certificate = CommonUtil.HPSAPath + "HPCF-cert.pem";
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 1 -subj \"/CN=HP Inc./O=HP Inc.\" -keyout \"" + key + "\" -out \"" + certificate + "\"");
            File.Delete(hpcf);
            Run("osslsigncode", "sign -certs \"" + certificate + "\" -key \"" + key + "\" -in \"" + unsigned + "\" -out \"" + hpcf + "\"");
            launcher.LaunchHPCF();
            for (int wait = 0; wait < 100 && !File.Exists(Marker); wait++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal("HPTCE 2 GARRIRA SysConfig GARRIRA_8.8.34.31 -1 /Nav=Battery", File.ReadAllText(Marker));
        }

        private static void Run(string program, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}
