using System;
using System.Collections.Specialized;
using System.IO;
using Xunit;

namespace BeldaVo.Tests
{
    public class ReportTests : ProgramTest
    {
        private static readonly string Usage = Element("Application", "a0", "HPSupportAssistant", "a1", "9.11.18.0", "a2", "Main", "a3", "2", "a4", "1.2.3.4", "a5", "0", "b", "Home", "d0", "Updates", "p0", "Dark");

        [Fact]
        public void CeeApplicationIsReportedOnce()
        {
            SetMachineValue(@"HP\HPActiveSupport\GARRIRA\Targeting", "SessionId", "session-1");
            string cee = WriteCee("usage.cee", Usage);
            DateTime written = DateTime.Now.Date.AddHours(DateTime.Now.Hour);
            File.SetLastWriteTime(cee, written);

            RunReports();

            NameValueCollection report = Report("GARRIRAApps.html");
            Assert.Equal(new[] { "HPSupportAssistant", "9.11.18.0", "2", "93784", "0", "session-1", "Main", "Home", "d0:Updates", "p0:Dark" },
                new[] { report["App"], report["Ver"], report["Lp"], report["Time"], report["Res"], report["SessionId"], report["Type"], report["Nav"], report["d"], report["p"] });
            Assert.False(File.Exists(cee));

            // The same file once more: CeeForApps.log has it as sent.
            WriteCee("usage.cee", Usage);
            File.SetLastWriteTime(cee, written);
            RunReports();
            Assert.Single(Requests);
        }

        [Fact]
        public void BatteryCheckCeeIsReportedWithItsTestResult()
        {
            WriteCee("battery.cee", "<session-tracking-info appName=\"BatteryCheck\"><attribute name=\"LaunchPoint\" value=\"3\" /></session-tracking-info>" +
                Element("Product", "ASLVersion", "8.2.0.0") + Element("Battery0", "TestResult", "Replace") + Usage);

            RunReports();

            NameValueCollection report = Report("GARRIRAApps.html");
            Assert.Equal(new[] { "BatteryCheck", "8.2.0.0", "3", "0", "Replace" }, new[] { report["App"], report["Ver"], report["Lp"], report["Time"], report["Res"] });
        }

        [Fact]
        public void ActionsAreReportedAsMessagesAndUpdates()
        {
            Directory.CreateDirectory(SupportData + "Devices");
            File.WriteAllText(SupportData + "Devices" + Sep + "MessagesMeta.json", "{\"Sequence\":1,\"Messages\":[{\"Guid\":\"other\",\"HtmlFile\":\"Other.html\"},{\"Guid\":\"m-1\",\"HtmlFile\":\"Battery.html\"}]}");
            WriteCee("actions.cee", Element("Action", "Type", "1", "GUID", "m-1", "Status", "2") +
                Element("Action", "Type", "0", "GUID", "u-1", "Status", "1", "SoftPAQ", "sp140000", "Importance", "Critical", "Result", "5"));

            RunReports();

            Assert.Equal(2, Requests.Count);
            NameValueCollection message = Report("Messages.html");
            Assert.Equal(new[] { "m-1", "Battery.html", "2", "1" }, new[] { message["GUID"], message["Name"], message["Status"], message["Type"] });
            NameValueCollection update = Report("Updates.html");
            Assert.Equal(new[] { "u-1", "sp140000", "Critical", "1", "5", "0" }, new[] { update["GUID"], update["Softpaq"], update["Importance"], update["Status"], update["Result"], update["Type"] });
        }

        [Fact]
        public void ReportCarriesTheMachineFromWmiAndTheRegistry()
        {
            SetMachineValue(@"HP\HPActiveSupport", "Version", "9.11.18.0");
            SetMachineValue(@"HP\HPActiveSupport", "ProductLine", "ABCDEFGHIKV");

            GARRIRAApp.PostIISLog("?App=Test");

            NameValueCollection report = Report("GARRIRAApps.html");
            Assert.Equal(new[] { "1", "2Y2L5EA", "KV", "9.11.18.0", "5.48.64.19045" }, new[] { report["Hppc"], report["Pn"], report["Pl"], report["Hpsa"], report["OS"] });
        }

        [Fact]
        public void UnsentReportIsKeptUntilSendCachedReportSendsIt()
        {
            StopServer();
            ReportEngine.SendReport("Updates.html", "?GUID=kept");
            ReportEngine.SendCachedReport();
            StartServer();
            Assert.Empty(Requests);

            ReportEngine.SendCachedReport();
            ReportEngine.SendCachedReport();

            Assert.Equal("/Updates.html?GUID=kept", Assert.Single(Requests));
        }

        [Fact]
        public void HpHwDiagEventsSinceTheLastQueryAreReported()
        {
            DateTime now = DateTime.UtcNow;
            Directory.CreateDirectory(Path.Combine(ProgramFolder, "EventLogs"));
            File.WriteAllText(Path.Combine(ProgramFolder, "EventLogs", "HP Diagnostics.xml"), "<Events>" +
                Event("CEEment", 134, now.AddHours(-1), "1.6.1.0", "Pass") +
                Event("CEEment", 134, now.AddHours(-1), "1.5.9.0", "Old version") +
                Event("CEEment", 135, now.AddHours(-1), "1.7.0.0", "Other event") +
                Event("Other", 134, now.AddHours(-1), "1.7.0.0", "Other provider") +
                Event("CEEment", 134, now.AddHours(-3), "1.7.0.0", "Before the last query") + "</Events>");
            Directory.CreateDirectory(ReportEngine.CacheFolder);
            File.WriteAllText(ReportEngine.CacheFolder + "HPDiagnostics.log", now.AddHours(-2).Ticks.ToString());

            HpHwDiagReport.SendHpHwDiagReport();

            NameValueCollection report = Report("GARRIRAApps.html");
            Assert.Equal(new[] { "HPHwDiag", "1.6.1.0", "4", "93784", "Pass", "Fast", "hw-session", "d0:Battery" },
                new[] { report["App"], report["Ver"], report["Lp"], report["Time"], report["Res"], report["Type"], report["SessionId"], report["d"] });
        }

        // As the program runs them: the hardware diagnostics report, then the cee files.
        private static void RunReports()
        {
            HpHwDiagReport.SendHpHwDiagReport();
            new CeeProcessor().ProcessCeeFiles();
        }

        private static string Event(string provider, int id, DateTime time, string version, string result)
        {
            return "<Event xmlns=\"http://schemas.microsoft.com/win/2004/08/events/event\"><System><Provider Name=\"" + provider + "\" /><EventID>" + id + "</EventID>" +
                "<TimeCreated SystemTime=\"" + time.ToString("o") + "\" /></System><EventData><Data Name=\"a0\">HPHwDiag</Data><Data Name=\"a1\">" + version + "</Data>" +
                "<Data Name=\"a2\">Fast</Data><Data Name=\"a3\">4</Data><Data Name=\"a4\">1.02:03:04</Data><Data Name=\"a5\">" + result + "</Data>" +
                "<Data Name=\"a6\">hw-session</Data><Data Name=\"d0\">Battery</Data></EventData></Event>";
        }
    }
}
